/*
 * Queue item lifecycle states, numbered from 1, so a zero value is unnamed.
 */
namespace ProtectorNet.Lockset.IntegrationEngine.Workflow.Persistence;

public enum QueueItemStatus
{
    Pending = 1,
    Processing,
    Done,
    Failed
}
