/*
 * Supplies the automation rule engine with tenant data: device and entity lookups, trigger
 * queries, group and custom-field changes, door and floor schedule changes, trigger enable and
 * disable, and notification purging. Every public method follows the same pattern. It creates its
 * own dependency-injection scope, resolves an ITenantDatabaseLocator from that scope, opens the
 * database context for the given tenant, and then runs either a LINQ query or an _dbOperations
 * helper against that context's connection. Some lookups keep results in the per-tenant cache
 * client. Trigger changes also clear the linking trigger cache and cancel or re-register scheduled
 * tasks with the task manager, keyed by tenant and trigger id.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.ACE;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Database.SQL;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Db.Alarm;
using ProtectorNet.EmailConfig;
using ProtectorNet.Locksets.Schlage.Common;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Notifications.Helpers;
using ProtectorNet.TaskManager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.ACE.Server
{
    /// <summary>
    /// The instance keeps no per-call state. Each call resolves its own database context, so only
    /// the injected collaborators and the camera cache lifetime are shared between calls.
    /// </summary>
    public class LinkingDataManager : ILinkingDataManager
    {
        /// <summary>
        /// Ten-minute lifetime passed to the cache for the camera-integration lookups
        /// (HasCameraForDoor, Elevator, Floor, Reader). The other cached results in this class are
        /// stored through the Set overload that takes no lifetime.
        /// </summary>
        private readonly TimeSpan EXPIRE_VALUES_IN = new TimeSpan(0, 10, 0);
        /// <summary>
        /// Used only by ChangeDoorTimeZone, which pushes a new door schedule to a Schlage lock
        /// before the database change is saved.
        /// </summary>
        private readonly IEngageLink _engageLink;

        /// <summary>
        /// Supplies the current UTC time for GetUsersInArea's position-expiry check.
        /// </summary>
        private readonly ITimeProvider _timeProvider;
        private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
        /// <summary>
        /// Cache shared across tenants. Every Get and Set passes the tenant id next to the key, so
        /// equal keys from different tenants stay apart.
        /// </summary>
        private readonly ITenantCacheClient _cacheClient;
        private readonly IEmailConfigManager _emailConfigManager;
        /// <summary>
        /// Registers and cancels scheduled trigger tasks. The keys have the form
        /// "{tenantId}::{triggerId}", so EnableTrigger and DisableTrigger must build the same
        /// string to replace or remove a task.
        /// </summary>
        private readonly ITaskManager _taskManager;
        /// <summary>
        /// Source of the short-lived scopes every method creates. The scheduled-task callbacks also
        /// use it, because they run after the creating call's scope is gone.
        /// </summary>
        private readonly IServiceScopeFactory _serviceScopeFactory;
        /// <summary>
        /// Query helpers that take the raw connection of a tenant's EF context. Most device,
        /// trigger, customer and group operations go through them rather than through LINQ.
        /// </summary>
        private readonly IDatabaseOperations _dbOperations;

        public LinkingDataManager(IEngageLink engageLink, ITimeProvider timeProvider, ITaskManager taskManager, IServiceScopeFactory sericeScopeFactory, ITenantCacheClient cacheClient,
            IEmailConfigManager emailConfigManager, IMultiTenantConfigurationManager multiTenantConfigurationManager, IDatabaseOperations dbOperations)
        {
            // Only stores the collaborators. Tenant databases are opened per call, never here.
            _timeProvider = timeProvider;
            _taskManager = taskManager;
            _multiTenantConfigurationManager = multiTenantConfigurationManager;
            _cacheClient = cacheClient;
            _emailConfigManager = emailConfigManager;
            _serviceScopeFactory = sericeScopeFactory;
            _dbOperations = dbOperations;
            _engageLink = engageLink;
        }

        #region Device Correlation Methods

        //
        // Doors
        //

        public async Task<DeviceAssociationInfo> FindDoor(IActionContext context, int doorId)
        {
            var cacheKey = $"Linking:Door:{context.PartitionId}:{doorId}";
            // A fresh scope per call gives this lookup its own locator and database context. The
            // nested usings dispose the context first and then the scope, when the result has been
            // read.
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                using (var db = await dbLocator.LocateDatabase(context.TenantId))
                {
                    // The EF context's underlying connection is handed to the helper, so the door
                    // is read from this tenant's database and limited to the partition carried by
                    // the action context.
                    return await _dbOperations.ACE_FindDoor(db.Database.GetDbConnection(), context.PartitionId, doorId);

                }
            }
        }

        //
        // Panels
        //

        public async Task<IEnumerable<HardwarePanel>> FindPanelsByPartition(IActionContext context)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(context.TenantId))
                {


                    // The key holds only the partition id. The tenant id goes to the cache
                    // separately, so the same partition number in two tenants maps to two entries.
                    var cacheKey = $"Linking:PanelsByPart:{context.PartitionId}";
                    var cachedResult = _cacheClient.Get<IEnumerable<HardwarePanel>>(context.TenantId, cacheKey);
                    // On a cache hit the list is returned without querying. The database opened
                    // above is then disposed without being used.
                    if (cachedResult != null)
                    {
                        return cachedResult;
                    }

                    // Excludes panels with a DeletedOn value and eager-loads each panel's Site, so
                    // callers can read site data from the cached objects without a further query.
                    var result = await db.Panels.Include(e => e.Site).Where(a => a.DeletedOn == null && a.PartitionId == context.PartitionId).ToListAsync();
                    // Stored without a lifetime argument, so later panel changes are not reflected
                    // here while the entry remains in the cache.
                    _cacheClient.Set<IEnumerable<HardwarePanel>>(context.TenantId, cacheKey, result);
                    return result;
                }
            }
        }

        //
        // Floors
        //

        public async Task<DeviceAssociationInfo> FindFloor(IActionContext context, int floorId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(context.TenantId))
                {
                    var cacheKey = $"Linking:Floor:{context.PartitionId}:{floorId}";

                    // Floor association read through the helper, limited to the context's
                    // partition like the door lookup.
                    return await _dbOperations.ACE_FindFloor(db.Database.GetDbConnection(), context.PartitionId, floorId);
                }
            }
        }

        //
        // Inputs
        //

        public async Task<DeviceAssociationInfo> FindInput(IActionContext context, int inputId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(context.TenantId))
                {
                    var cacheKey = $"Linking:Input:{context.PartitionId}:{inputId}";
                    // Input association read through the helper for the context's partition.
                    return await _dbOperations.ACE_FindInput(db.Database.GetDbConnection(), context.PartitionId, inputId);
                }
            }
        }

        //
        // Outputs
        //

        public async Task<DeviceAssociationInfo> FindOutput(IActionContext context, int outputId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(context.TenantId))
                {
                    var cacheKey = $"Linking:Output:{context.PartitionId}:{outputId}";
                    // Output association read through the helper for the context's partition.
                    return await _dbOperations.ACE_FindOutput(db.Database.GetDbConnection(), context.PartitionId, outputId);
                }
            }
        }

        //
        // Readers
        //

        public async Task<DeviceAssociationInfo> FindReader(IActionContext context, int readerId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(context.TenantId))
                {
                    var cacheKey = $"Linking:Reader:{context.PartitionId}:{readerId}";
                    // Reader association read through the helper for the context's partition.
                    return await _dbOperations.ACE_FindReader(db.Database.GetDbConnection(), context.PartitionId, readerId);
                }
            }
        }

        public async Task<SecurityLevel> FindCrisisLevel(IActionContext context, int id)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(context.TenantId))
                {
                    var cacheKey = $"Linking:CrisisLevel:{id}";
                    // The crisis level is found by id alone. No tenant partition is passed to the
                    // query, so any level in the tenant's database can match.
                    return await _dbOperations.ACE_FindCrisisLevel(db.Database.GetDbConnection(), id);
                }
            }
        }

        #endregion

        #region Action Plan Methods

        /// <summary>
        /// Partition-wide trigger query for one trigger type. It is used by the user-database,
        /// camera, camera-integrator, alert and intercom lookups, which have no single device to
        /// narrow by.
        /// </summary>
        private async Task<IEnumerable<ActionPlanTrigger>> FindTriggers(Guid tenantId, int partitionId, ACETriggerType deviceType)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(tenantId))
                {
                    // Every overload opens its own scope and context, so a caller that already
                    // holds a context still gets a second, independent one here.
                    return await _dbOperations.ACE_QueryTriggers(db.Database.GetDbConnection(), partitionId, deviceType);
                }
            }
        }
        /// <summary>
        /// Tenant-wide trigger query for one type with no partition filter. Only the alarm-server
        /// lookup uses it.
        /// </summary>
        private async Task<IEnumerable<ActionPlanTrigger>> FindTriggers(Guid tenantId, ACETriggerType deviceType)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(tenantId))
                {
                    return await _dbOperations.ACE_QueryTriggers(db.Database.GetDbConnection(), deviceType);
                }
            }
        }
        /// <summary>
        /// Device-specific trigger query that narrows by partition, site, panel and device. Callers
        /// without a panel pass 0, and the panel lookup passes its panel id as the device id.
        /// </summary>
        private async Task<IEnumerable<ActionPlanTrigger>> FindTriggers(Guid tenantId, int partitionId, int siteId, int panelId, int deviceId, ACETriggerType deviceType)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(tenantId))
                {
                    return await _dbOperations.ACE_QueryTriggers(db.Database.GetDbConnection(), partitionId, siteId, panelId, deviceId, deviceType);
                }
            }
        }

        /// <summary>
        /// Reads one action plan by id through the helper. No partition is given, so the id alone
        /// selects the plan within the tenant.
        /// </summary>
        public async Task<ActionPlan> FindActionPlan(Guid tenantId, int id)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(tenantId))
                {
                    return await _dbOperations.ACE_QueryActionPlan(db.Database.GetDbConnection(), id);
                }
            }
        }

        #endregion

        // Customer

        public async Task<Customer> FindCustomerByPartition(Guid tenantId, int partitionId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(tenantId))
                {
                    // Customer that owns the given partition, read through the helper.
                    return await _dbOperations.ACE_QueryCustomerByPartition(db.Database.GetDbConnection(), partitionId);
                }
            }
        }

        public async Task<Customer> FindCustomer(Guid tenantId, int id)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(tenantId))
                {
                    // Customer by its own id, using the shared QueryCustomer helper rather than an
                    // ACE_-prefixed one.
                    return await _dbOperations.QueryCustomer(db.Database.GetDbConnection(), id);
                }
            }
        }

        //
        // Triggers
        //

        public async Task<IEnumerable<ActionPlanTrigger>> FindUserDbTriggers(Guid tenantId, int partitionId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(tenantId))
                {
                    // Delegates to the partition-wide FindTriggers overload, which opens its own
                    // scope and database for the query.
                    return await FindTriggers(tenantId, partitionId, ACETriggerType.UserDb);
                }
            }
        }
        public async Task<IEnumerable<ActionPlanTrigger>> FindFloorTriggers(Guid tenantId, int partitionId, int siteId, int panelId, int deviceId)
        {
            // Floor triggers narrowed to the full site, panel and device path.
            return await FindTriggers(tenantId, partitionId, siteId, panelId, deviceId, ACETriggerType.Floor);
        }

        public async Task<IEnumerable<ActionPlanTrigger>> FindInputTriggers(Guid tenantId, int partitionId, int siteId, int panelId, int deviceId)
        {
            // Input triggers narrowed to the full site, panel and device path.
            return await FindTriggers(tenantId, partitionId, siteId, panelId, deviceId, ACETriggerType.Input);
        }

        public async Task<IEnumerable<ActionPlanTrigger>> FindOutputTriggers(Guid tenantId, int partitionId, int siteId, int panelId, int deviceId)
        {
            // Output triggers narrowed to the full site, panel and device path.
            return await FindTriggers(tenantId, partitionId, siteId, panelId, deviceId, ACETriggerType.Output);
        }

        public async Task<IEnumerable<ActionPlanTrigger>> FindDoorTriggers(Guid tenantId, int partitionId, int siteId, int panelId, int deviceId)
        {
            // Door triggers narrowed to the full site, panel and device path.
            return await FindTriggers(tenantId, partitionId, siteId, panelId, deviceId, ACETriggerType.Door);
        }

        public async Task<IEnumerable<ActionPlanTrigger>> FindReaderTriggers(Guid tenantId, int partitionId, int siteId, int panelId, int deviceId)
        {
            // Reader triggers narrowed to the full site, panel and device path.
            return await FindTriggers(tenantId, partitionId, siteId, panelId, deviceId, ACETriggerType.Reader);
        }

        public async Task<IEnumerable<ActionPlanTrigger>> FindPanelTriggers(Guid tenantId, int partitionId, int siteId, int panelId)
        {
            // A panel is its own device, so panelId fills both the panel and the device argument.
            // For example, panel 7 queries panel 7 with device 7.
            return await FindTriggers(tenantId, partitionId, siteId, panelId, panelId, ACETriggerType.Panel);
        }

        public async Task<IEnumerable<ActionPlanTrigger>> FindLoginTriggers(Guid tenantId, bool sysAdmin, List<int> partitionIds)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(tenantId))
                {
                    // Login triggers depend on the admin kind. The sysAdmin flag and the admin's
                    // partition list go to the helper, which does the filtering.
                    return await _dbOperations.ACE_QueryLoginTriggers(db.Database.GetDbConnection(), sysAdmin, partitionIds);
                }
            }
        }

        public async Task<IEnumerable<ActionPlanTrigger>> FindAlarmPanelTriggers(Guid tenantId, int partitionId, int siteId, int deviceId)
        {
            // Alarm panels are not tied to an access-control panel, so 0 is passed for the panel
            // id and the query narrows by partition, site and alarm device.
            return await FindTriggers(tenantId, partitionId, siteId, 0, deviceId, ACETriggerType.AlarmPanel);
        }

        public async Task<IEnumerable<ActionPlanTrigger>> FindAlarmServerTriggers(Guid tenantId, int deviceId)
        {
            // Alarm-server triggers are queried across the whole tenant by type alone, with no
            // partition or device filter.
            return await FindTriggers(tenantId, ACETriggerType.AlarmServer);
        }
        public async Task<IEnumerable<ActionPlanTrigger>> FindAlarmPartitionTriggers(Guid tenantId, int partitionId, int siteId, int deviceId)
        {
            // Alarm partition triggers use the same pattern as alarm panels, with 0 for the panel.
            return await FindTriggers(tenantId, partitionId, siteId, 0, deviceId, ACETriggerType.AlarmPartition);
        }

        public async Task<IEnumerable<ActionPlanTrigger>> FindAlarmZoneTriggers(Guid tenantId, int partitionId, int siteId, int deviceId)
        {
            // Alarm zone triggers use the same pattern, with 0 for the panel.
            return await FindTriggers(tenantId, partitionId, siteId, 0, deviceId, ACETriggerType.AlarmZone);
        }

        public async Task<IEnumerable<ActionPlanTrigger>> FindCameraIntegratorTriggers(Guid tenantId, int partitionId)
        {
            // Camera-integration triggers are matched per partition only, with no site or device
            // narrowing.
            return await FindTriggers(tenantId, partitionId, ACETriggerType.CameraIntegrator);
        }

        public async Task<IEnumerable<ActionPlanTrigger>> FindCameraTriggers(Guid tenantId, int partitionId)
        {
            // Camera triggers are matched per partition only.
            return await FindTriggers(tenantId, partitionId, ACETriggerType.Camera);
        }

        public async Task<IEnumerable<ActionPlanTrigger>> FindAlertTriggers(Guid tenantId, int partitionId)
        {
            // Alert, position and dwell triggers are matched per partition only.
            return await FindTriggers(tenantId, partitionId, ACETriggerType.Alert);
        }


        public async Task<IEnumerable<ActionPlanTrigger>> FindIntercomTriggers(Guid tenantId, int partitionId)
        {
            // Intercom triggers are matched per partition only.
            return await FindTriggers(tenantId, partitionId, ACETriggerType.Intercom);
        }

        //
        // Users
        //

        public async Task<User> FindUser(IActionContext context, int userId, bool includeCards = false)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(context.TenantId))
                {
                    // Users can belong to several partitions, so membership is tested through the
                    // Partitions join rather than a single column. Soft-deleted users are
                    // excluded.
                    var query = db.Users.FilterSoftDeleted().Where(a => a.Id == userId && a.Partitions.Any(b => b.PartitionId == context.PartitionId));
                    if (includeCards)
                    {
                        // Cards are loaded only when asked, by navigation name, so the usual user
                        // lookup avoids the extra join.
                        query = query.Include("Cards");
                    }
                    // Returns null when the user does not exist, is soft-deleted or is not in the
                    // context's partition.
                    return await query.FirstOrDefaultAsync();
                }
            }
        }

        //
        // Areas
        //

        public async Task<Area> FindArea(IActionContext context, int areaId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(context.TenantId))
                {
                    // The area must be live and belong to the context's partition, otherwise null
                    // is returned.
                    return await db.Areas.FilterSoftDeleted().Where(a => a.Id == areaId && a.PartitionId == context.PartitionId).FirstOrDefaultAsync();
                }
            }
        }

        //
        // Sites
        //

        public async Task<Site> FindSite(IActionContext context, int siteId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(context.TenantId))
                {
                    // The site must be live and belong to the context's partition, otherwise null
                    // is returned.
                    return await db.Sites.FilterSoftDeleted().Where(a => a.Id == siteId && a.PartitionId == context.PartitionId).FirstOrDefaultAsync();
                }
            }
        }


        //
        // Cameras
        //

        public async Task<Camera> FindCamera(IActionContext context, int cameraId, bool includeIntegrator = false)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(context.TenantId))
                {

                    // AllCameras is queried and the result is limited to the context's partition.
                    // The integrator is loaded only when requested.
                    var query = db.AllCameras.FilterSoftDeleted().Where(a => a.Id == cameraId && a.PartitionId == context.PartitionId);
                    if (includeIntegrator)
                    {
                        query = query.Include("CameraIntegrator");
                    }
                    return await query.FirstOrDefaultAsync();
                }
            }
        }

        public async Task<Camera> FindCamera(Guid tenantId, int cameraId, bool includeIntegrator = false)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(tenantId))
                {
                    // The tenant-level overload has no partition filter, so a camera id from any
                    // partition of the tenant matches.
                    var query = db.AllCameras.FilterSoftDeleted().Where(a => a.Id == cameraId);
                    if (includeIntegrator)
                    {
                        query = query.Include("CameraIntegrator");
                    }
                    return await query.FirstOrDefaultAsync();
                }
            }
        }
        //
        // Partition
        //

        public async Task<Partition> FindPartition(IActionContext context)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(context.TenantId))
                {
                    // Reads the context's own partition record and returns null if it is
                    // soft-deleted.
                    return await db.Partitions.FilterSoftDeleted().Where(a => a.Id == context.PartitionId).FirstOrDefaultAsync();
                }
            }
        }

        //
        // Integrator
        //

        public async Task<CameraIntegrator> FindCameraIntegrator(IActionContext context, int integratorId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(context.TenantId))
                {
                    // The integrator must be live and in the context's partition.
                    return await db.CameraIntegrators.FilterSoftDeleted().Where(a => a.Id == integratorId && a.PartitionId == context.PartitionId).FirstOrDefaultAsync();
                }
            }
        }

        //
        // Panel
        //

        public async Task<HardwarePanel> FindPanel(IActionContext context, int panelId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(context.TenantId))
                {
                    // The panel must be live and in the context's partition. Unlike
                    // FindPanelsByPartition, the result is not cached and Site is not loaded.
                    return await db.Panels.FilterSoftDeleted().Where(a => a.Id == panelId && a.PartitionId == context.PartitionId).FirstOrDefaultAsync();
                }
            }
        }

        //
        // Alarm Panel
        //

        public async Task<RENBELIXAlarmPanel> FindAlarmPanel(IActionContext context, int alarmPanelId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(context.TenantId))
                {
                    // Alarm panels are matched by id and soft-delete state only. The context
                    // supplies just the tenant, not a partition filter.
                    return await db.RENBELIXAlarmPanels.FilterSoftDeleted().Where(a => a.Id == alarmPanelId).FirstOrDefaultAsync();
                }
            }
        }

        //
        // Alarm Partition
        //

        public async Task<ProtectorNet.Db.Alarm.AlarmPartition> FindAlarmPartition(IActionContext context, int alarmPartitionId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(context.TenantId))
                {
                    // Alarm partitions are matched by id and soft-delete state only, with no
                    // access-control partition check.
                    return await db.AlarmPartitions.FilterSoftDeleted().Where(a => a.Id == alarmPartitionId).FirstOrDefaultAsync();
                }
            }
        }

        //
        // Alarm Zone
        //

        public async Task<ProtectorNet.Db.Alarm.AlarmZone> FindAlarmZone(IActionContext context, int alarmZoneId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(context.TenantId))
                {
                    // Alarm zones are matched by id and soft-delete state only.
                    return await db.AlarmZones.FilterSoftDeleted().Where(a => a.Id == alarmZoneId).FirstOrDefaultAsync();
                }
            }
        }

        public async Task DisableUser(IActionContext context, int userId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(context.TenantId))
                {
                    // Limited to live users who belong to the context's partition, so a user id
                    // from another partition is left untouched.
                    var user = await db.Users.FilterSoftDeleted().Where(a => a.Id == userId && a.Partitions.Any(b => b.PartitionId == context.PartitionId)).FirstOrDefaultAsync();
                    // A missing user is a silent no-op: nothing is changed or saved and no error
                    // is raised.
                    if (user != null)
                    {
                        user.Disabled = true;
                        // Only the Disabled flag changes, so SaveChangesAsync writes just that
                        // column of the tracked user.
                        await db.SaveChangesAsync();
                    }

                }
            }
        }

        public async Task<bool> UserInGroup(Guid tenantId, int userId, int groupId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(tenantId))
                {
                    // True only when the live user has a membership row for that access privilege
                    // group. A soft-deleted user yields false even if the row exists.
                    return await db.Users.FilterSoftDeleted().Where(a => a.Id == userId && a.AccessPrivillegeGroups.Any(b => b.AccessPrivilegeGroupId == groupId)).AnyAsync();
                }
            }
        }

        public async Task<bool> AddUserToGroup(Guid tenantId, int userId, int groupId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(tenantId))
                {
                    // The boolean result comes straight from the helper, and this method adds no
                    // check of its own before the insert.
                    return await _dbOperations.ACE_AddUserToGroup(db.Database.GetDbConnection(), userId, groupId);
                }
            }
        }

        public async Task<bool> RemoveUserFromGroup(Guid tenantId, int userId, int groupId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(tenantId))
                {
                    // Removal is delegated to the helper, and its boolean result is passed back
                    // unchanged.
                    return await _dbOperations.ACE_DeleteUserFromGroup(db.Database.GetDbConnection(), userId, groupId);
                }
            }
        }

        public async Task<string> GetCustomField(Guid tenantId, int userId, int customFieldId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(tenantId))
                {
                    // Loads the field definition with its option list, because an Option value has
                    // to be translated to an option name below.
                    var cf = await db.UserDescriptionFields.Include(e => e.FieldOptions).FilterSoftDeleted().Where(e => e.Id == customFieldId).FirstOrDefaultAsync();
                    // An unknown or soft-deleted field returns null before any stored value is
                    // read.
                    if (cf == null) return null;
                    // The stored value arrives as raw text. For Option fields this is the chosen
                    // option's id.
                    var val = await _dbOperations.ACE_GetCustomField(db.Database.GetDbConnection(), userId, customFieldId);
                    if (cf.Type == ProtectorNet.CommonActors.UserDescriptionType.Dropdown)
                    {
                        // Option ids are compared as strings. For example, a stored "12" returns
                        // the Name of the option whose Id is 12. If no option matches, execution
                        // falls through and the raw value is returned.
                        var field = cf.FieldOptions.FirstOrDefault(e => e.Id.ToString() == val);
                        if (field != null) return field.Name;
                    }
                    // Boolean values are normalized: "TRUE" or "true" gives "true", while any
                    // other text, including null, gives "false".
                    if (cf.Type == ProtectorNet.CommonActors.UserDescriptionType.Checkbox)
                        return string.Equals(val, "true", StringComparison.OrdinalIgnoreCase) ? "true" : "false";

                    // Text and other field types, and Option values with no matching option, are
                    // returned exactly as stored.
                    return val;
                }
            }
        }

        public async Task<bool> SetCustomField(Guid tenantId, int userId, int customFieldId, string value)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(tenantId))
                {
                    // The value is written as given. No option-name or boolean translation like
                    // the one in GetCustomField happens on this path.
                    return await _dbOperations.ACE_UpdateCustomField(db.Database.GetDbConnection(), userId, customFieldId, value);

                }
            }
        }

        public async Task<bool> HasActionPlan(Guid tenantId, int partitionId, int actionPlanId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(tenantId))
                {
                    // True only if a live action plan with this id exists in the given partition,
                    // so callers can reject ids from other partitions.
                    return await db.ActionPlans.FilterSoftDeleted().Where(a => a.PartitionId == partitionId && a.Id == actionPlanId).AnyAsync();
                }
            }
        }

        public async Task<bool> ChangeDoorTimeZone(Guid tenantId, int partitionId, int doorId, int doorTimeZoneId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(tenantId))
                {
                    // Doors carry no partition column of their own, so the partition is checked
                    // through the door's parent panel.
                    var door = await db.Doors.FilterSoftDeleted().Where(a => a.ParentPanel.PartitionId == partitionId && a.Id == doorId).FirstOrDefaultAsync();
                    if (door == null)
                    {
                        return false;
                    }
                    // The schedule must be live and in the same partition. Either lookup failing
                    // returns false with nothing changed.
                    var timeZone = await db.DoorTimeZones.FilterSoftDeleted().Where(a => a.PartitionId == partitionId && a.Id == doorTimeZoneId).FirstOrDefaultAsync();
                    if (timeZone == null)
                    {
                        return false;
                    }
                    // Only the foreign key is set. The change is tracked by the context and
                    // written by SaveChangesAsync below.
                    door.DoorTimeZoneId = timeZone.Id;

                    // Schlage locks also get the new schedule through the Engage link before the
                    // save. If that call throws, SaveChangesAsync is never reached and the
                    // database keeps the old schedule.
                    if (door is Db.SchlageLock)
                        await _engageLink.ChangeDoorTimeZone(tenantId, door as Db.SchlageLock, timeZone);

                    await db.SaveChangesAsync();
                    return true;
                }
            }
        }

        public async Task<bool> ChangeFloorTimeZone(Guid tenantId, int partitionId, int floorId, int floorTimeZoneId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(tenantId))
                {
                    // Floors reach their partition through Parent, then ParentPanel, because
                    // floors hang off another device rather than a panel.
                    var floor = await db.Floors.FilterSoftDeleted().Where(a => a.Parent.ParentPanel.PartitionId == partitionId && a.Id == floorId).FirstOrDefaultAsync();
                    if (floor == null)
                    {
                        return false;
                    }
                    // The floor schedule must be live and belong to the same partition as the
                    // floor, or false is returned and nothing is saved.
                    var timeZone = await db.FloorTimeZones.FilterSoftDeleted().Where(a => a.PartitionId == partitionId && a.Id == floorTimeZoneId).FirstOrDefaultAsync();
                    if (timeZone == null)
                    {
                        return false;
                    }
                    floor.FloorTimeZoneId = timeZone.Id;
                    // Unlike doors, floors have no device push, so saving the foreign key is the
                    // whole change.
                    await db.SaveChangesAsync();
                    return true;
                }
            }
        }

        public async Task<bool> PurgeNotifications(Guid tenantId, int customerId, int ageInDays)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                // The purger is resolved from this call's scope. It is the only method here that
                // does not open the tenant database itself.
                var purger = scope.ServiceProvider.GetRequiredService<NotificationPurger>();

                // The cutoff starts at the current UTC system time. With ageInDays 30 it moves
                // back 30 days. With 0 or a negative value it stays at now, so everything before
                // the call falls under the purge.
                DateTime cutoffDate = DateTime.UtcNow;
                if (ageInDays > 0)
                    cutoffDate = cutoffDate.AddDays(ageInDays * -1);
                // The purge is requested by tenant and cutoff date only. true is always returned
                // when it completes, and any exception propagates to the caller.
                await purger.PerformDatePurge(tenantId, cutoffDate);
                return true;
            }
        }

        public async Task<bool> DisableTrigger(Guid tenantId, int partitionId, int triggerId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(tenantId))
                {
                    // Looked up by partition and id without the soft-delete filter used elsewhere.
                    // A trigger from another partition returns false.
                    var trigger = await db.ActionPlanTriggers.Where(a => a.PartitionId == partitionId && a.Id == triggerId).FirstOrDefaultAsync();
                    if (trigger is null)
                    {
                        return false;
                    }
                    trigger.Disabled = true;
                    // The flag is saved before any cache is cleared, so a reload after the clear
                    // reads the new state.
                    await db.SaveChangesAsync();

                    //clear the cache...
                    var cacheToClear = new List<ACETriggerType>();
                    // The list only ever holds the changed trigger's own type, so the loop below
                    // runs exactly once.
                    cacheToClear.Add(trigger.TriggerType);

                    // Linking cache resolved from this call's scope. It holds cached trigger lists
                    // per tenant and device kind.
                    var linkingCacheClient = scope.ServiceProvider.GetRequiredService<ILinkingCachedDataManager>();
                    foreach (var tt in cacheToClear)
                    {
                        // Clears the cached triggers of the whole tenant for the affected kind,
                        // not just this trigger. Trigger types with no case here, such as camera
                        // or alarm types, clear nothing.
                        switch (tt)
                        {
                            case ACETriggerType.Floor:
                                linkingCacheClient.Triggers.ClearAllFloor(tenantId);
                                break;
                            case ACETriggerType.Panel:
                                linkingCacheClient.Triggers.ClearAllPanel(tenantId);
                                break;
                            case ACETriggerType.Door:
                                linkingCacheClient.Triggers.ClearAllDoor(tenantId);
                                break;
                            case ACETriggerType.Input:
                                linkingCacheClient.Triggers.ClearAllInput(tenantId);
                                break;
                            case ACETriggerType.Output:
                                linkingCacheClient.Triggers.ClearAllOutput(tenantId);
                                break;
                            case ACETriggerType.Reader:
                                linkingCacheClient.Triggers.ClearAllReader(tenantId);
                                break;
                            case ACETriggerType.UserDb:
                                linkingCacheClient.Triggers.ClearAllUserDb(tenantId);
                                break;
                            case ACETriggerType.Timer:
                                // Removes any task registered under this trigger's tenant and id
                                // key, so a disabled schedule trigger stops firing.
                                _taskManager.Cancel($"{tenantId.ToString()}::{trigger.Id.ToString()}");
                                // Disabled was set to true above, so this condition is false here
                                // and a schedule trigger is only cancelled.
                                if (trigger.TriggerType == ACETriggerType.Timer && !trigger.Disabled &&
                                    trigger.StartHour is not null && trigger.StartMinute is not null)
                                {
                                    _taskManager.Schedule($"{tenantId.ToString()}::{trigger.Id.ToString()}", ProtectorNet.SystemTimeZoneHelper.FindTimeZoneByStandardName(trigger.TimeZone), trigger.Days,
                                        trigger.StartHour.Value, trigger.StartMinute.Value, trigger.Interval is null or <= 0 ? TimeSpan.Zero : TimeSpan.FromMinutes(trigger.Interval.Value), ProtectorNet.TaskManager.TaskType.Linking, (ProtectorNet.TaskManager.ITaskManagerHandle handle) =>
                                        {
                                            using (var tmScope = _serviceScopeFactory.CreateScope())
                                            {
                                                var linkingManager = tmScope.ServiceProvider.GetRequiredService<ILinkingManager>();
                                                linkingManager.TriggerSystem(tenantId, trigger.CustomerId, trigger.PartitionId, trigger.ActionPlanId, trigger.Logging, ProtectorNet.Linking.Triggers.SystemTriggers.System);
                                            }
                                        });
                                }
                                break;
                        }
                    }
                    // true means the trigger was found and updated, whatever its type.
                    return true;
                }
            }
        }

        public async Task<bool> EnableTrigger(Guid tenantId, int partitionId, int triggerId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(tenantId))
                {
                    // Same partition-scoped lookup as DisableTrigger, also without the soft-delete
                    // filter.
                    var trigger = await db.ActionPlanTriggers.Where(a => a.PartitionId == partitionId && a.Id == triggerId).FirstOrDefaultAsync();
                    if (trigger == null)
                    {
                        return false;
                    }
                    trigger.Disabled = false;
                    // Saved before the caches are cleared and the task is rescheduled, mirroring
                    // DisableTrigger's order.
                    await db.SaveChangesAsync();

                    //clear the cache...
                    var cacheToClear = new List<ACETriggerType>();
                    cacheToClear.Add(trigger.TriggerType);

                    var linkingCacheClient = scope.ServiceProvider.GetRequiredService<ILinkingCachedDataManager>();
                    foreach (var tt in cacheToClear)
                    {
                        // Same per-kind clearing as DisableTrigger. Types with no case here leave
                        // every cache untouched.
                        switch (tt)
                        {
                            case ACETriggerType.Floor:
                                linkingCacheClient.Triggers.ClearAllFloor(tenantId);
                                break;
                            case ACETriggerType.Panel:
                                linkingCacheClient.Triggers.ClearAllPanel(tenantId);
                                break;
                            case ACETriggerType.Door:
                                linkingCacheClient.Triggers.ClearAllDoor(tenantId);
                                break;
                            case ACETriggerType.Input:
                                linkingCacheClient.Triggers.ClearAllInput(tenantId);
                                break;
                            case ACETriggerType.Output:
                                linkingCacheClient.Triggers.ClearAllOutput(tenantId);
                                break;
                            case ACETriggerType.Reader:
                                linkingCacheClient.Triggers.ClearAllReader(tenantId);
                                break;
                            case ACETriggerType.UserDb:
                                linkingCacheClient.Triggers.ClearAllUserDb(tenantId);
                                break;
                            case ACETriggerType.Timer:
                                // The existing task is cancelled first, so the Schedule call below
                                // replaces it instead of adding a second task under the same key.
                                _taskManager.Cancel($"{tenantId.ToString()}::{trigger.Id.ToString()}");
                                // A schedule trigger with no start hour or minute is left
                                // unscheduled after the cancel, even though it is now enabled.
                                if (trigger.TriggerType == ACETriggerType.Timer && !trigger.Disabled &&
                                    trigger.StartHour is not null && trigger.StartMinute is not null)
                                {
                                    // The time zone is resolved from the trigger's stored standard
                                    // name, and the trigger's days, start hour and minute are
                                    // passed through. An Interval of 15 gives a 15-minute repeat,
                                    // while null, 0 or a negative value gives TimeSpan.Zero.
                                    _taskManager.Schedule($"{tenantId.ToString()}::{trigger.Id.ToString()}", ProtectorNet.SystemTimeZoneHelper.FindTimeZoneByStandardName(trigger.TimeZone), trigger.Days,
                                    trigger.StartHour.Value, trigger.StartMinute.Value, trigger.Interval is null or <= 0 ? TimeSpan.Zero : TimeSpan.FromMinutes(trigger.Interval.Value), ProtectorNet.TaskManager.TaskType.Linking, async (ProtectorNet.TaskManager.ITaskManagerHandle handle) =>
                                        {
                                            // The callback runs later, after this method's scope
                                            // and database are disposed, so each run creates its
                                            // own scope to resolve ILinkingManager.
                                            using (var tmScope = _serviceScopeFactory.CreateScope())
                                            {
                                                var linkingManager = tmScope.ServiceProvider.GetRequiredService<ILinkingManager>();
                                                // Fires the trigger's action plan as a system
                                                // trigger, using the customer, partition, plan and
                                                // logging values captured from the trigger object
                                                // loaded above.
                                                await linkingManager.TriggerSystem(tenantId, trigger.CustomerId, trigger.PartitionId, trigger.ActionPlanId, trigger.Logging, ProtectorNet.Linking.Triggers.SystemTriggers.System);
                                            }
                                        });
                                }
                                break;
                        }
                    }
                    // Reaching here means the trigger exists and is now enabled, whether or not a
                    // task was scheduled.
                    return true;
                }
            }
        }

        /// <summary>
        /// Determine if there is camera integration setup for a Door
        /// </summary>
        /// <param name="tenantId">the tenant</param>
        /// <param name="doorId">the door</param>
        /// <returns>ICameraDeviceReturn interface</returns>
        public async Task<ICameraDeviceReturn> HasCameraForDoor(Guid tenantId, int doorId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(tenantId))
                {
                    // The key holds only the door id, and the tenant goes to the cache separately.
                    // The other HasCameraFor methods use the same shape with their own device
                    // kind.
                    var uniqueKey = $"Comm::CameraIntegration::Door::{doorId}";

                    // A non-null cached value is returned directly. A null from the cache counts
                    // as a miss and falls through to the database query.
                    var cachedResult = _cacheClient.Get<CameraDeviceReturn>(tenantId, uniqueKey);
                    if (cachedResult != null) return cachedResult;

                    var result = await _dbOperations.QueryCameraForDoor(db.Database.GetDbConnection(), doorId);
                    // Stored with the ten-minute lifetime, so a changed camera association shows
                    // up here within about ten minutes.
                    _cacheClient.Set(tenantId, uniqueKey, result, EXPIRE_VALUES_IN);
                    return result;
                }
            }
        }

        /// <summary>
        /// Determine if there is camera integration setup for a Elevator
        /// </summary>
        /// <param name="tenantId">the tenant</param>
        /// <param name="elevatorId">the elevator</param>
        /// <returns>CameraDeviceReturn</returns>
        public async Task<ICameraDeviceReturn> HasCameraForElevator(Guid tenantId, int elevatorId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(tenantId))
                {
                    // Elevator variant of the cached camera lookup, keyed by elevator id.
                    var uniqueKey = $"Comm::CameraIntegration::Elevator::{elevatorId}";

                    var cachedResult = _cacheClient.Get<CameraDeviceReturn>(tenantId, uniqueKey);
                    if (cachedResult != null) return cachedResult;

                    var result = await _dbOperations.QueryCameraForElevator(db.Database.GetDbConnection(), elevatorId);
                    // Cached for the same ten minutes as the door lookup.
                    _cacheClient.Set(tenantId, uniqueKey, result, EXPIRE_VALUES_IN);
                    return result;
                }
            }
        }

        /// <summary>
        /// Determine if there is camera integration setup for a Floor
        /// </summary>
        /// <param name="tenantId">the tenant</param>
        /// <param name="floorId">the floor</param>
        /// <returns>CameraDeviceReturn</returns>
        public async Task<ICameraDeviceReturn> HasCameraForFloor(Guid tenantId, int floorId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(tenantId))
                {
                    // Floor variant of the cached camera lookup, keyed by floor id.
                    var uniqueKey = $"Comm::CameraIntegration::Floor::{floorId}";

                    var cachedResult = _cacheClient.Get<CameraDeviceReturn>(tenantId, uniqueKey);
                    if (cachedResult != null) return cachedResult;

                    var result = await _dbOperations.QueryCameraForFloor(db.Database.GetDbConnection(), floorId);
                    // Cached for the same ten minutes as the door lookup.
                    _cacheClient.Set(tenantId, uniqueKey, result, EXPIRE_VALUES_IN);
                    return result;
                }
            }
        }

        /// <summary>
        /// Determine if there is camera integration setup for a Reader
        /// </summary>
        /// <param name="tenantId">the tenant</param>
        /// <param name="readerId">the reader</param>
        /// <returns>CameraDeviceReturn</returns>
        public async Task<ICameraDeviceReturn> HasCameraForReader(Guid tenantId, int readerId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(tenantId))
                {
                    // Reader variant of the cached camera lookup, keyed by reader id.
                    var uniqueKey = $"Comm::CameraIntegration::Reader::{readerId}";

                    var cachedResult = _cacheClient.Get<CameraDeviceReturn>(tenantId, uniqueKey);
                    if (cachedResult != null) return cachedResult;

                    var result = await _dbOperations.QueryCameraForReader(db.Database.GetDbConnection(), readerId);
                    // Cached for the same ten minutes as the door lookup.
                    _cacheClient.Set(tenantId, uniqueKey, result, EXPIRE_VALUES_IN);

                    return result;
                }
            }
        }


        public async Task<IEnumerable<User>> GetUsersInArea(Guid tenantId, int customerId, int partitionId, int areaId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(tenantId))
                {
                    // The current time comes from the injected time provider rather than the
                    // system clock.
                    var now = _timeProvider.UtcNow();
                    // A user counts as being in the area while their anti-passback position has no
                    // expiry or expires after now. For example, a position expiring one minute ago
                    // is skipped. The users reached through positions are then limited to members
                    // of the partition.
                    return await db.APBUserPosition.Where(a => a.AreaId == areaId && (a.ExpiresOn == null || a.ExpiresOn > now)).Select(a => a.User).Where(a => a.Partitions.Any(b=>b.PartitionId == partitionId)).ToListAsync();
                }
            }
        }

        public async Task<IEnumerable<User>> GetUsersInAPG(Guid tenantId, int customerId, int partitionId, int apgId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(tenantId))
                {
                    // Cards are loaded with each user, and only live members of both the access
                    // privilege group and the partition are returned.
                    return await db.Users.Include(a=>a.Cards).FilterSoftDeleted().Where(a => a.AccessPrivillegeGroups.Any(c => c.AccessPrivilegeGroupId == apgId) && a.Partitions.Any(b => b.PartitionId == partitionId)).ToListAsync();
                }
            }
        }

        public async Task<IEnumerable<User>> GetUsersNotInAPG(Guid tenantId, int customerId, int partitionId, int apgId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(tenantId))
                {
                    // The complement of GetUsersInAPG: live users of the partition who have no
                    // membership row for this group, with their cards loaded.
                    return await db.Users.Include(a => a.Cards).FilterSoftDeleted().Where(a => !a.AccessPrivillegeGroups.Any(c => c.AccessPrivilegeGroupId == apgId) && a.Partitions.Any(b => b.PartitionId == partitionId)).ToListAsync();
                }
            }
        }

        public async Task<IEnumerable<User>> GetUsers(Guid tenantId, int customerId, int partitionId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(tenantId))
                {

                    // Every live user of the partition, with cards loaded.
                    return await db.Users.Include(a => a.Cards).FilterSoftDeleted().Where(a=>a.Partitions.Any(b=>b.PartitionId == partitionId)).ToListAsync();
                }
            }
        }
        public async Task<IEnumerable<Area>> GetAreas(Guid tenantId, int customerId, int partitionId, int siteId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(tenantId))
                {
                    // Live areas of one site, also limited to the partition.
                    return await db.Areas.FilterSoftDeleted().Where(a => a.SiteId == siteId && a.PartitionId == partitionId).ToListAsync();
                }
            }
        }

        public async Task<Camera> GetCameraForDoor(Guid tenantId, int customerId, int partitionId, int doorId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(tenantId))
                {
                    // A camera association can point at a door either as an access door or as a
                    // monitored door. Either link counts, each checked against the partition
                    // through its own parent panel, and the first match's camera is returned, or
                    // null.
                    return await db.CameraAssociations.Where(a=>(a.DoorId == doorId && a.Door.ParentPanel.PartitionId  == partitionId) || (a.MonitoredDoorId == doorId && a.MonitoredDoor.ParentPanel.PartitionId == partitionId)).Select(a=>a.Camera).FirstOrDefaultAsync();
                }
            }
        }

        public async Task<DSRAccessPoint> FindDSRAccessPoint(Guid tenantId, int doorId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(tenantId))
                {
                    // Cache key holds the door id only, and the tenant is passed separately.
                    var uniqueKey = $"Comm::DSRAccessPoint::{doorId}";

                    var cachedResult = _cacheClient.Get<DSRAccessPoint>(tenantId, uniqueKey);
                    if (cachedResult != null) return cachedResult;

                    // The access point's own id is compared with the door id, so both share the
                    // same identifier.
                    var result = await db.DSRAccessPoint.FilterSoftDeleted().Where(e => e.Id == doorId).FirstOrDefaultAsync();

                    // A missing access point is not cached, so every later call for that id
                    // queries the database again.
                    if (result == null) return null;

                    // Stored through the overload with no lifetime argument, unlike the ten-minute
                    // camera lookups.
                    _cacheClient.Set(tenantId, uniqueKey, result);
                    return result;
                }
            }
        }

        public async Task<TimeZoneInfo> GetPartitionTimezone(Guid tenantId, int partitionId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(tenantId))
                {
                    // The partition's time zone is taken from its first non-deleted site, so
                    // partitions whose sites differ get whichever site the query returns first.
                    var site = db.Sites.Where(e => e.DeletedOn == null && e.PartitionId == partitionId).FirstOrDefault();
                    // A partition without live sites falls back to the server's local time zone.
                    if (site == null) return TimeZoneInfo.Local;
                    // The site's stored id is resolved by the system. An id the host does not know
                    // makes FindSystemTimeZoneById throw TimeZoneNotFoundException.
                    return TimeZoneInfo.FindSystemTimeZoneById(site.TimeZone);
                }
            }
        }

        public async Task<IEnumerable<string>> GetPushTokensForAllAdmins(IActionContext context, Guid tenantId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(tenantId))
                {
                    // tenantId selects the database, while the partition comes from the action
                    // context.
                    return await _dbOperations.QueryPushTokensForAllAdmins(db.Database.GetDbConnection(), context.PartitionId);
                }
            }
        }

        public async Task<string> GetPushTokenForAdmin(IActionContext context, Guid tenantId, int adminId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(tenantId))
                {
                    // The token is looked up by admin id alone, with no partition filter.
                    return await _dbOperations.QueryPushTokenForAdmin(db.Database.GetDbConnection(), adminId);
                }
            }
        }

        public async Task<IEnumerable<DoorBase>> GetDoors(Guid tenantId, int customerId, int partitionId, DoorType doorType)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                using (var db = await dbLocator.LocateDatabase(tenantId))
                {
                    // Doors are limited to the customer and, through the parent panel, to the
                    // partition before the type filter is applied.
                    var query = db.AllDoors.FilterSoftDeleted().Where(a => a.CustomerId == customerId && a.ParentPanel.PartitionId == partitionId);

                    // Each DoorType value maps to a type test on the stored door, so only doors of
                    // that concrete class are returned. For example, SchlageLock keeps only
                    // Db.SchlageLock rows.
                    if (doorType == DoorType.Managed)
                        return await query.Where(t => t is Db.Door).ToListAsync();
                    if (doorType == DoorType.SchlageLock)
                        return await query.Where(t => t is Db.SchlageLock).ToListAsync();
                    if (doorType == DoorType.Monitored)
                        return await query.Where(t => t is Db.MonitoredDoor).ToListAsync();
                    if (doorType == DoorType.Unmanaged)
                        return await query.Where(t => t is Db.UnmanagedDoor).ToListAsync();

                    // Any DoorType with no branch above returns every matching door regardless of
                    // class.
                    return await query.ToListAsync();
                }
            }
        }
    }
}
