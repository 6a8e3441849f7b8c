namespace ProtectorNet.Health.Abstract;

public enum HealthStatus
{
    /// <summary>
    /// Ordered by severity, so comparisons such as status &gt;= Warning hold.
    /// </summary>
    Healthy, 

    Warning,

    Critical
}
