/*
 * Names a set of doors across panels as lists of door numbers keyed by panel MAC address; resume
 * and pulse requests share it.
 */
using System;
using System.Collections.Generic;

namespace ProtectorNet.BiDirectionalLink
{
    public class DoorsSelectionEventArgs : LinkEventArgsBase
    {
        public DoorsSelectionEventArgs(Guid tenantId, int customerId, Dictionary<string, List<int>> doors)
            : base(tenantId, customerId)
        {
            DoorIdByPanelMac = doors;
        }

        public Dictionary<string, List<int>> DoorIdByPanelMac { get; }
    }
}
