/*
 * Door indices grouped by panel MAC. This type is shared by the resume and pulse requests for both
 * managed and unmanaged doors.
 */
namespace ProtectorNet.BiDirectionalLink;

public class DoorsSelectionEventArgs : LinkEventArgsBase
{
    public Dictionary<string, List<int>> DoorIdByPanelMac { get; }
    public DoorsSelectionEventArgs(Guid tenantId, Dictionary<string, List<int>> doors) : base(tenantId) 
    { 
        DoorIdByPanelMac = doors;
    }
}
