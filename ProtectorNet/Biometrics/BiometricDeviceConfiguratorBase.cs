 /*
  * Runs bulk configuration of an integrator's biometric readers as one background job per tenant
  * and integrator, and provides start, check and stop operations on it. StartConfigureAllAsync
  * builds a JobState, stores it in the cache under a job key, points an active key at its id, and
  * then launches RunJobAsync without awaiting it. RunJobAsync walks the readers in order and calls
  * the subclass's ConfigureSingleDeviceAsync for each one. It then stamps the reader row's
  * LastUpdated and pushes the counts and completion into the status tracker. The check and stop
  * methods read the same two cache keys, and only a Pending or InProgress job counts as active.
  * When the run ends, both cache entries are removed.
  */
 using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.DateHelpers;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.RealTime;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.Biometrics.Common.Status;
using ProtectorNet.Biometrics.Abstract;
using ProtectorNet.Biometrics.Abstract.Interfaces;
using ProtectorNet.Biometrics.Abstract.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;

namespace ProtectorNet.Biometrics
{
    /// <summary>
    /// Subclasses supply the device-specific work through ConfigureSingleDeviceAsync and the other
    /// abstract members, while the base keeps all job bookkeeping in the cache and the status
    /// tracker.
    /// </summary>
    public abstract class BiometricDeviceConfiguratorBase : IBiometricDeviceConfigurator
    {
        private readonly IHubContext<NotificationHub> _notificationHub;
        private readonly ICacheManager _memoryCache;
        private readonly IStatusTracker _statusTracker;
        private readonly ITimeProvider _timeProvider;
        private readonly IDeviceFeatureCache _featureCache;
        private readonly ITenantDatabaseLocator _dbLocator;
        private readonly IServiceScopeFactory _scopeFactory;
        private readonly ILogger<BiometricDeviceConfiguratorBase> _logger;

        /// <summary>
        /// Maps a tenant's integrator to its current job id; for example, integrator 7 maps to
        /// active:{tenant}:biometric:7. While this key holds a running job's id,
        /// StartConfigureAllAsync returns that job instead of starting another.
        /// </summary>
        private static string ActiveKey(Guid tenantId, int integratorId) =>
            $"active:{tenantId}:biometric:{integratorId}";

        /// <summary>
        /// Holds the JobState itself. Including the job id in the key keeps a newer job's entry
        /// apart from an older one for the same integrator.
        /// </summary>
        private static string JobKey(Guid tenantId, int integratorId, Guid jobId) =>
            $"job:{tenantId}:biometric:{integratorId}:job:{jobId}";

        protected BiometricDeviceConfiguratorBase
    (
        IServiceScopeFactory scopeFactory,
        IHubContext<NotificationHub> notificationHub,
        ICacheManager memoryCache,
        IStatusTracker statusTracker,
        ITimeProvider timeProvider,
        IDeviceFeatureCache featureCache,
        ITenantDatabaseLocator dbLocator,
        ILogger<BiometricDeviceConfiguratorBase> logger
    )
        {
            _notificationHub = notificationHub;
            _memoryCache = memoryCache;
            _timeProvider = timeProvider;
            _featureCache = featureCache;
            _statusTracker = statusTracker;
            _dbLocator = dbLocator;
            _scopeFactory = scopeFactory;
            _logger = logger; 
        }
        public abstract Task<bool> FactoryReset(Guid tenantId, string deviceId, IBiometricIntegrator integrator);
        public abstract Task<List<DeviceStatusResponse>> GetAllDeviceStatusAsync(Guid tenantId, IBiometricIntegrator integrator);
        public abstract Task<BiometricDeviceConfig> GetConfigurationAsync(Guid tenantId, int id);
        public abstract Task<bool> InitializeConfigurationAsync(Guid tenantId, int id, BiometricDeviceConfig config);
        public abstract Task ReConnectDeviceAsync(Guid tenantId, string deviceId, IBiometricIntegrator integrator);
        /// <summary>
        /// Returns null when there is no active id, when the job entry has expired or been removed,
        /// or when the job has left Pending and InProgress, so callers only ever receive a running
        /// job.
        /// </summary>
        public virtual Task<JobState> ChechkConfigureAllAsync(Guid tenantId, IBiometricIntegrator integrator)
        {
            if (_memoryCache.Get(ActiveKey(tenantId, integrator.Id)) is not Guid jobId)
                return Task.FromResult<JobState>(null); // به معنی وجود ندارن
            var job = _memoryCache.Get(JobKey(tenantId, integrator.Id, jobId)) as JobState;
            if (job == null || (job.Status != ConfigurationJobState.InProgress && job.Status != ConfigurationJobState.Pending))
                return Task.FromResult<JobState>(null);
            return Task.FromResult(job);
        }
        /// <summary>
        /// Marks the running job Cancelled and stores it again with a fresh one-hour lifetime.
        /// Because its status is then neither Pending nor InProgress, the next
        /// StartConfigureAllAsync call builds a new job rather than returning this one.
        /// </summary>
        public virtual Task<JobState> StopConfigureAllAsync(Guid tenantId, IBiometricIntegrator integrator)
        {
            if (_memoryCache.Get(ActiveKey(tenantId, integrator.Id)) is not Guid jobId)
                return Task.FromResult<JobState>(null);
            var job = _memoryCache.Get(JobKey(tenantId, integrator.Id, jobId)) as JobState;
            if (job == null || (job.Status != ConfigurationJobState.InProgress && job.Status != ConfigurationJobState.Pending))
                return Task.FromResult<JobState>(null);
            job.CancelRequested = true;
            job.Status = ConfigurationJobState.Cancelled;
            _memoryCache.Set(JobKey(tenantId, job.IntegationId, job.JobId), job, TimeSpan.FromHours(1));
            return Task.FromResult<JobState>(job);
        }
        public virtual Task<JobState> StartConfigureAllAsync(Guid tenantId, IEnumerable<IBiometricDevice> devices, IBiometricIntegrator integrator)
        {
            // 1) اگر Job فعال وجود داشت همان را برگردان (deduplicate)
            if (_memoryCache.Get(ActiveKey(tenantId, integrator.Id)) is Guid existingId)
            {
                // An active id whose job entry is gone or already finished falls through to the
                // code below, so a new job replaces it.
                if (_memoryCache.Get(JobKey(tenantId, integrator.Id, existingId)) is JobState existingJob
                    && (existingJob.Status == ConfigurationJobState.Pending || existingJob.Status == ConfigurationJobState.InProgress))
                {
                    return Task.FromResult(existingJob);
                }
            }

            // 2) ساخت Job جدید
            var job = new JobState
            {
                JobId = Guid.NewGuid(),
                IntegationId = integrator.Id,
                Devices = devices.Select((device, i) => new DeviceState
                {
                    DeviceId = device.DeviceId,
                    Order = i + 1,
                    Status = DeviceJobState.Pending,
                    DeviceName = device.Name
                }).ToList(),
                Total = devices.Count(),
                Status = ConfigurationJobState.Pending,
                StartedAtUtc = DateTime.UtcNow
            };

            // 3) ذخیره در RAM (TTL 1 ساعت)
            _memoryCache.Set(JobKey(tenantId, job.IntegationId, job.JobId), job, TimeSpan.FromHours(1));
            // The job entry is written before the active id, so anyone who finds the new id can
            // also find its job; both entries share the same one-hour expiry.
            _memoryCache.Set(ActiveKey(tenantId, job.IntegationId), job.JobId, TimeSpan.FromHours(1));

            // انیمیشن شروع
            var status = _statusTracker.GetOrAdd(tenantId, StatusEntityCategory.BiometricIntegrator, job.IntegationId,
                                   _ => new BiometricIntegratorStatusEntity(tenantId, job.IntegationId, 1, job.IntegationId.ToString(), BiometricIntegratorType.Suprema.ToString(), _timeProvider, _featureCache));
            // Resets the integrator's Completion to 0 before any reader is touched, so the
            // percentage from a previous run is not shown for this one.
            status.UpdateState(nameof(BiometricIntegratorStatusEntity.Completion), 0);

            // 4) اجرای بکگراند با try/catch سراسری
            _ = Task.Run(() => RunJobAsync(tenantId, job, integrator)).ContinueWith(t =>
             {
                 // Runs only for a faulted task because of OnlyOnFaulted. The caller has already
                 // received the job by this point, so the error is only logged here.
                 if (t.Exception != null)
                 {
                     _logger?.LogError(t.Exception, "RunJobAsync failed. Tenant: {TenantId}, Integrator: {IntegratorId}, Job: {JobId}",
                         tenantId, integrator.Id, job.JobId);
                 }
             }, TaskContinuationOptions.OnlyOnFaulted);

            // Returns at once with the job still Pending; RunJobAsync moves it to InProgress on a
            // pool thread.
            return Task.FromResult(job);
        }

        private async Task RunJobAsync(Guid tenantId, JobState job, IBiometricIntegrator integrator)
        {
            try
            {
                // A new scope gives the background run its own services, separate from the scope
                // of the request that started it. The located database is disposed in the inner
                // finally block.
                using var scope = _scopeFactory.CreateScope();
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(tenantId);
                try
                {
                    // Recounts the total from the device list, and uses 0 when the list is null.
                    job.Total = job.Devices?.Count ?? 0;

                    try
                    {
                        job.Status = ConfigurationJobState.InProgress;
                        _memoryCache.Set(JobKey(tenantId, job.IntegationId, job.JobId), job, TimeSpan.FromHours(1));

                        foreach (var device in job.Devices)
                        {
                            if (job.CancelRequested)
                                break;

                            // Keeps the active id alive for as long as the run goes on.
                            _memoryCache.Set(ActiveKey(tenantId, job.IntegationId), job.JobId, TimeSpan.FromHours(1));

                            var dev = await db.BiometricDevices
    .Where(b => b.DeviceId == device.DeviceId)

    .FilterSoftDeleted() // ✅ کلیدی: فیلتر حذف‌نرم
    .FirstOrDefaultAsync();


                            try
                            {
                                device.Status = DeviceJobState.Running;

                                // Storing the job again after marking the reader Running lets
                                // anyone polling the job see which reader is being worked on.
                                _memoryCache.Set(JobKey(tenantId, job.IntegationId, job.JobId), job, TimeSpan.FromHours(1));

                                await ConfigureSingleDeviceAsync(tenantId, device.DeviceId, device.DeviceName,dev?.Model, integrator);

                                device.Status = DeviceJobState.Succeeded;

                                if (dev != null)
                                {
                                    dev.LastUpdated = _timeProvider.Now();
                                    await db.SaveChangesAsync();
                                }


                            }
                            catch (Exception ex)
                            {
                                // A reader's failure is recorded with its message, and the loop
                                // moves on to the next reader instead of ending the job.
                                device.Status = DeviceJobState.Failed;
                                device.Error = ex.Message;
                            }

                            // The counts are recomputed over the whole list on each pass. For
                            // example, after the second of four readers, with one success and one
                            // failure, Succeeded is 1, Failed is 1 and two readers are still
                            // Pending.
                            job.Succeeded = job.Devices.Count(d => d.Status == DeviceJobState.Succeeded);
                            job.Failed = job.Devices.Count(d => d.Status == DeviceJobState.Failed);

                            // Uses the same factory as at start, so the integrator's status entity
                            // is created here if the tracker has no entry for it.
                            var status = _statusTracker.GetOrAdd(tenantId, StatusEntityCategory.BiometricIntegrator, job.IntegationId, _ => new BiometricIntegratorStatusEntity(tenantId, job.IntegationId, 1, job.IntegationId.ToString(), BiometricIntegratorType.Suprema.ToString(), _timeProvider, _featureCache));
                            status.UpdateState(nameof(BiometricIntegratorStatusEntity.Completion), job.Percent);
                            // Gets or creates the per-reader child status. UpdatedDate is stamped
                            // only on success, so a failed reader keeps its previous date.
                            var deviceStatus = status.GetOrAddChild(_statusTracker, StatusEntityCategory.BiometricReader, device.DeviceId);
                            if (device.Status == DeviceJobState.Succeeded)
                                deviceStatus.UpdateState(nameof(BiometricReaderStatusEntity.UpdatedDate), _timeProvider.Now());


                            _memoryCache.Set(JobKey(tenantId, job.IntegationId, job.JobId), job, TimeSpan.FromHours(1));
                        }
                        // A single failure marks the whole job Failed; for example, nine successes
                        // and one failure still give Failed.
                        job.Status = job.Failed > 0
                            ? ConfigurationJobState.Failed
                            : ConfigurationJobState.Successful;

                        _memoryCache.Set(JobKey(tenantId, job.IntegationId, job.JobId), job, TimeSpan.FromHours(1));
                    }
                    finally
                    {
                        // ✅ همیشه قفل را آزاد کن (حتی در کالنسل)
                        var akey = ActiveKey(tenantId, job.IntegationId);
                        // اگر همچنان JobId همین کار است، فعال را پاک کن تا قفل باز شود
                        if (_memoryCache.Get(akey) is Guid aGuid && aGuid == job.JobId)
                            _memoryCache.Remove(akey);

                        // The active key was cleared above only if it still pointed to this job,
                        // so a newer job started after a stop keeps its lock. This job's own entry
                        // is then dropped, so ChechkConfigureAllAsync returns null once the run
                        // has ended.
                        _memoryCache.Remove(JobKey(tenantId, job.IntegationId, job.JobId));
                    }
                }
                finally
                {
                    if (db != null)
                        await db.DisposeAsync();
                }

            }
            catch
            {
                // Rethrowing makes the task fault, so the continuation in StartConfigureAllAsync
                // logs the error.
                throw;
            }
        }

        protected abstract Task ConfigureSingleDeviceAsync(Guid tenantId, int deviceId, string deviceName,string deviceModel, IBiometricIntegrator integrator);
        public abstract Task<bool> UpdateConfigurationAsync(Guid tenantId, int id, BiometricDeviceConfig config);
    }
}
