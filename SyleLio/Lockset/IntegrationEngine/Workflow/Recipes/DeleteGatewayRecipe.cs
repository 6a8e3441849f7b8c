/*
 * Deletion steps for one gateway: its locksets first, then the gateway itself, then the core
 * entities tied to it. Each call builds new step instances, and they run in list order.
 */
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Recipes;
using ProtectorNet.Lockset.IntegrationEngine.Workflow.Steps.Deprovisioning;

namespace ProtectorNet.Lockset.IntegrationEngine.Workflow.Recipes
{
    public sealed class DeleteGatewayRecipe : ILocksetWorkflowRecipe
   {
       public string Name => "deprovision.delete-gateway";

       public IReadOnlyList<ILocksetIntegrationStep> BuildSteps(LocksetIntegrationContext ctx)
       {
           return new List<ILocksetIntegrationStep>
           {
               new DeleteGatewayLocksetsStep(),
               new DeleteSingleGatewayStep(),
               new DeleteGatewayCoreEntitiesStep()
           };
       }
    }
}
