/*
 * Each public method opens the tenant's database, loads the integration config and returns 0 if it
 * is missing, then saves a Pending job row so the database assigns its Id. The gateway path
 * collects every lockset behind the gateway, adds items for each one and notifies operators. The
 * settings path compares a hash of the request, and the lockset path only writes the job. The
 * resume path adds one Schedule item. Every method hands the job Id to the channel only after its
 * last save, and it disposes the database context in the finally block on every exit.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Configuration;
using ProtectorNet.Lockset.IntegrationEngine.Abstractions;
using ProtectorNet.MultiTenant.Database;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using ProtectorNet.Lockset.IntegrationEngine.Abstractions.Repositories;

namespace ProtectorNet.Lockset.IntegrationEngine.Services;

public sealed class LocksetConfigureStarter : ILocksetConfigureStarter
{
    private readonly ITenantDatabaseLocator _dbLocator;
    private readonly ILocksetJobNotifier _reporter;
    private readonly ILogger<LocksetConfigureStarter> _logger;
    private readonly Abstract.Configuration.ILocksetHashProviderResolver _hashResolver;
    private readonly ITimeProvider _timeProvider;
    /// <summary>
    /// Receives (tenantId, jobId) pairs only after the job and its items are saved, so the
    /// handed-over Id always refers to persisted rows.
    /// </summary>
    private readonly LocksetJobChannel _channel;

    public LocksetConfigureStarter(
        ITenantDatabaseLocator dbLocator,
        ILocksetJobNotifier reporter,
        ILogger<LocksetConfigureStarter> logger,
        ITimeProvider timeProvider, LocksetJobChannel channel,
        Abstract.Configuration.ILocksetHashProviderResolver hashResolver)
    {
        _dbLocator = dbLocator;
        _reporter = reporter;
        _logger = logger;
        _timeProvider = timeProvider;
        _hashResolver = hashResolver;
        _channel = channel;
    }

    // ── Gateway ───────────────────────────────────────────────
    public async Task<int> StartConfigureGatewayAsync(Guid tenantId, IntegrationKey integrationKey, int integrationConfigId, string gatewayExternalId, string createdBy, CancellationToken ct)
    {
        // The context is created per call and owned by this method; if LocateDatabase throws, the
        // try has not begun and nothing is disposed.
        var db = await _dbLocator.LocateDatabase(tenantId);
        try
        {
            // Captured once so the job's TriggeredAt, CreatedAt and every item timestamp in this
            // call share the same value.
            var now = _timeProvider.Now();

            var config = await db.LocksetIntegrationConfigs.FirstOrDefaultAsync(c => c.Id == integrationConfigId, ct);
            if (config is null)
            {
                _logger.LogError("Integration config not found. ConfigId={Id}", integrationConfigId);
                // A return of 0 means no job was queued; every start method uses this same
                // convention.
                return 0;
            }

            var gwDevice = await db.LocksetIntegrationDevices
                .Where(d => d.IntegrationConfigId == integrationConfigId
                         && d.ExternalEntityId == gatewayExternalId
                         && d.EntityType == "Gateway"
                         && d.DeletedOn == null)
                .FirstOrDefaultAsync(ct);

            // A missing gateway device is not fatal; it only changes which value identifies the
            // gateway in notifications.
            if (gwDevice is null)
                _logger.LogWarning("Gateway device not found in devices table. Notifications will use raw gatewayExternalId. ConfigId={ConfigId} GatewayId={GwId}",
                   integrationConfigId, gatewayExternalId);

               // Prefers the device's ExternalKey over the raw id, then strips colons and dashes
               // and uppercases, e.g. "aa:bb-cc" becomes "AABBCC".
               string notifyMac = NormalizeMac(gwDevice?.ExternalKey ?? gatewayExternalId);

            // This is an inner join of live lockset devices with live doors whose parent is this
            // gateway, and it yields one row per matching door. Distinct keeps a device linked to
            // two such doors listed once.
            var locksets = await db.LocksetIntegrationDevices
                .Where(dev => dev.IntegrationConfigId == integrationConfigId
                           && dev.EntityType == "Lockset"
                           && dev.DeletedOn == null)
                .Join(db.LocksetIntegrationDoors.Where(d => d.ParentExternalDeviceId == gatewayExternalId
                                                         && d.DeletedOn == null),
                    device => device.ExternalEntityId,
                    door   => door.ExternalDeviceId,
                    (device, door) => device)
                .Distinct()
                .ToListAsync(ct);

            // With no locksets, the operator gets a notice marked complete and no job is created.
            // SupersedeOldJobsAsync is not reached.
            if (!locksets.Any())
            {
                await NotifyAsync(tenantId, config.CustomerId, config.PartitionId, gatewayExternalId,
                                  notifyMac, "No locksets registered for this gateway.", false, true);
                return 0;
            }

            // Runs before the new job is added, so the new job cannot be among the rows this call
            // touches.
            await LocksetJobRepository.SupersedeOldJobsAsync(db, integrationConfigId, gatewayExternalId, now, ct);

            var job = new LocksetIntegrationJob
            {
                IntegrationConfigId = integrationConfigId,
                GatewayExternalId = gatewayExternalId,
                Status = "Pending",
                TriggeredAt = now,
                CreatedBy = createdBy,
                CreatedAt = now
            };
            db.LocksetIntegrationJobs.Add(job);
            // This first save gives job.Id a database value, which each item needs as its parent
            // key.
            await db.SaveChangesAsync(ct);

            int totalItems = 0;
            // The provider is resolved once from the stored config's IntegrationKey and shared by
            // the items of every lockset.
            var hashProvider = _hashResolver.TryResolve(config.IntegrationKey);

            foreach (var lockset in locksets)
                totalItems += await LocksetJobItemFactory.CreateItemsAsync(db, job.Id, lockset, now, ct, hashProvider, tenantId);

            await db.SaveChangesAsync(ct);

            // This only chooses the wording. For example, with 3 locksets and a running job for
            // this gateway the message is "3 locksets queued for processing."; with no running job
            // it is "3 locksets ready for processing.".
            var hasRunning = await LocksetJobRepository.HasRunningJobAsync(db, integrationConfigId, gatewayExternalId, ct);
            var msg = hasRunning
                ? $"{locksets.Count} locksets queued for processing."
                : $"{locksets.Count} locksets ready for processing.";

            // isComplete is false because the queued work has not run yet.
            await NotifyAsync(tenantId, config.CustomerId, config.PartitionId, gatewayExternalId, notifyMac, msg, false, false);

            _logger.LogInformation("Gateway update job created. JobId={Id} Gateway={Gw} Locksets={L} Items={I}",
                job.Id, gatewayExternalId, locksets.Count, totalItems);

            _channel.Enqueue(tenantId, job.Id);

            return job.Id;
        }
        finally
        {
            // The context is disposed on success, on the early returns and when an exception is
            // thrown.
            db?.Dispose();
        }
    }

    // ── Settings ──────────────────────────────────────────────
    public async Task<int> StartConfigureSettingsAsync(Guid tenantId, int integrationConfigId, string locksetExternalId, Abstract.Models.UpdateLockSettingsRequest request, string createdBy, CancellationToken ct)
    {
        var db = await _dbLocator.LocateDatabase(tenantId);
        try
        {
            var now = _timeProvider.Now();

            var config = await db.LocksetIntegrationConfigs.FirstOrDefaultAsync(c => c.Id == integrationConfigId, ct);
            if (config is null)
            {
                _logger.LogError("Integration config not found. ConfigId={Id}", integrationConfigId);
                return 0;
            }

            // The item factory receives both the payload and its hash. Identical requests
            // serialize to the same JSON and so to the same hash.
            var payloadJson = JsonSerializer.Serialize(request);
            var newHash = ComputeHash(payloadJson);

            var job = new LocksetIntegrationJob
            {
                IntegrationConfigId = integrationConfigId,
                LocksetExternalId = locksetExternalId,
                Status = "Pending",
                TriggeredAt = now,
                CreatedBy = createdBy,
                CreatedAt = now
            };
            db.LocksetIntegrationJobs.Add(job);
            // The job is saved before the factory call so the item can reference job.Id. When the
            // settings are unchanged, this row stays in the database.
            await db.SaveChangesAsync(ct);

            var created = await LocksetJobItemFactory.CreateSettingsItemAsync(
                db, job.Id, integrationConfigId, locksetExternalId, payloadJson, newHash, now, ct);

            // When no item was created, the already saved job is marked Done with FinishedAt set,
            // and 0 is returned. Nothing is enqueued, so no processing runs for it.
            if (!created)
            {
                job.Status = "Done";
                job.FinishedAt = now;
                await db.SaveChangesAsync(ct);
                _logger.LogInformation("Settings unchanged, job closed. Lockset={Lock}", locksetExternalId);
                return 0;
            }

            _logger.LogInformation("Settings job created. JobId={Id} Lockset={Lock}", job.Id, locksetExternalId);
            _channel.Enqueue(tenantId, job.Id);

            return job.Id;
        }
        finally
        {
            db?.Dispose();
        }
    }

    // ── Lockset ───────────────────────────────────────────────
    public async Task<int> StartConfigureLocksetAsync(Guid tenantId, int integrationConfigId, string locksetExternalId, string createdBy, CancellationToken ct)
    {
        var db = await _dbLocator.LocateDatabase(tenantId);
        try
        {
            var now = _timeProvider.Now();

            var config = await db.LocksetIntegrationConfigs.FirstOrDefaultAsync(c => c.Id == integrationConfigId, ct);

            if (config is null)
            {
                _logger.LogError("Integration config not found. ConfigId={Id}", integrationConfigId);
                return 0;
            }

            // Unlike the gateway path, a missing lockset stops the call before any job row is
            // written.
            var lockset = await db.LocksetIntegrationDevices
                .Where(d => d.IntegrationConfigId == integrationConfigId
                         && d.ExternalEntityId == locksetExternalId
                         && d.EntityType == "Lockset"
                         && d.DeletedOn == null)
                .FirstOrDefaultAsync(ct);

            if (lockset is null)
            {
                _logger.LogWarning("Lockset not found. Id={Id}", locksetExternalId);
                return 0;
            }

            // No items are added here; the job carries only the lockset id when it is enqueued.
            var job = new LocksetIntegrationJob
            {
                IntegrationConfigId = integrationConfigId,
                LocksetExternalId = locksetExternalId,
                Status = "Pending",
                TriggeredAt = now,
                CreatedBy = createdBy,
                CreatedAt = now
            };
            db.LocksetIntegrationJobs.Add(job);
            await db.SaveChangesAsync(ct);

            _logger.LogInformation("Lockset job created. JobId={Id} Lockset={Lock}", job.Id, locksetExternalId);
            _channel.Enqueue(tenantId, job.Id);

            return job.Id;
        }
        finally
        {
            db?.Dispose();
        }
    }

    /// <summary>
    /// The lockset's existence is not checked here; only the config lookup can stop job creation.
    /// </summary>
    public async Task<int> StartResumeScheduleAsync(Guid tenantId, int integrationConfigId, string locksetExternalId, string createdBy, CancellationToken ct)
    {
        var db = await _dbLocator.LocateDatabase(tenantId);
        try
        {
            var now = _timeProvider.Now();

            var config = await db.LocksetIntegrationConfigs.FirstOrDefaultAsync(c => c.Id == integrationConfigId, ct);

            if (config is null)
            {
                _logger.LogError("Integration config not found. ConfigId={Id}", integrationConfigId);
                return 0;
            }

            var job = new LocksetIntegrationJob
            {
                IntegrationConfigId = integrationConfigId,
                LocksetExternalId = locksetExternalId,
                Status = "Pending",
                TriggeredAt = now,
                CreatedBy = createdBy,
                CreatedAt = now
            };
            db.LocksetIntegrationJobs.Add(job);
            await db.SaveChangesAsync(ct);

            // There is exactly one item. RecordId repeats the lockset id, and ForceUpdate with
            // Incremental mode is fixed for every resume.
            var item = new LocksetIntegrationJobItem
            {
                LocksetJobId = job.Id,
                LocksetExternalId = locksetExternalId,
                RecordType = "Schedule",
                RecordId = locksetExternalId,
                Operation = "ForceUpdate",
                SyncMode = "Incremental",
                Status = "Pending",
                CreatedAt = now
            };

            db.LocksetIntegrationJobItems.Add(item);

            try
            {
                // The item is saved separately from the job. If this save throws, the exception
                // propagates, the job row from the earlier save remains without an item, and
                // nothing is enqueued.
                await db.SaveChangesAsync(ct);

                _channel.Enqueue(tenantId, job.Id);
                _logger.LogInformation("Resume schedule job created. JobId={Id} Lockset={Lock}", job.Id, locksetExternalId);

                return job.Id;
            }
            catch (Exception)
            {
                throw;
            }
        }
        finally
        {
            db?.Dispose();
        }
    }

    // ── Helpers ───────────────────────────────────────────────
    private static string NormalizeMac(string s) => s.Replace(":", "").Replace("-", "").ToUpperInvariant();
    /// <summary>
    /// Returns the SHA-256 of the UTF-8 bytes as 64 lowercase hex characters, so equal JSON strings
    /// always give equal hashes.
    /// </summary>
    private static string ComputeHash(string json)
    { var d = SHA256.HashData(Encoding.UTF8.GetBytes(json)); return Convert.ToHexString(d).ToLowerInvariant(); }

    /// <summary>
    /// Notification failures are caught and logged as warnings, so they never undo or abort job
    /// creation. CancellationToken.None is passed on purpose, so cancelling the caller's request
    /// does not stop a notice that has already started.
    /// </summary>
    private async Task NotifyAsync(Guid tenantId, int customerId, int partitionId, string deviceId, string macAddress, string message, bool isError, bool isComplete)
    {
        try { await _reporter.NotifyAsync(tenantId, customerId, partitionId, deviceId, macAddress, message, isError, isComplete, CancellationToken.None); }
        catch (Exception ex) { _logger.LogWarning(ex, "Notification failed. DeviceId={Id}", deviceId); }
    }
}
