/*
 * Holds one health issue entry: its issue type is always present, while time, status, message,
 * value and action flags may be null.
 */
using ProtectorNet.Health.Abstract;

namespace ProtectorNet.WebAPI.Controllers.HealthService;

public class HealthIssueRecord
{
    public HealthIssueType Type { get; set; }
    public DateTime? OccurredOn { get; set; }
    public HealthStatus? Status { get; set; }
    public string? Message { get; set; }
    public string? Value { get; set; }
    public HealthActionFlags? Action { get; set; }
}
