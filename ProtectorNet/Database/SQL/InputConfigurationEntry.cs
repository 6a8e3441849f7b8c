/*
 * Flat configuration row for one panel input, with partition, site and panel, plus an optional
 * time zone and holiday group. It carries the input's index, usage, action code, supervision and
 * inversion flags, and optional timing values. Several settings come as a numeric value paired
 * with a text label, such as InputUsageVal and InputUsage.
 */
namespace ProtectorNet.Database.SQL;

public class InputConfigurationEntry
{
    public int PartitionId { get; set; }
    public string? PartitionName { get; set; }
    public int SiteId { get; set; }
    public string? SiteName { get; set; }
    public int PanelId { get; set; }
    public string? PanelName { get; set; }
    public int InputId { get; set; }
    public string? InputName { get; set; }
    public int? TimeZoneId { get; set; }
    public string? TimeZone { get; set; }
    public int? HolidayGroupId { get; set; }
    public string? HolidayGroup { get; set; }
    public string? PanelType { get; set; }
    public int InputIndex { get; set; }
    public int DefaultInputUsage { get; set; }
    public int? InputActionCodeVal { get; set; }
    public string? InputActionCode { get; set; }
    public bool IsSupervised { get; set; }
    public int InputUsageVal { get; set; }
    public string? InputUsage { get; set; }
    public bool IsInverted { get; set; }
    public int? DetectionTime { get; set; }
    public int? Delay { get; set; }
    public int? Duration { get; set; }

    /// <summary>
    /// Targets and RelaySites are single strings, while TargetNames is a list that other code fills
    /// in.
    /// </summary>
    public string? Targets { get; set; }
    public string? RelaySites { get; set; }
    public List<string> TargetNames { get; set; }


    /// <summary>
    /// TargetNames starts as an empty list so callers can add names without a null check. Targets
    /// and RelaySites stay null until set.
    /// </summary>
    public InputConfigurationEntry() 
    {
        TargetNames = new List<string>();
    }
}
