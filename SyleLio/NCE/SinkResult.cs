/*
 * Immutable value holding one sink's outcome: its id, success flag and, for failures, an error
 * message, with factories for the not-found, accepted and exception cases.
 */
using System;

namespace ProtectorNet.NCE
{
    public struct SinkResult
    {
        public string SinkId { get; }
        public bool WasSuccess { get; }
        public string ErrorMessage { get; }
        public SinkResult(string sinkId, bool wasSuccess, string errorMessage = null)
        {
            SinkId = sinkId;
            WasSuccess = wasSuccess;
            // The error message is dropped whenever the result is a success.
            ErrorMessage = wasSuccess ? null : errorMessage;
        }

        public static SinkResult NotFound(string sinkId)
        {
            // Not-found failures carry the fixed text "NOT_FOUND" as their error message.
            return new SinkResult(sinkId, false, "NOT_FOUND");
        }

        public static SinkResult Accepted(string sinkId)
        {
            return new SinkResult(sinkId, true);
        }

        public static SinkResult Exception(string sinkId,Exception ex)
        {
            // Only the exception's message is stored, not its type or stack trace.
            return new SinkResult(sinkId, false, ex.Message);
        }
    }
}
