/*
 * Wraps a collection of alarm panels in a find response and takes an optional set of panel status
 * entities, which is replaced with an empty list when null.
 */
using ProtectorNet.Alarm.Abstract.Status;
using ProtectorNet.Db.Alarm;
using ProtectorNet.StatusManager.Abstract.Enums;
using ProtectorNet.WebAPI.Common.DTOs;
using System.Collections.Generic;

namespace ProtectorNet.WebAPI.Controllers.AlarmServerService
{
    public class GetAlarmPanelByServerResponse : GenericFindResponse<IEnumerable<AlarmPanel>>
    {
        public GetAlarmPanelByServerResponse(IEnumerable<AlarmPanel> result, IEnumerable<AlarmPanelStatusEntity> status) : base(result)
        {
            if (status == null)
                status = new List<AlarmPanelStatusEntity>();
        }

        /// <summary>
        /// The constructor never assigns this property, so it stays null until a caller sets it.
        /// </summary>
        public Dictionary<string, string> State { get; set; }
    }
}
