/*
 * An input override request applies one input override type to input indices grouped by panel MAC.
 * It has no time-zone mode or duration.
 */
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.BiDirectionalLink;

public class OverrideInputsEventArgs : LinkEventArgsBase
{
    public Dictionary<string, List<int>> InputsByPanelMac { get; }
    public InputOverrideType OverrideType { get; }

    public OverrideInputsEventArgs(Guid tenantId, InputOverrideType overrideType, Dictionary<string, List<int>> inputs) : base(tenantId)
    {
        OverrideType = overrideType;
        InputsByPanelMac = inputs;
    }
}
