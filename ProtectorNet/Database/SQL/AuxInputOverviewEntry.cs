/*
 * Flat row for one aux input, carrying the ids and display names of the input and its panel,
 * partition and site. It also holds panel model, panel and input status strings, and a
 * firmware-out-of-date flag.
 */
namespace ProtectorNet.Database.SQL;

public class AuxInputOverviewEntry
{
    public int PartitionId { get; set; }
    public int SiteId { get; set; }
    public int PanelId { get; set; }
    public int InputId { get; set; }

    public string? SiteName { get; set; }
    public string? PartitionName { get; set; }
    public string? PanelName { get; set; }
    public string? InputName { get; set; }
    public string? PanelStatusId { get; set; }
    public string? InputStatusId { get; set; }
    public string? PanelModel { get; set; }
    public bool FirmwareOutOfDate { get; set; }
}
