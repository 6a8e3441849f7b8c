/*
 * Wraps one alarm server in a find response and adds its current status as plain key-to-string
 * pairs, built from the status entity's States.
 */
using ProtectorNet.Alarm.RENBELIX;
using ProtectorNet.Db.Alarm;
using ProtectorNet.StatusManager.Abstract.Enums;
using ProtectorNet.WebAPI.Common.DTOs;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.WebAPI.Controllers.AlarmServerService
{
    public class GetAlarmServerResponse : GenericFindResponse<AlarmServer>
    {
        public GetAlarmServerResponse(AlarmServer result, AlarmServerStatusEntity status) : base(result)
        {
            // A null status leaves State null, and otherwise each entry's inner Value becomes the
            // dictionary value.
            if (status != null)
                State = status.States.ToDictionary(e => e.Key, e => e.Value.Value);
        }

        public Dictionary<string, string> State { get; set; }
    }
}
