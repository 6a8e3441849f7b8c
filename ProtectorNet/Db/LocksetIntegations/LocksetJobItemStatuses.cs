/*
 * Status strings for the items of a lockset job; each constant's value is its own name, spelled
 * and cased exactly.
 */
namespace ProtectorNet.Db.LocksetIntegations
{
    public static class LocksetJobItemStatuses
    {
        public const string Pending = "Pending";
        public const string Running = "Running";
        public const string WaitingCompletionResult = "WaitingCompletionResult";
        public const string Success = "Success";
        public const string Skip = "Skip";
        public const string Failed = "Failed";
    }
}
