/*
 * A paged query over RENBELIXAlarmServer records that adds nothing to its base.
 */
using ProtectorNet.Db.Alarm;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebAPI.Controllers.AlarmServerService
{
    public class QueryAlarmServers : GenericPagedRequest<RENBELIXAlarmServer>
    {
    }
}
