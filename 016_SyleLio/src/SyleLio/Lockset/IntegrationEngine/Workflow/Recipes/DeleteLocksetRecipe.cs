/*
 * Deletion steps for one lockset: first the lockset itself, then its core entities. Each call
 * builds new step instances, and they run in list order.
 */
using SyleLio.Lockset.Abstract;
using SyleLio.Lockset.Abstract.Recipes;
using SyleLio.Lockset.IntegrationEngine.Workflow.Steps.Deprovisioning;

namespace SyleLio.Lockset.IntegrationEngine.Workflow.Recipes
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
