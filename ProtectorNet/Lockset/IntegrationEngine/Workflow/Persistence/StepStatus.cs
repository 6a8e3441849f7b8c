/*
 * Step execution states, numbered from 1, so a default zero matches none.
 */
namespace ProtectorNet.Lockset.IntegrationEngine.Workflow.Persistence;

public enum StepStatus
{
    Pending = 1,
    Running,
    Succeeded,
    Failed
}
