/*
 * Payload for a relay override, where one RelayOverrideType applies to all relays listed for each
 * panel in the map.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.Collections.Generic;

namespace ProtectorNet.BiDirectionalLink
{
    public class OverrideRelaysEventArgs : LinkEventArgsBase
    {
        public OverrideRelaysEventArgs(
            Guid tenantId,
            int customerId,
            RelayOverrideType overrideType,
            Dictionary<string, List<int>> relays)
            : base(tenantId, customerId)
        {
            // The caller's dictionary is stored by reference, not copied.
            RelaysByPanelMac = relays;
            OverrideType = overrideType;
        }

        /*
        * Key = Panel Mac Address
        * Value = Relays
        */
        public Dictionary<string, List<int>> RelaysByPanelMac { get; }
        /// <summary>
        /// The same enum that CommandHelper.OverrideOutput turns into per-relay panel commands.
        /// </summary>
        public RelayOverrideType OverrideType { get; }
    }
}
