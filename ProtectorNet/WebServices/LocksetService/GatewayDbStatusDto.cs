/*
 * Snapshot of a gateway database sync in three levels: one operation with overall counts and a
 * percent, per-lockset progress under it, and per-record item results under each lockset. Every
 * property is init-only, so each object is filled once when built and not changed after.
 */
namespace ProtectorNet.WebServices.LocksetService;

public sealed class GatewayDbStatusDto
{
    public int     OperationId { get; init; }
    public string? LockName    { get; init; }
    public string? LocksetId   { get; init; }
    public DateTime? StartedOn { get; init; }

    public string Message      { get; init; }

    public int Percent         { get; init; }
    public int TotalCount      { get; init; }
    public int DoneCount       { get; init; }
    public int SuccessCount    { get; init; }
    public int SkippedCount    { get; init; }
    public int FailedCount     { get; init; }

    /// <summary>
    /// Starts as an empty list, so an operation with no locksets enumerates as empty rather than
    /// null.
    /// </summary>
    public List<GatewayDbLocksetProgressDto> Locksets { get; init; } = new();
}

public sealed class GatewayDbLocksetProgressDto
{
    /// <summary>
    /// These strings default to empty rather than null, unlike Name and ErrorDetail, which stay
    /// nullable.
    /// </summary>
    public string LocksetId          { get; init; } = "";
    public string? Name              { get; init; }
    public string OverallStatus      { get; init; } = "";
    public int TotalItems            { get; init; }
    public int DoneItems             { get; init; }
    public int SuccessItems          { get; init; }
    public int SkipItems             { get; init; }
    public int FailedItems           { get; init; }
    public int Percent               { get; init; }
    public string NotificationKey    { get; init; } = "";
    /// <summary>
    /// Starts empty, so a lockset with no reported records still has a list.
    /// </summary>
    public List<GatewayDbItemDetailDto> Items { get; init; } = new();
}

public sealed class GatewayDbItemDetailDto
{
    public string RecordType   { get; init; } = "";
    public string Operation    { get; init; } = "";
    public string Status       { get; init; } = "";
    public string? ErrorDetail { get; init; }
}
