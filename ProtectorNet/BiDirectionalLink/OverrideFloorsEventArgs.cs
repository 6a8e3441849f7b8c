/*
 * A floor override request holds an override type, a floor time-zone mode and an optional duration
 * in minutes. It applies them to floor indices grouped by panel MAC.
 */
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.BiDirectionalLink;

public class OverrideFloorsEventArgs : LinkEventArgsBase
{
    public Dictionary<string, List<int>> FloorsByPanelMac { get; }
    public FloorTimeZoneMode TimeZoneMode { get; }
    public OverrideTypes OverrideType { get; }
    /// <summary>
    /// Null when no duration was given, and null is also the constructor default.
    /// </summary>
    public int? Minutes { get; }

    public OverrideFloorsEventArgs(Guid tenantId, OverrideTypes overrideType, FloorTimeZoneMode timeZone, Dictionary<string, List<int>> floors, int? minutes = null) :
        base(tenantId)
    {
        FloorsByPanelMac = floors;
        TimeZoneMode = timeZone;
        OverrideType = overrideType;
        Minutes = minutes;
    }
}
