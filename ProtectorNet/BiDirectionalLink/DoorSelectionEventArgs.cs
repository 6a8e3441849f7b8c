/*
 * Targets a single door index on one panel, which is named by its MAC address. Used by the Aperio
 * firmware-version and reset requests.
 */
namespace ProtectorNet.BiDirectionalLink;

public class DoorSelectionEventArgs : TargetPanelByEventArgs
{
    public int DoorIndex { get; }

    public DoorSelectionEventArgs(Guid tenantId, string macAddress, int doorIndex) : base(tenantId, macAddress) 
    { 
        DoorIndex = doorIndex;
    }
}
