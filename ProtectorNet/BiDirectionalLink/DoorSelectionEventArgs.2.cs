/*
 * Targets a single door on one panel: the panel target fields from the base class plus that door's
 * index.
 */
using System;

namespace ProtectorNet.BiDirectionalLink
{
    public class DoorSelectionEventArgs : TargetPanelByEventArgs
    {
        public DoorSelectionEventArgs(Guid tenantId, int customerId, string macAddress, int doorIndex)
            : base(tenantId, customerId, macAddress)
        {
            DoorIndex = doorIndex;
        }

        public int DoorIndex { get; }
    }
}
