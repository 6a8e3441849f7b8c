/*
 * Named workflow that builds its ordered steps from a context.
 */
namespace ProtectorNet.Lockset.Abstract.Recipes;

public interface ILocksetWorkflowRecipe
{
    string Name { get; }
    IReadOnlyList<ILocksetIntegrationStep> BuildSteps(LocksetIntegrationContext ctx);
}
