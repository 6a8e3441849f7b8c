/*
 * Site removal runs from the leaves up. External locksets are deleted first, then external
 * gateways, then core entities, and the external site itself goes last. Each call builds new step
 * instances.
 */
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Recipes;
using ProtectorNet.Lockset.IntegrationEngine.Workflow.Steps.Deprovisioning;

namespace ProtectorNet.Lockset.IntegrationEngine.Workflow.Recipes
{
    public sealed class DeleteSiteRecipe : ILocksetWorkflowRecipe
    {
        public string Name => "deprovision.delete-site";

        public IReadOnlyList<ILocksetIntegrationStep> BuildSteps(LocksetIntegrationContext ctx)
        {
            return new List<ILocksetIntegrationStep>
            {
                new DeleteExternalLocksetsStep(),   // ✅ önce
                new DeleteExternalGatewaysStep(),   // ✅ sonra
                new DeleteCoreEntitiesStep(),       // ✅ core
                new DeleteExternalSiteStep()        // ✅ en son
            };
        }
    }
}
