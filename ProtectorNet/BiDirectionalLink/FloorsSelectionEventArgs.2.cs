/*
 * Names floors across panels as lists of floor relay indexes keyed by panel MAC address, for the
 * resume-floors request.
 */
using System;
using System.Collections.Generic;

namespace ProtectorNet.BiDirectionalLink
{
    public class FloorsSelectionEventArgs : LinkEventArgsBase
    {
        public FloorsSelectionEventArgs(Guid tenantId, int customerId, Dictionary<string, List<int>> floors)
            : base(tenantId, customerId)
        {
            FloorRelayIndexByPanelMac = floors;
        }

        public Dictionary<string, List<int>> FloorRelayIndexByPanelMac { get; }
    }
}
