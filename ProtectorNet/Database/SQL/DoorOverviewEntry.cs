/*
 * Flat overview row for one door, with ids and names for its panel, partition and site. It adds
 * the door's index and type, panel model, panel and door status strings, a firmware flag and a
 * camera count.
 */
namespace ProtectorNet.Database.SQL;

public class DoorOverviewEntry
{
    public int PartitionId { get; set; }
    public int SiteId { get; set; }
    public int PanelId { get; set; }
    public int DoorId { get; set; }
    public int DoorIndex { get; set; }

    public string? SiteName { get; set; }
    public string? PartitionName { get; set; }
    public string? PanelName { get; set; }
    public string? DoorName { get; set; }
    public string? PanelStatusId { get; set; }
    public string? DoorStatusId { get; set; }
    public string? PanelModel { get; set; }
    public bool FirmwareOutOfDate { get; set; }
    public string? DoorType { get; set; }
    public int Cameras { get; set; }
}
