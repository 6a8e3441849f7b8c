/*
 * A paged query over RENBELIXAlarmPanel records whose page size is 500 unless it is set again later.
 */
using ProtectorNet.Db.Alarm;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebAPI.Controllers.AlarmServerService
{
    public class QueryRENBELIXAlarmPanelsByPartition : GenericPagedRequest<RENBELIXAlarmPanel>
    {
        public QueryRENBELIXAlarmPanelsByPartition()
        {
            // The base constructor runs first, so this value replaces any default page size it
            // sets.
            PerPage = 500;
        }
    }
}
