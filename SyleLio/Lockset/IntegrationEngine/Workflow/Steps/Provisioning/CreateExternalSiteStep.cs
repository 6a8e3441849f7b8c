/*
 * Has the integration's config port create the vendor site for the context's customer, site and
 * partition, then records the returned id in ctx.ExternalSiteId for the steps that follow. A
 * missing factory, a null port or a blank returned id ends the step as a failure, and the context
 * is left untouched.
 */
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Configuration;
using ProtectorNet.Lockset.Abstract.Models;

namespace ProtectorNet.Lockset.IntegrationEngine.Workflow.Steps.Provisioning;

public sealed class CreateExternalSiteStep : ILocksetIntegrationStep
{
    public string Name => "init.create-external-site";

    /// <summary>
    /// Reading .Value on a null CustomerId, SiteId or PartitionId throws InvalidOperationException,
    /// so the context must carry all three.
    /// </summary>
    public ExecutionScope GetScope(LocksetIntegrationContext ctx) =>
        new ExecutionScope.PartitionScope(ctx.IntegrationKey, ctx.CustomerId!.Value, ctx.SiteId!.Value, ctx.PartitionId!.Value, ctx.SiteName);

    public async Task<StepResult> ExecuteAsync(LocksetIntegrationContext ctx, CancellationToken ct)
    {
        var portFactory = ctx.Descriptor.ConfigPortFactory;
        if (portFactory is null)
            return StepResult.Fail("ConfigPortFactory is null but RequiresExternalSite=true.");

        var port = portFactory(ctx.ServiceProvider);
        if (port is null)
            return StepResult.Fail("ConfigPort is null but RequiresExternalSite=true.");

        var externalSiteId = await port.CreateSiteAsync(
            ctx.CustomerId!.Value,
            ctx.SiteId!.Value,
            ctx.PartitionId!.Value,
            ctx.IntegrationConfigId,
            ctx.ConfigJson,
            ctx.SiteName,
            ct);

        if (string.IsNullOrWhiteSpace(externalSiteId))
            return StepResult.Fail("CreateSiteAsync returned empty ExternalSiteId.");

        ctx.ExternalSiteId = externalSiteId;
        return StepResult.Ok();
    }
}
