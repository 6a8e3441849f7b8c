/*
 * The status strings of a lockset job item (LocksetIntegrationJobItem.Status), as the job repository writes them.
 */
namespace ProtectorNet.Lockset.Abstract.Models;

public static class IntegrationJobItemStatus
{
    public const string Pending = "Pending";
    public const string Running = "Running";
    public const string WaitingCompletionResult = "WaitingCompletionResult";
    public const string Success = "Success";
    public const string Skip = "Skip";
    public const string Failed = "Failed";
}
