/*
 * Flat configuration row for one elevator floor, with its number, time zone, holiday group,
 * elevator, panel, partition and site. The reader is optional.
 */
namespace ProtectorNet.Database.SQL;

public class ElevatorConfigurationEntry
{
    public int ElevatorId { get; set; }
    public string? ElevatorName { get; set; }
    public string? FloorHolidayGroup { get; set; }
    public int FloorHolidayGroupId { get; set; }
    public int FloorId { get; set; }
    public string? FloorName { get; set; }
    public int FloorNumber { get; set; }
    public string? FloorTimeZone { get; set; }
    public int FloorTimeZoneId { get; set; }
    public int PanelId { get; set; }
    public string? PanelName { get; set; }
    public int PartitionId { get; set; }
    public string? PartitionName { get; set; }
    /// <summary>
    /// ReaderId is nullable, so a floor row can have no reader.
    /// </summary>
    public int? ReaderId { get; set; }
    public string? ReaderName { get; set; }
    public int SiteId { get; set; }
    public string? SiteName { get; set; }
}
