/*
 * Flat row for one aux output, carrying the ids and display names of the output and its panel,
 * partition and site. It also holds panel model, panel and output status strings, and a
 * firmware-out-of-date flag.
 */
namespace ProtectorNet.Database.SQL;

public class AuxOutputOverviewEntry
{
    public int PartitionId { get; set; }
    public int SiteId { get; set; }
    public int PanelId { get; set; }
    public int OutputId { get; set; }

    public string? SiteName { get; set; }
    public string? PartitionName { get; set; }
    public string? PanelName { get; set; }
    public string? OutputName { get; set; }
    public string? PanelStatusId { get; set; }
    public string? OutputStatusId { get; set; }
    public string? PanelModel { get; set; }
    public bool FirmwareOutOfDate { get; set; }
}
