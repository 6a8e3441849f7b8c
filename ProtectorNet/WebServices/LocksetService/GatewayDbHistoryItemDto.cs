/*
 * One finished sync job in gateway history, with its final status, outcome counts and an
 * up-to-date flag.
 */
namespace ProtectorNet.WebServices.LocksetService;

public sealed class GatewayDbHistoryItemDto
{
    public int      JobId            { get; init; }
    public string?  LocksetEntityId  { get; init; }
    public string?  Name             { get; init; }
    /// <summary>
    /// Nullable, so a missing finish time stays null rather than DateTime.MinValue.
    /// </summary>
    public DateTime? FinishedOn      { get; init; }
    public string   JobStatus        { get; init; } = "";
    public int      TotalCount       { get; init; }
    public int      SuccessCount     { get; init; }
    public int      SkippedCount     { get; init; }
    public int      FailedCount      { get; init; }
    public bool     IsUpToDate       { get; init; }
}
