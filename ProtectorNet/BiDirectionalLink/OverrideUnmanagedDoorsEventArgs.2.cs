/*
 * Payload for an unmanaged-door override: the door map keyed by panel MAC address, an
 * UnmanagedDoorTimeZoneMode, the override kind, and an optional duration in minutes.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.Collections.Generic;

namespace ProtectorNet.BiDirectionalLink
{
    public class OverrideUnmanagedDoorsEventArgs : LinkEventArgsBase
    {
        /// <summary>
        /// Differs from OverrideDoorsEventArgs only in the time-zone mode type. Here overrideType
        /// also comes before the mode, and minutes defaults to null.
        /// </summary>
        public OverrideUnmanagedDoorsEventArgs(
            Guid tenantId,
            int customerId,
            OverrideTypes overrideType,
            UnmanagedDoorTimeZoneMode timeZone,
            Dictionary<string, List<int>> doors,
            int? minutes = null)
            : base(tenantId, customerId)
        {
            // The caller's door map is kept by reference.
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
        public UnmanagedDoorTimeZoneMode TimeZoneMode { get; }
        public OverrideTypes OverrideType { get; }
        /// <summary>
        /// Null when the caller omitted a duration.
        /// </summary>
        public int? Minutes { get; }
    }
}
