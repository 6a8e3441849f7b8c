/*
 * From a persisted workflow instance, yields both the recipe to execute and its integration
 * context together as one tuple.
 */
namespace ProtectorNet.Lockset.IntegrationEngine.Workflow.Execution;

using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Recipes;
using ProtectorNet.Lockset.IntegrationEngine.Workflow.Persistence;

public interface IRecipeResolver
{
    Task<(ILocksetWorkflowRecipe Recipe, LocksetIntegrationContext Context)> ResolveAsync(WorkflowInstance instance, CancellationToken ct);
}
