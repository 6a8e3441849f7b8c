/*
 * Flat configuration row for one door, with its time zone, holiday group, optional inside and
 * outside readers, panel, partition and site. Three computed properties turn the stored names and
 * indexes into labels through the localized Reporting.Row_DeviceWithPort format.
 */
using ProtectorNet.Lang;

namespace ProtectorNet.Database.SQL;

public class DoorConfigurationEntry
{
    public string? DoorHolidayGroup { get; set; }
    public int DoorHolidayGroupId { get; set; }
    public int DoorId { get; set; }
    public string? DoorName { get; set; }
    public int? DoorIndex { get; set; }

    /// <summary>
    /// The label is null when the name is null. Otherwise the stored index is shown plus one, so
    /// index 0 prints as 1. A null DoorIndex makes DoorIndex + 1 null, and string.Format renders
    /// that slot as empty.
    /// </summary>
    public string? DoorDisplayName =>
        DoorName != null ? string.Format(Reporting.Row_DeviceWithPort, DoorName, DoorIndex + 1) : null;

    public string? DoorTimeZone { get; set; }
    public int DoorTimeZoneId { get; set; }
    public int? InsideReaderId { get; set; }
    public string? InsideReaderName { get; set; }
    public int? InsideReaderIndex { get; set; }

    /// <summary>
    /// Same rule as the door label: null name gives null, and the index is shown plus one.
    /// </summary>
    public string? InsideReaderDisplayName =>
        InsideReaderName != null ? string.Format(Reporting.Row_DeviceWithPort, InsideReaderName, InsideReaderIndex + 1) : null;

    public int? OutsideReaderId { get; set; }
    public string? OutsideReaderName { get; set; }
    public int? OutsideReaderIndex { get; set; }

    /// <summary>
    /// Same rule again for the outside reader, whose index may also be null.
    /// </summary>
    public string? OutsideReaderDisplayName =>
        OutsideReaderName != null ? string.Format(Reporting.Row_DeviceWithPort, OutsideReaderName, OutsideReaderIndex + 1) : null;

    public int PanelId { get; set; }
    public string? PanelName { get; set; }
    public int PartitionId { get; set; }
    public string? PartitionName { get; set; }
    public int SiteId { get; set; }
    public string? SiteName { get; set; }
}
