/*
 * A paged query over AlarmPanel records whose page size is 500 unless it is set again later.
 */
using ProtectorNet.Db.Alarm;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebAPI.Controllers.AlarmServerService
{
    public class QueryRENBELIXAlarmPanelsByIntegrator : GenericPagedRequest<AlarmPanel>
    {
        public QueryRENBELIXAlarmPanelsByIntegrator()
        {
            // The base constructor runs first, so this value replaces any default page size it
            // sets.
            PerPage = 500;
        }
    }
}
