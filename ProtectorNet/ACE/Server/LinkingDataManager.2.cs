/*
 * Serves tenant-scoped lookups and small updates for the ACE linking layer: doors, floors, inputs,
 * outputs, readers, panels, users, areas, cameras, alarm devices, action plans, triggers and
 * custom fields. Each database method opens its own dependency-injection scope, resolves the
 * tenant database locator and finds the tenant's database by tenant id. It then either queries
 * that database through Entity Framework or hands its underlying connection to the shared
 * database-operations helper, so no located database is kept between calls. Many lookups also
 * restrict rows to the caller's partition. Panels-by-partition and camera-association lookups read
 * the tenant cache first and store whatever the database returns. Enabling or disabling a trigger
 * saves the flag, clears the cached trigger lists for that trigger's type, and for scheduled
 * triggers cancels the task in the task manager and may register it again.
 */
using System.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Database.SQL;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.ACE.DataManager;
using ProtectorNet.Db.Alarm;
using ProtectorNet.EmailConfig;
using ProtectorNet.Locksets.Schlage.Common;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Notifications.Helpers;
using ProtectorNet.Security;
using ProtectorNet.TaskManager;

namespace ProtectorNet.ACE.Server
{
    /// <summary>
    /// Keeps no per-call data in fields: tenant and partition arrive on every call as arguments or
    /// through the action context, and the fields hold only injected services plus one fixed cache
    /// lifetime.
    /// </summary>
    public class LinkingDataManager : ILinkingDataManager
    {
        #region Fields

        private readonly ITimeProvider _timeProvider;
        private readonly IEngageLink _engageLink;
        private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
        private readonly ITenantCacheClient _cacheClient;
        private readonly IEmailConfigManager _emailConfigManager;
        private readonly ITaskManager _taskManager;
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly IDatabaseOperations _dbOperations;

        /// <summary>
        /// Ten minutes (0 hours, 10 minutes, 0 seconds). It is passed as the expiry for the
        /// camera-association cache entries only; the panels-by-partition entry is stored without
        /// it.
        /// </summary>
        private readonly TimeSpan EXPIRE_VALUES_IN = new TimeSpan(0, 10, 0);
        #endregion
        
        #region Constructors

        /// <summary>
        /// Only stores the injected services. Nothing is resolved or queried here, so database
        /// access begins when a method runs and creates its own scope.
        /// </summary>
        public LinkingDataManager(
            IEngageLink engageLink,
            ITimeProvider timeProvider,
            ITaskManager taskManager,
            IServiceScopeFactory sericeScopeFactory,
            ITenantCacheClient cacheClient,
            IEmailConfigManager emailConfigManager,
            IMultiTenantConfigurationManager multiTenantConfigurationManager,
            IDatabaseOperations dbOperations
            )
        {
            this._timeProvider = timeProvider;
            this._taskManager = taskManager;
            this._multiTenantConfigurationManager = multiTenantConfigurationManager;
            this._cacheClient = cacheClient;
            this._emailConfigManager = emailConfigManager;
            this._serviceScopeFactory = sericeScopeFactory;
            this._dbOperations = dbOperations;
            this._engageLink = engageLink;
        }

        #endregion


        /// <summary>
        /// Returns the door's association info for the context's partition. The tenant database is
        /// located per call, and only its raw connection is handed to the helper query.
        /// </summary>
        public async Task<DeviceAssociationInfo> FindDoor(IActionContext context, int doorId)
        {
            string cacheKey = $"Linking:Door:{context.PartitionId}:{doorId}";
            // The scope bounds the lifetime of the located database. The helper's query is awaited
            // inside the using block, so it finishes before the scope is disposed.
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(context.TenantId);

                return await _dbOperations.ACE_FindDoor(db.Database.GetDbConnection(), context.PartitionId, doorId);
            }
        }

        /// <summary>
        /// Returns the partition's panels that have no DeletedOn value, each with its Site loaded.
        /// The list is cached per tenant under a key made from the partition id.
        /// </summary>
        public async Task<IEnumerable<HardwarePanel>> FindPanelsByPartition(IActionContext context)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(context.TenantId);
                string cacheKey = $"Linking:PanelsByPart:{context.PartitionId}";
                // Any non-null cached value is returned as is and the query is skipped; only a
                // null from the cache sends the call on to the database.
                var cachedResult = _cacheClient.Get<IEnumerable<HardwarePanel>>(context.TenantId, cacheKey);
                if (cachedResult != null) return cachedResult;
                // DeletedOn == null keeps soft-deleted panels out. Include(Site) loads each
                // panel's site in the same query, so it is already populated when the list is
                // returned and the scope ends.
                var result = await db.Panels.Include(e => e.Site).Where(a => a.DeletedOn == null && a.PartitionId == context.PartitionId).ToListAsync();
                // Stored with no expiry argument, unlike the camera-association entries below,
                // which pass the ten-minute lifetime.
                _cacheClient.Set<IEnumerable<HardwarePanel>>(context.TenantId, cacheKey, result);
                return result;
            }
        }

        /// <summary>
        /// Returns the floor's association info for the context's partition, built by the helper
        /// query over the tenant database's connection.
        /// </summary>
        public async Task<DeviceAssociationInfo> FindFloor(IActionContext context, int floorId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(context.TenantId);
                string cacheKey = $"Linking:Floor:{context.PartitionId}:{floorId}";
                return await _dbOperations.ACE_FindFloor(db.Database.GetDbConnection(), context.PartitionId, floorId);
            }
        }

        /// <summary>
        /// Returns the input's association info for the context's partition through the helper
        /// query on the tenant database's connection.
        /// </summary>
        public async Task<DeviceAssociationInfo> FindInput(IActionContext context, int inputId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(context.TenantId);
                string cacheKey = $"Linking:Input:{context.PartitionId}:{inputId}";
                return await _dbOperations.ACE_FindInput(db.Database.GetDbConnection(), context.PartitionId, inputId);
            }
        }

        /// <summary>
        /// Returns the output's association info for the context's partition through the helper
        /// query on the tenant database's connection.
        /// </summary>
        public async Task<DeviceAssociationInfo> FindOutput(IActionContext context, int outputId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(context.TenantId);
                string cacheKey = $"Linking:Output:{context.PartitionId}:{outputId}";
                return await _dbOperations.ACE_FindOutput(db.Database.GetDbConnection(), context.PartitionId, outputId);
            }
        }

        /// <summary>
        /// Returns the reader's association info for the context's partition through the helper
        /// query on the tenant database's connection.
        /// </summary>
        public async Task<DeviceAssociationInfo> FindReader(IActionContext context, int readerId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(context.TenantId);
                string cacheKey = $"Linking:Reader:{context.PartitionId}:{readerId}";
                return await _dbOperations.ACE_FindReader(db.Database.GetDbConnection(), context.PartitionId, readerId);
            }
        }

        /// <summary>
        /// Looks the security level up by id alone. Unlike the device lookups above, no partition
        /// id is passed to the helper.
        /// </summary>
        public async Task<SecurityLevel> FindCrisisLevel(IActionContext context, int id)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(context.TenantId);
                string cacheKey = $"Linking:CrisisLevel:{id}";

                return await _dbOperations.ACE_FindCrisisLevel(db.Database.GetDbConnection(), id);
            }
        }

        /// <summary>
        /// Fetches triggers of one type for a whole partition, with no site, panel or device
        /// narrowing. The user-database and alarm trigger lookups below use this overload.
        /// </summary>
        private async Task<IEnumerable<ActionPlanTrigger>> FindTriggers(Guid tenantId, int partitionId, ACETriggerType deviceType)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(tenantId);

                return await _dbOperations.ACE_QueryTriggers(db.Database.GetDbConnection(), partitionId, deviceType);
            }
        }

        /// <summary>
        /// Narrows by site, panel and device as well as partition and trigger type. How those ids
        /// are matched is decided by the helper's query.
        /// </summary>
        private async Task<IEnumerable<ActionPlanTrigger>> FindTriggers(Guid tenantId, int partitionId, int siteId, int panelId, int deviceId, ACETriggerType deviceType)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(tenantId);

                return await _dbOperations.ACE_QueryTriggers(db.Database.GetDbConnection(), partitionId, siteId, panelId, deviceId, deviceType);
            }
        }

        /// <summary>
        /// Loads an action plan by id through the helper. The tenant id only selects the database;
        /// no partition is checked here.
        /// </summary>
        public async Task<ActionPlan> FindActionPlan(Guid tenantId, int id)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(tenantId);

                return await _dbOperations.ACE_QueryActionPlan(db.Database.GetDbConnection(), id);
            }
        }

        /// <summary>
        /// Returns the customer that owns the given partition, found by the helper on the tenant
        /// database.
        /// </summary>
        public async Task<Customer> FindCustomerByPartition(Guid tenantId, int partitionId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(tenantId);

                return await _dbOperations.ACE_QueryCustomerByPartition(db.Database.GetDbConnection(), partitionId);
            }
        }

        /// <summary>
        /// Returns a customer by id from the tenant database through the helper's general customer
        /// query, not an ACE-specific one.
        /// </summary>
        public async Task<Customer> FindCustomer(Guid tenantId, int id)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(tenantId);

                return await _dbOperations.QueryCustomer(db.Database.GetDbConnection(), id);
            }
        }
        /// <summary>
        /// Returns the partition's user-database triggers. It delegates to the partition-level
        /// overload, which opens its own scope and locates the tenant database for the query it
        /// runs.
        /// </summary>
        public async Task<IEnumerable<ActionPlanTrigger>> FindUserDbTriggers(Guid tenantId, int partitionId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(tenantId);
                return await FindTriggers(tenantId, partitionId, ACETriggerType.UserDb);
            }
        }
        /// <summary>
        /// Floor triggers narrowed by site, panel and floor id within the partition.
        /// </summary>
        public async Task<IEnumerable<ActionPlanTrigger>> FindFloorTriggers(Guid tenantId, int partitionId, int siteId, int panelId, int deviceId)
        {
            return await FindTriggers(tenantId, partitionId, siteId, panelId, deviceId, ACETriggerType.Floor);
        }

        /// <summary>
        /// Input triggers narrowed by site, panel and input id within the partition.
        /// </summary>
        public async Task<IEnumerable<ActionPlanTrigger>> FindInputTriggers(Guid tenantId, int partitionId, int siteId, int panelId, int deviceId)
        {
            return await FindTriggers(tenantId, partitionId, siteId, panelId, deviceId, ACETriggerType.Input);
        }

        /// <summary>
        /// Output triggers narrowed by site, panel and output id within the partition.
        /// </summary>
        public async Task<IEnumerable<ActionPlanTrigger>> FindOutputTriggers(Guid tenantId, int partitionId, int siteId, int panelId, int deviceId)
        {
            return await FindTriggers(tenantId, partitionId, siteId, panelId, deviceId, ACETriggerType.Output);
        }

        /// <summary>
        /// Door triggers narrowed by site, panel and door id within the partition.
        /// </summary>
        public async Task<IEnumerable<ActionPlanTrigger>> FindDoorTriggers(Guid tenantId, int partitionId, int siteId, int panelId, int deviceId)
        {
            return await FindTriggers(tenantId, partitionId, siteId, panelId, deviceId, ACETriggerType.Door);
        }

        /// <summary>
        /// Reader triggers narrowed by site, panel and reader id within the partition.
        /// </summary>
        public async Task<IEnumerable<ActionPlanTrigger>> FindReaderTriggers(Guid tenantId, int partitionId, int siteId, int panelId, int deviceId)
        {
            return await FindTriggers(tenantId, partitionId, siteId, panelId, deviceId, ACETriggerType.Reader);
        }
        /// <summary>
        /// A panel has no separate device id, so the panel id is passed as both the panel argument
        /// and the device argument.
        /// </summary>
        public async Task<IEnumerable<ActionPlanTrigger>> FindPanelTriggers(Guid tenantId, int partitionId, int siteId, int panelId)
        {
            return await FindTriggers(tenantId, partitionId, siteId, panelId, panelId, ACETriggerType.Panel);
        }

        /// <summary>
        /// Passes the admin flag and the partition id list straight to the helper. How the two
        /// combine to select login triggers is decided in that query.
        /// </summary>
        public async Task<IEnumerable<ActionPlanTrigger>> FindLoginTriggers(Guid tenantId, bool sysAdmin, List<int> partitionIds)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(tenantId);

                return await _dbOperations.ACE_QueryLoginTriggers(db.Database.GetDbConnection(), sysAdmin, partitionIds);
            }
        }

        /// <summary>
        /// Alarm-panel triggers for the whole partition, with no device narrowing.
        /// </summary>
        public async Task<IEnumerable<ActionPlanTrigger>> FindAlarmPanelTriggers(Guid tenantId, int partitionId)
        {
            return await FindTriggers(tenantId, partitionId, ACETriggerType.AlarmPanel);
        }

        /// <summary>
        /// Alarm-partition triggers for the whole partition, with no device narrowing.
        /// </summary>
        public async Task<IEnumerable<ActionPlanTrigger>> FindAlarmPartitionTriggers(Guid tenantId, int partitionId)
        {

            return await FindTriggers(tenantId, partitionId, ACETriggerType.AlarmPartition);
        }

        /// <summary>
        /// Alarm-zone triggers for the whole partition, with no device narrowing.
        /// </summary>
        public async Task<IEnumerable<ActionPlanTrigger>> FindAlarmZoneTriggers(Guid tenantId, int partitionId)
        {
            return await FindTriggers(tenantId, partitionId, ACETriggerType.AlarmZone);
        }

        /// <summary>
        /// Returns the user only when one of their partition links matches the context's partition;
        /// otherwise it returns null, even if the id exists.
        /// </summary>
        public async Task<User> FindUser(IActionContext context, int userId, bool includeCards = false)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(context.TenantId);

                var query = db.Users.Where(a => a.Id == userId && a.Partitions.Any(b => b.PartitionId == context.PartitionId));
                // Cards is included by its navigation name as a string, so renaming that property
                // is caught only at run time, not at compile time.
                if (includeCards)
                    query = query.Include("Cards");
                return await query.FirstOrDefaultAsync();
            }
        }

        /// <summary>
        /// Returns the area only if it belongs to the context's partition, otherwise null.
        /// </summary>
        public async Task<Area> FindArea(IActionContext context, int areaId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(context.TenantId);

                return await db.Areas.Where(a => a.Id == areaId && a.PartitionId == context.PartitionId).FirstOrDefaultAsync();
            }
        }

        /// <summary>
        /// Returns the site only if it belongs to the context's partition, otherwise null.
        /// </summary>
        public async Task<Site> FindSite(IActionContext context, int siteId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(context.TenantId);

                return await db.Sites.Where(a => a.Id == siteId && a.PartitionId == context.PartitionId).FirstOrDefaultAsync();
            }
        }

        /// <summary>
        /// Returns the camera in the context's partition, optionally with its integrator loaded by
        /// the string navigation name CameraIntegrator.
        /// </summary>
        public async Task<Camera> FindCamera(IActionContext context, int cameraId, bool includeIntegrator = false)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(context.TenantId);

                var query = db.Cameras.Where(a => a.Id == cameraId && a.PartitionId == context.PartitionId);
                if (includeIntegrator)
                    query = query.Include("CameraIntegrator");
                return await query.FirstOrDefaultAsync();
            }
        }

        /// <summary>
        /// Loads the partition row whose id is the context's own partition id; it returns null if
        /// that row does not exist.
        /// </summary>
        public async Task<Partition> FindPartition(IActionContext context)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(context.TenantId);

                return await db.Partitions.Where(a => a.Id == context.PartitionId).FirstOrDefaultAsync();
            }
        }

        /// <summary>
        /// Returns the camera integrator only if it belongs to the context's partition.
        /// </summary>
        public async Task<CameraIntegrator> FindCameraIntegrator(IActionContext context, int integratorId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(context.TenantId);

                return await db.CameraIntegrators.Where(a => a.Id == integratorId && a.PartitionId == context.PartitionId).FirstOrDefaultAsync();
            }
        }
        /// <summary>
        /// Queried directly, with no cache and no DeletedOn condition, and restricted to the
        /// context's partition.
        /// </summary>
        public async Task<HardwarePanel> FindPanel(IActionContext context, int panelId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(context.TenantId);

                return await db.Panels.Where(a => a.Id == panelId && a.PartitionId == context.PartitionId).FirstOrDefaultAsync();
            }
        }

        /// <summary>
        /// Matched by id alone; only the tenant from the context is used, to pick the database, and
        /// no partition condition is applied.
        /// </summary>
        public async Task<RENBELIXAlarmPanel> FindAlarmPanel(IActionContext context, int alarmPanelId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(context.TenantId);

                return await db.RENBELIXAlarmPanels.Where(a => a.Id == alarmPanelId).FirstOrDefaultAsync();
            }
        }

        /// <summary>
        /// Matched by id alone in the tenant database; no partition condition is applied.
        /// </summary>
        public async Task<AlarmPartition> FindAlarmPartition(IActionContext context, int alarmPartitionId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(context.TenantId);

                return await db.AlarmPartitions.Where(a => a.Id == alarmPartitionId).FirstOrDefaultAsync();
            }
        }

        /// <summary>
        /// Matched by id alone in the tenant database; no partition condition is applied.
        /// </summary>
        public async Task<AlarmZone> FindAlarmZone(IActionContext context, int alarmZoneId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(context.TenantId);

                return await db.AlarmZones.Where(a => a.Id == alarmZoneId).FirstOrDefaultAsync();
            }
        }

        /// <summary>
        /// Sets the user's Disabled flag and saves. A user who is not found, or is not linked to
        /// the context's partition, is left unchanged and nothing is saved.
        /// </summary>
        public async Task DisableUser(IActionContext context, int userId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(context.TenantId);
                User user = await db.Users.Where(a => a.Id == userId && a.Partitions.Any(b => b.PartitionId == context.PartitionId)).FirstOrDefaultAsync();
                if (user != null)
                {
                    user.Disabled = true;
                    await db.SaveChangesAsync();
                }
            }
        }

        /// <summary>
        /// Reports whether the user holds the given access privilege group membership.
        /// </summary>
        public async Task<bool> UserInGroup(Guid tenantId, int userId, int groupId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(tenantId);
                // AnyAsync gives false both when the user id does not exist and when the user
                // exists without that group.
                return await db.Users.Where(a => a.Id == userId && a.AccessPrivillegeGroups.Any(b => b.AccessPrivilegeGroupId == groupId)).AnyAsync();
            }
        }

        /// <summary>
        /// Returns the helper's result for adding the membership; the meaning of false is decided
        /// by the helper.
        /// </summary>
        public async Task<bool> AddUserToGroup(Guid tenantId, int userId, int groupId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(tenantId);

                return await _dbOperations.ACE_AddUserToGroup(db.Database.GetDbConnection(), userId, groupId); 
            }
        }

        /// <summary>
        /// Returns the helper's result for removing the membership; nothing is checked here first.
        /// </summary>
        public async Task<bool> RemoveUserFromGroup(Guid tenantId, int userId, int groupId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(tenantId);
                return await _dbOperations.ACE_DeleteUserFromGroup(db.Database.GetDbConnection(), userId, groupId);
            }
        }


        /// <summary>
        /// Reads a user's custom-field value and, for dropdown fields, turns the stored option id
        /// into the option's display name.
        /// </summary>
        public async Task<string> GetCustomField(Guid tenantId, int userId, int customFieldId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(tenantId);

                // The field definition is loaded with its options first, so a dropdown value can
                // be mapped without a second query.
                var cf = await db.UserDescriptionFields.Include(e => e.FieldOptions)
                    .Where(e => e.Id == customFieldId)
                    .FirstOrDefaultAsync();

                // An unknown field id returns null before the value is read at all.
                if (cf == null) return null;

                var val = await _dbOperations.ACE_GetCustomField(db.Database.GetDbConnection(), userId, customFieldId);

                // Dropdown values are stored as option ids in text form. For example, a stored "7"
                // with an option whose Id is 7 and Name "Red" returns "Red".
                if (cf.Type == UserDescriptionType.Dropdown)
                {
                    var field = cf.FieldOptions.FirstOrDefault(e => e.Id.ToString() == val);
                    // If no option id matches the stored text, the raw stored value falls through
                    // and is returned unchanged.
                    if (field != null) return field.Name;
                }

                return val;
            }
        }

        /// <summary>
        /// Writes the value as given through the helper. Unlike GetCustomField, it does not
        /// translate dropdown option names into ids before writing.
        /// </summary>
        public async Task<bool> SetCustomField(Guid tenantId, int userId, int customFieldId, string value)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(tenantId);

                return await _dbOperations.ACE_UpdateCustomField(db.Database.GetDbConnection(), userId, customFieldId, value);
            }
        }

        /// <summary>
        /// True only for an action plan that is not soft-deleted, that has the given id and that
        /// lies in the given partition.
        /// </summary>
        public async Task<bool> HasActionPlan(Guid tenantId, int partitionId, int actionPlanId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(tenantId);

                return await db.ActionPlans.FilterSoftDeleted().Where(a => a.PartitionId == partitionId && a.Id == actionPlanId).AnyAsync();
            }
        }

        /// <summary>
        /// Points a door at a door time zone. The door and the time zone must both be in the
        /// partition, or the method returns false and changes nothing.
        /// </summary>
        public async Task<bool> ChangeDoorTimeZone(Guid tenantId, int partitionId, int doorId, int doorTimeZoneId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(tenantId);

                // A door has no partition of its own here, so the partition is checked through its
                // parent panel.
                var door = await db.Doors.FilterSoftDeleted().Where(a => a.ParentPanel.PartitionId == partitionId && a.Id == doorId).FirstOrDefaultAsync();

                if (door == null)
                {
                    return false;
                }

                // The time zone must also be in the same partition and not soft-deleted.
                var timeZone = await db.DoorTimeZones.FilterSoftDeleted().Where(a => a.PartitionId == partitionId && a.Id == doorTimeZoneId).FirstOrDefaultAsync();

                if (timeZone == null)
                {
                    return false;
                }

                // Only the foreign key is set; the context tracks the change, and SaveChangesAsync
                // below writes it.
                door.DoorTimeZoneId = timeZone.Id;

                // send update to schlage.
                if (door is SchlageLock)
                    await _engageLink.ChangeDoorTimeZone(tenantId, door as SchlageLock, timeZone);

                // Saving comes after the awaited lock update, so if that call throws, the new time
                // zone id is not written to the database.
                await db.SaveChangesAsync();

                return true;
            }
        }
        /// <summary>
        /// Points a floor at a floor time zone within the partition. Unlike doors, no lock device
        /// is notified.
        /// </summary>
        public async Task<bool> ChangeFloorTimeZone(Guid tenantId, int partitionId, int floorId, int floorTimeZoneId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(tenantId);

                // The partition is reached through the floor's parent and then that parent's
                // panel.
                var floor = await db.Floors.FilterSoftDeleted().Where(a => a.Parent.ParentPanel.PartitionId == partitionId && a.Id == floorId).FirstOrDefaultAsync();

                if (floor == null)
                {
                    return false;
                }

                var timeZone = await db.FloorTimeZones.FilterSoftDeleted().Where(a => a.PartitionId == partitionId && a.Id == floorTimeZoneId).FirstOrDefaultAsync();

                if (timeZone == null)
                {
                    return false;
                }

                floor.FloorTimeZoneId = timeZone.Id;

                await db.SaveChangesAsync();
                return true;
            }
        }
        /// <summary>
        /// Purges the tenant's notifications older than a cutoff, using a purger resolved from a
        /// fresh scope.
        /// </summary>
        public async Task<bool> PurgeNotifications(Guid tenantId, int customerId, int ageInDays)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                // The purger is resolved as a concrete class from the scope, not through an
                // interface.
                var purger = scope.ServiceProvider.GetRequiredService<NotificationPurger>();

                var cutoffDate = DateTime.UtcNow;

                // Zero or negative ages leave the cutoff at the current UTC time. For example,
                // ageInDays 30 sets the cutoff to now minus 30 days.
                if (ageInDays > 0)
                    cutoffDate = cutoffDate.AddDays(ageInDays * -1);

                await purger.PerformDatePurge(tenantId, cutoffDate);

                // Returns true once the purge has been awaited; a failing purge surfaces as an
                // exception, not as false.
                return true;
            }

        }
        /// <summary>
        /// Marks a trigger disabled in the given partition, saves it, then clears the cached
        /// trigger list for its type. For scheduled triggers, it cancels the matching task.
        /// </summary>
        public async Task<bool> DisableTrigger(Guid tenantId, int partitionId, int triggerId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(tenantId);

                // The partition condition stops a trigger id from another partition being changed;
                // such an id returns false.
                var trigger = await db.ActionPlanTriggers.Where(a => a.PartitionId == partitionId && a.Id == triggerId).FirstOrDefaultAsync();
                if (trigger == null)
                {
                    return false;
                }

                trigger.Disabled = true;

                // Saved before the caches are cleared, so any reload after the clear reads the
                // updated flag.
                await db.SaveChangesAsync();

                // The list holds exactly the one trigger type loaded above, so the loop body runs
                // once.
                var cacheToClear = new List<ACETriggerType>();
                cacheToClear.Add(trigger.TriggerType);

                // The cache manager is resolved from the same scope that loaded the trigger.
                var linkingCacheClient = scope.ServiceProvider.GetRequiredService<ILinkingCachedDataManager>();
                foreach (var tt in cacheToClear)
                {
                    // Each device type clears that type's cached trigger lists for the whole
                    // tenant. Trigger types with no case here clear nothing.
                    switch (tt)
                    {
                        case ACETriggerType.Floor:
                            linkingCacheClient.Triggers.ClearAllFloor(tenantId);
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
                        case ACETriggerType.Scheduled:
                            // Task keys take the form tenant id, then "::", then trigger id, so
                            // this cancels the task registered for this trigger, if there is one.
                            _taskManager.Cancel($"{tenantId}::{trigger.Id}");
                            if (trigger.TriggerType == ACETriggerType.Scheduled && !trigger.Disabled && trigger.StartHour != null && trigger.StartMinute != null)
                                _taskManager.Schedule($"{tenantId}::{trigger.Id}", SystemTimeZoneHelper.FindTimeZoneByStandardName(trigger.TimeZone), trigger.Days, trigger.StartHour.Value, trigger.StartMinute.Value, trigger.Interval == null || trigger.Interval <= 0 ? TimeSpan.Zero : TimeSpan.FromMinutes(trigger.Interval.Value), TaskType.Linking, async handle =>
                                {
                                    // The callback runs later, after this method's scope has been
                                    // disposed, so it creates a fresh scope to resolve the linking
                                    // manager.
                                    using (var scope = _serviceScopeFactory.CreateScope())
                                    {
                                        var linkingManager = scope.ServiceProvider.GetRequiredService<ILinkingManager>();
                                        // Fires the trigger's action plan as a system trigger,
                                        // using the customer, partition, plan and logging values
                                        // captured from the loaded trigger entity.
                                        await linkingManager.TriggerSystem(tenantId, trigger.CustomerId, trigger.PartitionId, trigger.ActionPlanId, trigger.Logging, ProtectorNet.Linking.Triggers.SystemTriggers.System, null);
                                    };
                                });
                            break;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Marks a trigger enabled in the given partition and saves it. It then clears the cached
        /// list for its type or, for a scheduled trigger, replaces its task.
        /// </summary>
        public async Task<bool> EnableTrigger(Guid tenantId, int partitionId, int triggerId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(tenantId);

                // Same partition-scoped lookup as in DisableTrigger; a trigger outside the
                // partition returns false.
                var trigger = await db.ActionPlanTriggers.Where(a => a.PartitionId == partitionId && a.Id == triggerId).FirstOrDefaultAsync();
                if (trigger == null)
                {
                    return false;
                }

                trigger.Disabled = false;

                // Saved before the caches are cleared, so a list rebuilt after the clear includes
                // this trigger again.
                await db.SaveChangesAsync();

                var cacheToClear = new List<ACETriggerType>();
                cacheToClear.Add(trigger.TriggerType);

                var linkingCacheClient = scope.ServiceProvider.GetRequiredService<ILinkingCachedDataManager>();
                foreach (var tt in cacheToClear)
                {
                    // Device types clear that type's cached trigger lists for the tenant; trigger
                    // types with no case here clear nothing.
                    switch (tt)
                    {
                        case ACETriggerType.Floor:
                            linkingCacheClient.Triggers.ClearAllFloor(tenantId);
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
                        case ACETriggerType.Scheduled:
                            // Any existing task is cancelled first, so registering it again below
                            // does not leave two tasks under the same key.
                            _taskManager.Cancel($"{tenantId}::{trigger.Id}");
                            // Registration needs both StartHour and StartMinute. If either is
                            // missing, the task stays cancelled. A null or non-positive Interval
                            // becomes TimeSpan.Zero; for example, Interval 15 gives 15 minutes.
                            if (trigger.TriggerType == ACETriggerType.Scheduled && !trigger.Disabled && trigger.StartHour != null && trigger.StartMinute != null)
                                _taskManager.Schedule($"{tenantId}::{trigger.Id}", SystemTimeZoneHelper.FindTimeZoneByStandardName(trigger.TimeZone), trigger.Days, trigger.StartHour.Value, trigger.StartMinute.Value, trigger.Interval == null || trigger.Interval <= 0 ? TimeSpan.Zero : TimeSpan.FromMinutes(trigger.Interval.Value), TaskType.Linking, async handle =>
                                {
                                    // A new scope is created inside the callback because the outer
                                    // scope ends when EnableTrigger returns.
                                    using (var scope = _serviceScopeFactory.CreateScope())
                                    {
                                        var linkingManager = scope.ServiceProvider.GetRequiredService<ILinkingManager>();
                                        // Runs the action plan as a system trigger with the values
                                        // captured from the trigger when it was enabled.
                                        await linkingManager.TriggerSystem(tenantId, trigger.CustomerId, trigger.PartitionId, trigger.ActionPlanId, trigger.Logging, ProtectorNet.Linking.Triggers.SystemTriggers.System, null);
                                    };
                                });
                            break;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Returns the camera association for a door, cached per tenant for ten minutes under a key
        /// built from the door id alone.
        /// </summary>
        public async Task<Database.SQL.ICameraDeviceReturn> HasCameraForDoor(Guid tenantId, int doorId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(tenantId);

                var uniqueKey = "Comm::CameraIntegration::Door::" + doorId.ToString();
                // A null from the cache is a miss. A door whose query returned nothing is
                // therefore queried again on each call.
                var cachedResult = _cacheClient.Get<CameraDeviceReturn>(tenantId, uniqueKey);
                if (cachedResult != null) return cachedResult;

                var result = await _dbOperations.QueryCameraForDoor(db.Database.GetDbConnection(), doorId);

                // The result is stored with the ten-minute expiry, so association changes may not
                // show until the entry expires.
                _cacheClient.Set<CameraDeviceReturn>(tenantId, uniqueKey, result, EXPIRE_VALUES_IN);

                return result;
            }
        }
        /// <summary>
        /// Same cache-then-query pattern as for doors, keyed by elevator id, using the elevator
        /// query.
        /// </summary>
        public async Task<Database.SQL.ICameraDeviceReturn> HasCameraForElevator(Guid tenantId, int elevatorId)
        {
            using(var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(tenantId);

                // The key prefix differs by device kind, so a door and an elevator with the same
                // id never share an entry.
                var uniqueKey = "Comm::CameraIntegration::Elevator::" + elevatorId.ToString();
                var cachedResult = _cacheClient.Get<CameraDeviceReturn>(tenantId, uniqueKey);
                if (cachedResult != null) return cachedResult;

                var result = await _dbOperations.QueryCameraForElevator(db.Database.GetDbConnection(), elevatorId);

                _cacheClient.Set<CameraDeviceReturn>(tenantId, uniqueKey, result, EXPIRE_VALUES_IN);
                return result;
            }
        }

        /// <summary>
        /// Same cache-then-query pattern keyed by floor id, with the ten-minute expiry.
        /// </summary>
        public async Task<Database.SQL.ICameraDeviceReturn> HasCameraForFloor(Guid tenantId, int floorId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(tenantId);

                var uniqueKey = "Comm::CameraIntegration::Floor::" + floorId.ToString();
                var cachedResult = _cacheClient.Get<CameraDeviceReturn>(tenantId, uniqueKey);
                if (cachedResult != null) return cachedResult;

                var result = await _dbOperations.QueryCameraForFloor(db.Database.GetDbConnection(), floorId);

                _cacheClient.Set<CameraDeviceReturn>(tenantId, uniqueKey, result, EXPIRE_VALUES_IN);

                return result;
            }
        }

        /// <summary>
        /// Same cache-then-query pattern keyed by reader id, with the ten-minute expiry.
        /// </summary>
        public async Task<Database.SQL.ICameraDeviceReturn> HasCameraForReader(Guid tenantId, int readerId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(tenantId);

                var uniqueKey = "Comm::CameraIntegration::Reader::" + readerId.ToString();
                var cachedResult = _cacheClient.Get<CameraDeviceReturn>(tenantId, uniqueKey);
                if (cachedResult != null) return cachedResult;

                var result = await _dbOperations.QueryCameraForReader(db.Database.GetDbConnection(), readerId);

                _cacheClient.Set<CameraDeviceReturn>(tenantId, uniqueKey, result, EXPIRE_VALUES_IN);

                return result;
            }
        }

        #region Timezone Checks

        /// <summary>
        /// Lists the customer's non-deleted doors in the partition, filtered by the runtime door
        /// subtype that matches the requested door type.
        /// </summary>
        public async Task<IEnumerable<DoorBase>> GetDoors(Guid tenantId, int customerId, int partitionId, DoorType doorType)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(tenantId);

                // The query is not run yet; each branch below adds its type filter to it, so one
                // database query runs per call.
                var allDoors = db.AllDoors.FilterSoftDeleted().Where(a => a.CustomerId == customerId && a.ParentPanel.PartitionId == partitionId);

                // All and Any both return every door, with no subtype filter.
                if (doorType == DoorType.All || doorType == DoorType.Any)
                {
                    return await allDoors.ToListAsync();
                }
                else if (doorType == DoorType.Managed)
                {
                    return await allDoors.Where(t => t is Door).ToListAsync();
                }
                else if (doorType == DoorType.Schlage)
                {
                    return await allDoors.Where(t => t is SchlageLock).ToListAsync();
                }
                else if (doorType == DoorType.Monitored)
                {
                    return await allDoors.Where(t => t is MonitoredDoor).ToListAsync();
                }
                else if (doorType == DoorType.Virtual)
                {
                    return await allDoors.Where(t => t is UnmanagedDoor).ToListAsync();
                }
                // Any other door type value falls back to returning every door, as All does.
                return await allDoors.ToListAsync();
            }
        }
        #endregion

        /// <summary>
        /// Returns users whose area position is the given area and has not expired, limited to
        /// users linked to the partition.
        /// </summary>
        public async Task<IEnumerable<User>> GetUsersInArea(Guid tenantId, int customerId, int partitionId, int areaId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(tenantId);
                // The current time is read once, so every position is compared against the same
                // instant; a null ExpiresOn counts as never expiring.
                var utcNow = _timeProvider.UtcNow();

                return await db.APBUserPosition.Where(a => a.AreaId == areaId && (a.ExpiresOn == null || a.ExpiresOn > utcNow)).Select(a => a.User).Where(a => a.Partitions.Any(b => b.PartitionId == partitionId)).ToListAsync();
            }
        }
        /// <summary>
        /// Non-deleted users with their cards, who are in the given access privilege group and
        /// linked to the partition.
        /// </summary>
        public async Task<IEnumerable<User>> GetUsersInAPG(Guid tenantId, int customerId, int partitionId, int apgId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(tenantId);

                return await db.Users.FilterSoftDeleted().Include(a => a.Cards).Where(a => a.AccessPrivillegeGroups.Any(c => c.AccessPrivilegeGroupId == apgId) && a.Partitions.Any(b => b.PartitionId == partitionId)).ToListAsync();
            }
        }

        /// <summary>
        /// The complement within the partition: non-deleted users, with cards, who lack that group,
        /// including users who belong to no group at all.
        /// </summary>
        public async Task<IEnumerable<User>> GetUsersNotInAPG(Guid tenantId, int customerId, int partitionId, int apgId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(tenantId);

                return await db.Users.FilterSoftDeleted().Include(a => a.Cards).Where(a => !a.AccessPrivillegeGroups.Any(c => c.AccessPrivilegeGroupId == apgId) && a.Partitions.Any(b => b.PartitionId == partitionId)).ToListAsync();
            }
        }

        /// <summary>
        /// All non-deleted users linked to the partition, each with cards loaded.
        /// </summary>
        public async Task<IEnumerable<User>> GetUsers(Guid tenantId, int customerId, int partitionId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(tenantId);

                return await db.Users.FilterSoftDeleted().Include(a => a.Cards).Where(a => a.Partitions.Any(b => b.PartitionId == partitionId)).ToListAsync();
            }
        }

        /// <summary>
        /// Non-deleted areas of one site, also checked against the partition.
        /// </summary>
        public async Task<IEnumerable<Area>> GetAreas(Guid tenantId, int customerId, int partitionId, int siteId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(tenantId);

                return await db.Areas.FilterSoftDeleted().Where(a => a.SiteId == siteId && a.PartitionId == partitionId).ToListAsync();
            }
        }

        /// <summary>
        /// Returns the first camera linked to the door, or null when none is linked.
        /// </summary>
        public async Task<Camera> GetCameraForDoor(Guid tenantId, int customerId, int partitionId, int doorId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await dbLocator.LocateDatabase(tenantId);

                // The door id may match either the managed-door column or the monitored-door
                // column, and each match is checked against its own door's panel partition.
                return await db.CameraAssociations.Where(a => (a.DoorId == doorId && a.Door.ParentPanel.PartitionId == partitionId) || (a.MonitoredDoorId == doorId && a.MonitoredDoor.ParentPanel.PartitionId == partitionId)).Select(a => a.Camera).FirstOrDefaultAsync();
            }
        }
    }
}
