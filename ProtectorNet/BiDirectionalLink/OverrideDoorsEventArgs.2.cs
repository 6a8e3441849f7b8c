/*
 * Payload for a managed-door override: the door map keyed by panel MAC address, the time-zone mode
 * to apply, the override kind, and an optional duration in minutes.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.Collections.Generic;

namespace ProtectorNet.BiDirectionalLink
{
    public class OverrideDoorsEventArgs : LinkEventArgsBase
    {
        /// <summary>
        /// Parameter order differs from LocalWebServerLink.OverrideDoors: overrideType comes before
        /// the time-zone mode, and minutes is optional and last.
        /// </summary>
        public OverrideDoorsEventArgs(
            Guid tenantId,
            int customerId,
            OverrideTypes overrideType,
            DoorTimeZoneMode timeZone,
            Dictionary<string, List<int>> doors,
            int? minutes = null)
            : base(tenantId, customerId)
        {
            DoorsByPanelMac = doors;
            TimeZoneMode = timeZone;
            OverrideType = overrideType;
            Minutes = minutes;
        }

        /*
         * Key = Panel Mac Address
         * Value = Doors
         */
        public Dictionary<string, List<int>> DoorsByPanelMac { get; }
        public DoorTimeZoneMode TimeZoneMode { get; }
        public OverrideTypes OverrideType { get; }
        /// <summary>
        /// Null when no duration was supplied.
        /// </summary>
        public int? Minutes { get; }
    }
}
