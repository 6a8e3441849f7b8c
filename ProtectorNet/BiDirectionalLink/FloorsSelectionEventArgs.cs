/*
 * Floor relay indices grouped by panel MAC, carried by the resume-floors request that
 * ResumeOverriddenFloors raises.
 */
namespace ProtectorNet.BiDirectionalLink;

public class FloorsSelectionEventArgs : LinkEventArgsBase
{
    public Dictionary<string, List<int>> FloorRelayIndexByPanelMac { get; }
    
    public FloorsSelectionEventArgs(Guid tenantId, Dictionary<string, List<int>> floors) : base(tenantId) 
    { 
        FloorRelayIndexByPanelMac = floors;
    }
}
