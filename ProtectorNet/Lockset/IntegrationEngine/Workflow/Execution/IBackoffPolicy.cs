/*
 * Maps a retry attempt number to how long to wait before retrying.
 */
namespace ProtectorNet.Lockset.IntegrationEngine.Workflow.Execution;

public interface IBackoffPolicy
{
    TimeSpan GetDelay(int attempt);
}
