/*
 * Payload for an input override, where one InputOverrideType applies to all inputs listed for each
 * panel in the map.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.Collections.Generic;

namespace ProtectorNet.BiDirectionalLink
{
    public class OverrideInputsEventArgs : LinkEventArgsBase
    {
        public OverrideInputsEventArgs(
            Guid tenantId,
            int customerId,
            InputOverrideType overrideType,
            Dictionary<string, List<int>> inputs)
            : base(tenantId, customerId)
        {
            // The map is the caller's instance, not a copy, so handlers and caller share it.
            OverrideType = overrideType;
            InputsByPanelMac = inputs;
        }

        /*
        * Key = Panel Mac Address
        * Value = Inputs
        */
        public Dictionary<string, List<int>> InputsByPanelMac { get; }
        /// <summary>
        /// A single value for the whole request; there is no per-input type.
        /// </summary>
        public InputOverrideType OverrideType { get; }
    }

}
