/*
 * An unmanaged-door override request has the same shape as the managed-door one. The difference is
 * that it uses UnmanagedDoorTimeZoneMode and its own event, so handlers for managed and unmanaged
 * doors stay apart.
 */
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.BiDirectionalLink;

public class OverrideUnmanagedDoorsEventArgs : LinkEventArgsBase
{
    public Dictionary<string, List<int>> DoorsByPanelMac { get; }
    public UnmanagedDoorTimeZoneMode TimeZoneMode { get; }
    public OverrideTypes OverrideType { get; }
    /// <summary>
    /// Null when no duration was given, and null is also the constructor default.
    /// </summary>
    public int? Minutes { get; }

    public OverrideUnmanagedDoorsEventArgs(Guid tenantId, OverrideTypes overrideType, UnmanagedDoorTimeZoneMode timeZone, Dictionary<string, List<int>> doors, int? minutes = null) :
        base(tenantId)
    {
        DoorsByPanelMac = doors;
        TimeZoneMode = timeZone;
        OverrideType = overrideType;
        Minutes = minutes;
    }
}
