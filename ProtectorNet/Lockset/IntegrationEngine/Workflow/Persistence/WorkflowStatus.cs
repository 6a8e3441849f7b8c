/*
 * Workflow states numbered from 1; unlike steps, a workflow can be Cancelled.
 */
namespace ProtectorNet.Lockset.IntegrationEngine.Workflow.Persistence;

public enum WorkflowStatus
{
    Pending = 1,
    Running,
    Succeeded,
    Failed,
    Cancelled
}
