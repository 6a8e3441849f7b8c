/*
 * Requires the ExternalSiteId that an earlier step put in the context, then records it on the
 * integration config of the customer, site and partition through the entity link repository.
 * Success is reported once it returns, and exceptions from the repository are not caught here.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Models;
using ProtectorNet.Lockset.Abstract.Repositories;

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

        var links = ctx.ServiceProvider.GetRequiredService<IIntegrationEntityLinkRepository>();

        await links.UpsertExternalSiteIdAsync(
            ctx.TenantId,
            ctx.CustomerId!.Value,
            ctx.SiteId!.Value,
            ctx.PartitionId!.Value,
            ctx.IntegrationKey.Value,
            ctx.ExternalSiteId,
            ct);

        return StepResult.Ok();
    }
}
