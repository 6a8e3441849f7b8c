namespace ProtectorNet.Health.Abstract;

public enum HealthStatus
{
    /// <summary>
    /// Ordered by severity, so comparisons such as status &gt;= Warning hold.
    /// </summary>
    Healthy, 

    Warning,

    Critical,

    /// <summary>
    /// No status known (nothing reported yet); after the others so that their stored values stay.
    /// </summary>
    Unknown = 3
}
