/*
 * A relay override request applies one relay override type to relay indices grouped by panel MAC.
 * It has no duration or time-zone mode.
 */
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.BiDirectionalLink;

public class OverrideRelaysEventArgs : LinkEventArgsBase
{
    public Dictionary<string, List<int>> RelaysByPanelMac { get; }
    public RelayOverrideType OverrideType { get; }
    public OverrideRelaysEventArgs(Guid tenantId, RelayOverrideType overrideType, Dictionary<string, List<int>> relays) : base(tenantId) 
    { 
        RelaysByPanelMac = relays;
        OverrideType = overrideType;
    }

}
