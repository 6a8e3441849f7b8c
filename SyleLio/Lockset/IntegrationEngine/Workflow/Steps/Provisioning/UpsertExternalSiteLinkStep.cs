/*
 * Requires the ExternalSiteId that an earlier step put in the context, then calls the config
 * port's CreateSiteAsync again with the customer, site and partition, passing that id as the last
 * text argument. The call's return value is discarded, success is reported once it returns, and
 * exceptions from the port are not caught here.
 */
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Configuration;
using ProtectorNet.Lockset.Abstract.Models;

namespace ProtectorNet.Lockset.IntegrationEngine.Workflow.Steps.Provisioning;

public sealed class UpsertExternalSiteLinkStep : ILocksetIntegrationStep
{
    public string Name => "init.upsert-external-site-link";

    public ExecutionScope GetScope(LocksetIntegrationContext ctx) =>
        new ExecutionScope.PartitionScope(ctx.IntegrationKey, ctx.CustomerId!.Value, ctx.SiteId!.Value, ctx.PartitionId!.Value, ctx.SiteName);

    public async Task<StepResult> ExecuteAsync(LocksetIntegrationContext ctx, CancellationToken ct)
    {
        // A whitespace-only id counts as unset.
        if (string.IsNullOrWhiteSpace(ctx.ExternalSiteId))
            return StepResult.Fail("ExternalSiteId not set in context.");

        var portFactory = ctx.Descriptor.ConfigPortFactory;
        if (portFactory is null)
            return StepResult.Fail("ConfigPortFactory is null but RequiresExternalSite=true.");

        var port = portFactory(ctx.ServiceProvider);

        await port.CreateSiteAsync(
            ctx.CustomerId!.Value,
            ctx.SiteId!.Value,
            ctx.PartitionId!.Value,
            ctx.IntegrationConfigId,
            ctx.ConfigJson,
            ctx.ExternalSiteId,
            ct);

        return StepResult.Ok();
    }
}
