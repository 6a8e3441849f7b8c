/*
 * Flat overview row for one elevator floor, with ids and names for its elevator, panel, partition
 * and site. It holds separate status strings for panel, elevator and floor, plus panel model, a
 * firmware flag and a camera count.
 */
namespace ProtectorNet.Database.SQL;

public class FloorOverviewEntry
{
    public int PartitionId { get; set; }
    public int SiteId { get; set; }
    public int PanelId { get; set; }
    public int FloorId { get; set; }
    public int ElevatorId { get; set; }
    public string? ElevatorName { get; set; }
    public string? SiteName { get; set; }
    public string? PartitionName { get; set; }
    public string? PanelName { get; set; }
    public string? FloorName { get; set; }
    public string? PanelStatusId { get; set; }
    public string? ElevatorStatusId { get; set; }
    public string? FloorStatusId { get; set; }
    public string? PanelModel { get; set; }
    public bool FirmwareOutOfDate { get; set; }
    public int Cameras { get; set; }
}
