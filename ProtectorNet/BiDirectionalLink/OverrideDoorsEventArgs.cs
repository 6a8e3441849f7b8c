/*
 * A door override request holds an override type, a door time-zone mode and an optional duration
 * in minutes. It applies them to door indices grouped by panel MAC.
 */
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.BiDirectionalLink;

public class OverrideDoorsEventArgs : LinkEventArgsBase
{
    public Dictionary<string, List<int>> DoorsByPanelMac { get; }
    public DoorTimeZoneMode TimeZoneMode { get; }
    public OverrideTypes OverrideType { get; }
    /// <summary>
    /// Null when no duration was given, and null is also the constructor default.
    /// </summary>
    public int? Minutes { get; }

    public OverrideDoorsEventArgs(Guid tenantId, OverrideTypes overrideType, DoorTimeZoneMode timeZone, Dictionary<string, List<int>> doors, int? minutes = null) : 
        base(tenantId)
    {
        DoorsByPanelMac = doors;
        TimeZoneMode = timeZone;
        OverrideType = overrideType;
        Minutes = minutes;
    }
}
