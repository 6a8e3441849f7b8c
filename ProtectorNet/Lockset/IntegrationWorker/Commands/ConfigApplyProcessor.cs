/*
 * Applies one config-apply plan and records the outcome on its job item. Each call opens a DI
 * scope, locates the tenant database, loads the item and builds the integration's port from the
 * scoped provider. The port's result sets the item's status, error, retry count and processed
 * time. After saving, the parent job is closed once no item is pending. Exceptions mark the item
 * Failed and are rethrown.
 */
using ProtectorNet.Db;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.Lockset.Abstract.Configuration;
using ProtectorNet.Lockset.Abstract.Models;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Lockset.IntegrationEngine.Registry;

namespace ProtectorNet.Lockset.IntegrationWorker.Commands;

public sealed class ConfigApplyProcessor : IConfigApplyProcessor
{
    private readonly LocksetIntegrationResolver _resolver;
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly ILogger<ConfigApplyProcessor> _logger;

    public ConfigApplyProcessor(
        LocksetIntegrationResolver resolver,
        IServiceScopeFactory scopeFactory,
        ILogger<ConfigApplyProcessor> logger)
    {
        _resolver     = resolver;
        _scopeFactory = scopeFactory;
        _logger       = logger;
    }

    public async Task ExecuteAsync(ConfigApplyPlan payload, CancellationToken ct)
    {
        // The scope owns the locator and the port's dependencies, and all of them are disposed
        // when the method returns.
        using var scope = _scopeFactory.CreateScope();
        var sp = scope.ServiceProvider;

        var locator = sp.GetRequiredService<ITenantDatabaseLocator>();
        using var db = await locator.LocateDatabase(payload.TenantId);

        // Hämta itemet (vi bevarar status/retry/fel)
        var item = await db.LocksetIntegrationJobItems
            .FirstOrDefaultAsync(x => x.Id == payload.OperationItemId, ct);

        // A missing item is logged and the call ends normally, so nothing is recorded and no
        // exception reaches the caller.
        if (item is null)
        {
            _logger.LogWarning(
                "ConfigApplyProcessor: LocksetJobItem not found. ItemId={Id} Tenant={Tenant}",
                payload.OperationItemId, payload.TenantId);
            return;
        }

        try
        {
            var reg = _resolver.Resolve(payload.IntegrationKey);

            var port = reg.Descriptor.ConfigApplyPortFactory(sp);

            var result = await port.ApplyAsync(payload, ct);

            switch (result.Status)
            {
                case ConfigApplyStatus.Success:
                    item.Status = "Success";
                    item.ErrorDetail = null;
                    item.ProcessedAt = DateTime.UtcNow;
                    _logger.LogInformation(
                        "ConfigApply OK. ItemId={Id} Lock={Lock} {RecordType} {Op}",
                        item.Id, item.LocksetExternalId, item.RecordType, item.Operation);
                    break;

                case ConfigApplyStatus.Skipped:
                    item.Status = "Skip";
                    item.ErrorDetail = null;
                    item.ProcessedAt = DateTime.UtcNow;
                    break;

                // AcceptedAsync leaves ProcessedAt unset and keeps the job open, because finalization
                // waits while any item is Pending.
                case ConfigApplyStatus.AcceptedAsync:
                    // AcceptedAsync — låt item vara "Pending" med info i ErrorDetail.
                    item.Status = "Pending";
                    item.ErrorDetail = "AcceptedAsync — polling";
                    item.RetryCount++;
                    break;

                case ConfigApplyStatus.Failed:
                case ConfigApplyStatus.NotSupported:
                // Any status without its own case, including enum values not named here, is
                // treated as a failure.
                default:
                    item.Status = "Failed";
                    item.ErrorDetail = Truncate(result.Error, 4000);
                    item.ProcessedAt = DateTime.UtcNow;
                    item.RetryCount++;
                    _logger.LogWarning(
                        "ConfigApply failed. ItemId={Id} Lock={Lock} Error={Err} Temporary={Tmp}",
                        item.Id, item.LocksetExternalId, result.Error, result.IsTemporary);
                    break;
            }

            // The save must come first: the finalization queries read the database, not the change
            // tracker, so this item's new status has to be stored before it can count.
            await db.SaveChangesAsync(ct);
        }
        catch (Exception ex)
        {
            item.Status = "Failed";
            item.ErrorDetail = Truncate(ex.Message, 4000);
            item.ProcessedAt = DateTime.UtcNow;
            item.RetryCount++;
            await db.SaveChangesAsync(CancellationToken.None);
            await MaybeFinalizeJobAsync(db, item.LocksetJobId, CancellationToken.None);
            _logger.LogError(ex, "ConfigApplyProcessor exception. ItemId={Id} Lock={Lock}",
                item.Id, item.LocksetExternalId);
            throw;
        }

        await MaybeFinalizeJobAsync(db, item.LocksetJobId, ct);
    }

    /// <summary>
    /// Does nothing while any item of the job is Pending, or when the job is missing or already
    /// Done or Failed. Otherwise a single Failed item makes the job Failed: items Success, Skip and
    /// Failed give Failed, while Success and Skip give Done.
    /// </summary>
    private static async Task MaybeFinalizeJobAsync(MainDatabaseContext db, int jobId, CancellationToken ct)
    {
        var hasPending = await db.LocksetIntegrationJobItems
            .AnyAsync(i => i.LocksetJobId == jobId && i.Status == "Pending", ct);
        if (hasPending) return;

        var job = await db.LocksetIntegrationJobs.FirstOrDefaultAsync(j => j.Id == jobId, ct);
        if (job is null || job.Status == "Done" || job.Status == "Failed") return;

        var hasFailed = await db.LocksetIntegrationJobItems
            .AnyAsync(i => i.LocksetJobId == jobId && i.Status == "Failed", ct);

        job.Status    = hasFailed ? "Failed" : "Done";
        job.FinishedAt = DateTime.UtcNow;
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Null and empty strings pass through unchanged; a 5000-character message keeps its first 4000
    /// characters.
    /// </summary>
    private static string? Truncate(string? s, int max) =>
        string.IsNullOrEmpty(s) ? s : (s.Length <= max ? s : s[..max]);
}
