/*
 * Outcome of handing a notification to one sink. The constructor drops any error message on
 * success, and the helpers build the not-found, accepted and exception cases.
 */
namespace ProtectorNet.NCE;
public struct SinkResult
{
    public string SinkId { get; }
    public bool WasSuccess { get; }
    public string? ErrorMessage { get; }

    public SinkResult(string sinkId, bool wasSuccess, string? errorMessage = null)
    {
        SinkId = sinkId;
        WasSuccess = wasSuccess;
        ErrorMessage = wasSuccess ? null : errorMessage;
    }

    public static SinkResult NotFound(string sinkId) => new SinkResult(sinkId, false, "NOT_FOUND");

    public static SinkResult Accepted(string sinkId) => new SinkResult(sinkId, true);

    public static SinkResult Exception(string sinkId, Exception ex) => new SinkResult(sinkId, false, ex.Message);
}
