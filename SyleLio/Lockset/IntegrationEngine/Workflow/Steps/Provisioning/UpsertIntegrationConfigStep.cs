/*
 * Saves the encrypted integration settings for a newly created vendor site and then starts a
 * vendor session with them. It needs the ExternalSiteId from an earlier step and writes the new
 * row's Id back to ctx.IntegrationConfigId so later steps can refer to it. Any exception thrown
 * while building or inserting the row becomes an UPSERT_FAILED result.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.DateHelpers;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Configuration;
using ProtectorNet.Lockset.Abstract.Models;
using ProtectorNet.Lockset.Abstract.Repositories;
using ProtectorNet.Db;

namespace ProtectorNet.Lockset.IntegrationEngine.Workflow.Steps.Provisioning;

public sealed class UpsertIntegrationConfigStep : ILocksetIntegrationStep
{
    private readonly IIntegrationConfigRepository _repo;
    private readonly LocksetConfigJsonCrypto _crypto;
    private readonly ITimeProvider _timeProvider;

    public string Name => "init.upsert-integration-config";

    public UpsertIntegrationConfigStep(
        IIntegrationConfigRepository repo,
        LocksetConfigJsonCrypto crypto,
        ITimeProvider timeProvider)
    {
        _repo = repo;
        _crypto = crypto;
        _timeProvider = timeProvider;
    }

    public ExecutionScope GetScope(LocksetIntegrationContext ctx) =>
        new ExecutionScope.PartitionScope(ctx.IntegrationKey, ctx.CustomerId!.Value, ctx.SiteId!.Value, ctx.PartitionId!.Value, ctx.SiteName);

    public async Task<StepResult> ExecuteAsync(LocksetIntegrationContext ctx, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(ctx.ExternalSiteId))
            return StepResult.Fail("MISSING_SITE_ID", "ExternalSiteId not set in context. Run CreateExternalSiteStep first.");

        try
        {
            // ✅ Build config without Insert first — keep reference for after-insert actions
            var config = new LocksetIntegrationConfig
            {
                IntegrationKey = ctx.IntegrationKey.Value,
                ExternalSiteId = ctx.ExternalSiteId!,
                Name = ctx.SiteName ?? ctx.ExternalSiteId!,
                CustomerId = ctx.CustomerId!.Value,
                SiteId = ctx.SiteId!.Value,
                PartitionId = ctx.PartitionId!.Value,
                ConfigJson = _crypto.Encrypt(ctx.ConfigJson),
                IsEnabled = true,
                CreatedAt = _timeProvider.Now(),
                UpdatedAt = _timeProvider.Now()
            };

            // The row holds ConfigJson only in encrypted form and uses ExternalSiteId as Name when
            // SiteName is null. CreatedAt and UpdatedAt come from two separate Now() calls.
            await _repo.InsertAsync(ctx.TenantId, config, ct);

            // Read after the insert, so this relies on the repository filling in the row's Id.
            ctx.IntegrationConfigId = config.Id;

            // ✅ Start vendor session from ctx.ConfigJson (plaintext) — no extra decrypt needed
            var sessionManager = ctx.ServiceProvider.GetService<ILocksetSessionManager>();

            // If no ILocksetSessionManager is registered, the config is still saved and the step
            // still succeeds.
            if (sessionManager is not null)
            {
                // The session starts on a background task that the step does not wait for. Its
                // exceptions therefore never reach the catch below and cannot change the result.
                _ = Task.Run(async () =>
                {
                    await sessionManager.StartSessionAsync(ctx.TenantId, ctx.IntegrationConfigId, ctx.ConfigJson, ct);
                }, ct);
            }

            return StepResult.Ok($"Config Inserted. ExternalSiteId={ctx.ExternalSiteId}");
        }
        catch (Exception ex)
        {
            return StepResult.Fail("UPSERT_FAILED", ex.Message, ex);
        }
    }
}
