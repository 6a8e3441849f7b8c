/*
 * Keeps camera thumbnails fresh on a timer through the task manager. Start schedules one
 * tenant-wide purge job, plus one repeating refresh job for each camera integrator that has
 * snapshot refresh enabled, in each enabled tenant. UpdateSchedule replaces one integrator's job
 * when its settings change. Each refresh job's id carries the tenant Guid first and the integrator
 * id last, and UpdateSnapshotsTask reads both back out of that id. Each run fetches a snapshot for
 * every qualifying camera and saves it to snapshot storage, while the purge job keeps each
 * tenant's stored snapshots within its quota.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.TaskManager;
using ProtectorNet.Cameras.Common;
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.Cameras.Common.Enums;
using ProtectorNet.Storage;
using ProtectorNet.Storage.Snapshots;

namespace ProtectorNet.Cameras.Recording.Services
{
    public class SnapshotService
    {
        private readonly ILogger<SnapshotService> _logger;
        private readonly IMultiTenantConfigurationManager _mtfConfig;
        private readonly ITenantDatabaseLocator _tenantDatabaseLocator;
        private readonly ITaskManager _taskManager;
        private readonly ICameraActionFactory _cameraActionFactory;

        private readonly ISnapshotStorage _snapshotStorage;
        private readonly SnapshotSpaceManager _snapshotSpaceManager;

        public SnapshotService(
            ILogger<SnapshotService> logger,
            IMultiTenantConfigurationManager mtfConfig,
            ITenantDatabaseLocator tenantDatabaseLocator,
            ITaskManager taskManager,
            ICameraActionFactory cameraActionFactory,
            ISnapshotStorage snapshotStorage,
            SnapshotSpaceManager snapshotSpaceManager)
        {
            _logger = logger;
            _mtfConfig = mtfConfig;
            _tenantDatabaseLocator = tenantDatabaseLocator;
            _taskManager = taskManager;
            _cameraActionFactory = cameraActionFactory;
            _snapshotStorage = snapshotStorage;
            _snapshotSpaceManager = snapshotSpaceManager;
        }

        /// <summary>
        /// Expected to run once at startup. A failure is logged rather than thrown, so the tenants
        /// and integrators not yet reached when the exception occurs get no job.
        /// </summary>
        public async Task Start()
        {
            try
            {
                // Purges every tenant every five minutes, starting now, whatever the refresh
                // settings are.
                _taskManager.Schedule("CameraSnapshot::Purge", TimeZoneInfo.Local, 0, DateTime.Now, TimeSpan.FromMinutes(5), TaskType.System, PurgeSnapshotsTask);

                var tenants = _mtfConfig.GetEnabledTenants();
                foreach (var tenant in tenants)
                {
                    // The database is disposed at the end of each loop pass, so only one tenant's
                    // context is open at a time.
                    using var db = await _tenantDatabaseLocator.LocateDatabase(tenant.Id);
                    if (db == null)
                        continue;

                    // A tenant database with no customer row gets no refresh jobs.
                    var customer = await db.Customers.FirstOrDefaultAsync();

                    if (customer == null)
                        continue;

                    var integrators = await db.CameraIntegrators.FilterSoftDeleted().Where(e => e.EnableSnapshotRefresh).ToListAsync();
                    foreach (var integrator in integrators)
                    {
                        _logger.LogDebug("Scheduling camera snapshot refresh for tenant {0} camera integrator {1}",
                            tenant.Id, integrator.Id);

                        //rounds up to the next SnapshotRefreshInterval boundary from current time
                        var startTime = DateTime.Now.AddMinutes(integrator.SnapshotRefreshInterval - DateTime.Now.Minute % integrator.SnapshotRefreshInterval)
                            .AddSeconds(DateTime.Now.Second * -1);

                        // The start time from the step above is the next interval boundary: at
                        // 10:07:42 with a 15-minute interval, 7 % 15 = 7, so 8 minutes are added
                        // to give 10:15:42, then 42 seconds are removed to give 10:15:00. At
                        // exactly 10:15 it gives 10:30. An interval of 0 throws on the modulus.
                        // The "::" id layout must stay as it is, because UpdateSnapshotsTask
                        // parses it.
                        _taskManager.Schedule($"{tenant.Id}::CameraSnapshot::{integrator.Id}",
                            TimeZoneInfo.Local,
                            0,
                            startTime,
                            TimeSpan.FromMinutes(integrator.SnapshotRefreshInterval),
                            TaskType.System,
                            UpdateSnapshotsTask);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Exception during SnapshotService Start: {0}", e.Message);
            }
        }

        /// <summary>
        /// Not guarded by a try/catch, so scheduling errors reach the caller.
        /// </summary>
        public void UpdateSchedule(Guid tenantId, CameraIntegrator integrator)
        {
            // Cancels first, so that a disabled integrator stops refreshing and an enabled one is
            // rescheduled with its current interval under the same id.
            _taskManager.Cancel($"{tenantId}::CameraSnapshot::{integrator.Id}");
            if (integrator.EnableSnapshotRefresh)
            {
                //rounds up to the next SnapshotRefreshInterval boundary from current time
                var startTime = DateTime.Now.AddMinutes(integrator.SnapshotRefreshInterval - DateTime.Now.Minute % integrator.SnapshotRefreshInterval)
                    .AddSeconds(DateTime.Now.Second * -1);

                _logger.LogDebug("Scheduling camera snapshot refresh for tenant {0} camera integrator {1} with interval {2}",
                    tenantId, integrator.Id, TimeSpan.FromMinutes(integrator.SnapshotRefreshInterval));

                _taskManager.Schedule($"{tenantId}::CameraSnapshot::{integrator.Id}", TimeZoneInfo.Local, 0, startTime, TimeSpan.FromMinutes(integrator.SnapshotRefreshInterval), TaskType.System, UpdateSnapshotsTask);
            }
        }

        /// <summary>
        /// The callback is async void, so the catch here is the only place its failures are
        /// observed. An exception in one tenant ends this run for the remaining tenants until the
        /// next five-minute tick.
        /// </summary>
        private async void PurgeSnapshotsTask(ITaskManagerHandle task)
        {
            try
            {
                var tenants = _mtfConfig.GetEnabledTenants();
                foreach (var tenant in tenants.Select(e => e.Id))
                {
                    using var db = await _tenantDatabaseLocator.LocateDatabase(tenant);
                    if (db == null)
                        continue;

                    await _snapshotSpaceManager.EnforceQuotaAsync(db, tenant);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Exception while purging snapshots");
            }
        }

        /// <summary>
        /// The callback is async void, so errors are only logged. Cameras are handled one at a
        /// time, and a failure on one camera skips the rest until the next run.
        /// </summary>
        private async void UpdateSnapshotsTask(ITaskManagerHandle task)
        {
            try
            {
                // The first "::" segment is the tenant Guid and the last is the integrator id, for
                // example "{guid}::CameraSnapshot::7" gives 7.
                var tenantId = Guid.Parse(task.Id.Split("::").First());
                var serverId = int.Parse(task.Id.Split("::").Last());

                using var db = await _tenantDatabaseLocator.LocateDatabase(tenantId);
                if (db == null)
                    return;

                var integrator = await db.CameraIntegrators.FilterSoftDeleted().FirstOrDefaultAsync(e => e.Id == serverId);

                if (integrator == null)
                    return;

                // Selects every enabled, non-deleted camera of the tenant that has a primary
                // profile, keeping only the ids needed for the fetch.
                var cameras = await db.LocalCameras.FilterSoftDeleted().Where(e => e.Enable && e.PrimaryProfile != null)
                    .Select(e => new { CameraId = e.Id, ProfileId = e.PrimaryProfile.Id, ParentId = e.ParentCameraId }).ToListAsync();

                _logger.LogDebug("Updating snapshots for {Count} cameras on {Name}", cameras.Count, integrator.Name);

                var actions = _cameraActionFactory.GetActions(integrator.IntegratorType);
                foreach (var camera in cameras)
                {
                    // A camera with a parent is captured through the parent's id, but it uses its
                    // own profile.
                    var snapshot = await actions.GetSnapshot(tenantId, serverId, camera.ParentId ?? camera.CameraId, null, camera.ProfileId, AnalyticsType.Thumbnail);
                    if (snapshot != null && snapshot.Snapshot.Length > 0)
                    {
                        // The snapshot arrives as Base64 text and is stored as raw bytes under the
                        // camera's own id, not the parent's.
                        await _snapshotStorage.SaveAsync(tenantId, SnapshotKey.ForCameraThumbnail(camera.CameraId), Convert.FromBase64String(snapshot.Snapshot));
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"Exception while updating camera snapshots for {task.Id}");
            }
        }
    }
}
