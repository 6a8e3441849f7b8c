/*
 * Deletion steps for one lockset: first the lockset itself, then its core entities. Each call
 * builds new step instances, and they run in list order.
 */
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Recipes;
using ProtectorNet.Lockset.IntegrationEngine.Workflow.Steps.Deprovisioning;

namespace ProtectorNet.Lockset.IntegrationEngine.Workflow.Recipes
{
    public sealed class DeleteLocksetRecipe : ILocksetWorkflowRecipe
    {
        public string Name => "deprovision.delete-lockset";

        public IReadOnlyList<ILocksetIntegrationStep> BuildSteps(LocksetIntegrationContext ctx)
        {
            return new List<ILocksetIntegrationStep>
            {
                new DeleteSingleLocksetStep(),
                new DeleteLocksetCoreEntitiesStep()
            };
        }
    }
}
