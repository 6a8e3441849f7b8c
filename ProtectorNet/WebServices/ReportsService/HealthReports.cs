/*
 * Models health history. Each HealthHistory is one issue, keyed by a Guid, with a date, type,
 * status and its own list of timestamped HealthRecord entries. HealthHistoryCSV is a single flat
 * row with one message and one value instead of nested records.
 */
using ProtectorNet.Health.Abstract;

namespace ProtectorNet.WebServices.ReportsService;


public class HealthHistory
{
    public Guid IssueId { get; set; }
    public DateTime Date { get; set; }
    public HealthIssueType Type { get; set; }
    public HealthStatus Status { get; set; }
    /// <summary>
    /// Each record keeps its own status, so the list can show how the issue's status changed over
    /// time.
    /// </summary>
    public List<HealthRecord> Records { get; set; }
}

public class HealthRecord
{
    public int Id { get; set; }
    public DateTime OccurredOn { get; set; }
    public HealthStatus Status { get; set; }
    public string Value { get; set; }
    public string Message { get; set; }
}

public class HealthHistoryCSV
{
    public DateTime Date { get; set; }
    public HealthIssueType Type { get; set; }
    public HealthStatus Status { get; set; }
    public string Message { get; set; }
    public string Value { get; set; }
}
