/*
 * Builds the provisioning step list from the descriptor's capabilities. When RequiresExternalSite
 * is set, the external site is created first and the integration config is upserted after it. With
 * the flag off, the list holds only the config upsert step.
 */
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Recipes;
using ProtectorNet.Lockset.IntegrationEngine.Workflow.Steps.Provisioning;

namespace ProtectorNet.Lockset.IntegrationEngine.Workflow.Recipes;

public sealed class DefaultProvisioningRecipe : ILocksetWorkflowRecipe
{
    private readonly CreateExternalSiteStep _createExternalSite;
    private readonly UpsertExternalSiteLinkStep _upsertExternalSiteLink;
    private readonly UpsertIntegrationConfigStep _upsertIntegrationConfig;

    public DefaultProvisioningRecipe(
        CreateExternalSiteStep createExternalSite,
        UpsertExternalSiteLinkStep upsertExternalSiteLink,
        UpsertIntegrationConfigStep upsertIntegrationConfig)
    {
        _createExternalSite = createExternalSite;
        _upsertExternalSiteLink = upsertExternalSiteLink;
        _upsertIntegrationConfig = upsertIntegrationConfig;
    }

    public string Name => "default-provisioning";

    public IReadOnlyList<ILocksetIntegrationStep> BuildSteps(LocksetIntegrationContext ctx)
    {
        var steps = new List<ILocksetIntegrationStep>();

        // The config step is added last, so it runs after any external site has been created.
        if (ctx.Descriptor.Capabilities.RequiresExternalSite)
        {
            steps.Add(_createExternalSite);
        }

        steps.Add(_upsertIntegrationConfig);

        return steps;
    }
}
