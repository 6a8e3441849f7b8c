/*
 * Payload for a floor override: floor values keyed by panel MAC address, the floor time-zone mode,
 * the override kind, and an optional duration in minutes.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.Collections.Generic;

namespace ProtectorNet.BiDirectionalLink
{
    public class OverrideFloorsEventArgs : LinkEventArgsBase
    {
        public OverrideFloorsEventArgs(
            Guid tenantId,
            int customerId,
            OverrideTypes overrideType,
            FloorTimeZoneMode timeZone,
            Dictionary<string, List<int>> floors,
            int? minutes = null)
            : base(tenantId, customerId)
        {
            // The caller's dictionary is stored as is, not copied.
            FloorsByPanelMac = floors;
            TimeZoneMode = timeZone;
            OverrideType = overrideType;
            Minutes = minutes;
        }
        /// <summary>
        /// Keys are panel MAC addresses, as passed from LocalWebServerLink.OverrideFloors; each
        /// value lists that panel's floors.
        /// </summary>
        public Dictionary<string, List<int>> FloorsByPanelMac { get; }

        public FloorTimeZoneMode TimeZoneMode { get; }
        public OverrideTypes OverrideType { get; }
        /// <summary>
        /// Null when no duration was supplied.
        /// </summary>
        public int? Minutes { get; }
    }
}
