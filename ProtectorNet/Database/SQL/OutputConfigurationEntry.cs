/*
 * Flat configuration row for one panel output, with partition, site and panel, plus an optional
 * time zone and holiday group. It carries output and door indexes, usage as a value and label
 * pair, and event-reporting, reset and protection flags.
 */
namespace ProtectorNet.Database.SQL;

public class OutputConfigurationEntry
{
    public int PartitionId { get; set; }
    public string? PartitionName { get; set; }
    public int SiteId { get; set; }
    public string? SiteName { get; set; }
    public int PanelId { get; set; }
    public string? PanelName { get; set; }
    public int OutputId { get; set; }
    public string? OutputName { get; set; }
    public int? TimeZoneId { get; set; }
    public string? TimeZone { get; set; }
    public int? HolidayGroupId { get; set; }
    public string? HolidayGroup { get; set; }
    public string? PanelType { get; set; }
    public int OutputIndex { get; set; }
    public int DoorIndex { get; set; }
    public int DefaultOutputUsage { get; set; }
    public int OutputUsageVal { get; set; }
    public string? OutputUsage { get; set; }
    public bool DoNotReportEvents { get; set; }
    /// <summary>
    /// ResetValue and Protected are nullable, so a row can leave these settings unset.
    /// </summary>
    public bool? ResetValue { get; set; }
    public bool? Protected { get; set; }
}
