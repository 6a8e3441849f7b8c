/*
 * Serves linking data (executable action plans and the triggers that start them) through
 * tenant-scoped caches in front of ILinkingDataManager. Every lookup follows the same path: build
 * a string key, return the cached value if there is one, otherwise query the data manager, store
 * the result and return it. Action plans also go through decryption with the owning customer's key
 * and JSON parsing before they are cached, so the cache holds ready-to-run plans. Trigger lists
 * are split across one cache client per trigger kind, so each kind can be flushed for a tenant
 * without touching the others.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.Parsers;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Alarm.Abstract.Triggers;
using ProtectorNet.CacheTools;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.DateHelpers;
using ProtectorNet.Linking.Triggers;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Security;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

#nullable disable
namespace ProtectorNet.ACE.Server
{
    public class LinkingCachedDataManager : ILinkingCachedDataManager
    {

        #region Properties
        /// <summary>
        /// Shares the caller-supplied tenant cache client with the rest of the application, so
        /// ClearById on this object and entries set elsewhere under the same key affect each other.
        /// </summary>
        public IActionPlanCachedDataManger ActionPlans { get; private set; }
        /// <summary>
        /// Builds its own private cache instances rather than using the injected client, so trigger
        /// entries are isolated from the action plan cache.
        /// </summary>
        public IActionTriggerCachedDataManager Triggers { get; private set; }
        #endregion Properties

        #region Constructorts
        /// <summary>
        /// Splits the dependencies between the two nested managers: plans get the shared cache and
        /// the service provider for building parsers, while triggers get the time provider for
        /// their own caches and the database locator for resolving administrator partitions.
        /// </summary>
        public LinkingCachedDataManager(ILinkingDataManager dataManager, ITenantCacheClient cacheClient, IServiceProvider serviceProvider, ITimeProvider timeProvider, ITenantDatabaseLocator databaseLocator)
        {
            ActionPlans = new ActionPlanCachedDataManager(dataManager, cacheClient, serviceProvider);
            Triggers = new ActionTriggerCachedDataManager(dataManager, timeProvider, databaseLocator);
        }
        #endregion Constructorts

        #region Nested Classes
        public class ActionPlanCachedDataManager : IActionPlanCachedDataManger
        {
            #region Members
            private readonly TimeSpan cacheDuraction = TimeSpan.FromDays(2);
            private readonly ILinkingDataManager _dataManager;
            private readonly IServiceProvider _serviceProvider;
            private readonly ITenantCacheClient _cacheClient;
            #endregion Members
            #region Constructors

            public ActionPlanCachedDataManager(ILinkingDataManager dataManager, ITenantCacheClient cacheClient, IServiceProvider serviceProvider)
            {
                _dataManager = dataManager;
                _cacheClient = cacheClient;
                _serviceProvider = serviceProvider;
            }

            /// <summary>
            /// Leaves every dependency unset, so only the other constructor yields an instance
            /// whose methods can reach the cache or data manager.
            /// </summary>
            public ActionPlanCachedDataManager()
            {

            }

            #endregion Constructors

            #region Methods

            /// <summary>
            /// Removes one cached plan so the next FindById reloads it from the data manager. The
            /// key format must match FindById exactly, for example id 42 gives "LCM:::AP:::42". The
            /// customerId argument takes no part in the key.
            /// </summary>
            public void ClearById(Guid tenantId, int customerId, int id)
            {
                string cachedId = $"LCM:::AP:::{id}";
                _cacheClient.Remove(tenantId, cachedId);
            }

            /// <summary>
            /// Returns null when the plan doesn't exist, without caching anything. A plan that
            /// exists but cannot be prepared surfaces as FailedToGetActionPlanException carrying
            /// the raw record, never as a null.
            /// </summary>
            public async Task<IExecutableActionPlan> FindById(Guid tenantId, int id)
            {
                string cacheId = $"LCM:::AP:::{id}";

                var existing = _cacheClient.Get<IExecutableActionPlan>(tenantId, cacheId);
                // A cache hit skips decryption and parsing entirely, which is why the parsed plan
                // rather than the raw record is stored below.
                if (existing != null) return existing;

                var result = await _dataManager.FindActionPlan(tenantId, id);
                if (result == null) return null;

                // Any failure from here on (empty contents, a missing customer, a bad key or salt,
                // or a parse error) is wrapped with the loaded record so the caller can tell which
                // plan failed.
                try
                {
                    if (string.IsNullOrEmpty(result.Contents)) throw new InvalidOperationException(Lang.LinkingMessages.NoActionsDefined);

                    var customer = await _dataManager.FindCustomer(tenantId, result.CustomerId);

                    // A salt of zero marks stored contents as plain text. Otherwise the customer's
                    // AKey bytes, read as ASCII, act as the password and the salt's decimal text
                    // (for example 1234 becomes "1234") as the salt. The decrypted text replaces
                    // Contents on the record before parsing.
                    if (result.Salt != 0) result.Contents = RijndaelEncrypter.Decrypt(result.Contents, Encoding.ASCII.GetString(customer.AKey), result.Salt.ToString());

                    // Creating the parser through ActivatorUtilities lets its constructor
                    // dependencies come from the service provider, while the parser itself is not
                    // a registered service.
                    var parser = ActivatorUtilities.CreateInstance<JsonActionPlanParser>(_serviceProvider);
                    var formattedPlan = parser.Parse(result);

                    // Only reached after a successful parse, so a plan that failed to decrypt or
                    // parse is never cached and is retried on the next call.
                    _cacheClient.Set(tenantId, cacheId, formattedPlan);

                    return formattedPlan;
                }
                catch (Exception ex)
                {
                    throw new FailedToGetActionPlanException(result, ex);
                }
            }

            #endregion Methods
        }

        /// <summary>
        /// Each trigger kind uses a key prefixed "LCM:::APT:::" followed by its own identifiers.
        /// Because every kind has its own cache instance, keys with the same shape in different
        /// kinds (the three alarm methods, for example) cannot collide.
        /// </summary>
        public class ActionTriggerCachedDataManager : IActionTriggerCachedDataManager
        {
            #region Members
            private readonly TimeSpan cacheDuraction = TimeSpan.FromDays(30);
            private readonly ILinkingDataManager _dataManager;
            private readonly ITenantCacheClient doorCacheManager;
            private readonly ITenantCacheClient floorCacheManager;
            private readonly ITenantCacheClient inputCacheManager;
            private readonly ITenantCacheClient loginCacheManager;
            private readonly ITenantCacheClient outputCacheManager;
            private readonly ITenantCacheClient panelCacheManager;
            private readonly ITenantCacheClient readerCacheManager;
            private readonly ITenantCacheClient userDbCacheManager;
            private readonly ITenantCacheClient alarmPanelCacheManager;
            private readonly ITenantCacheClient alarmPartitionCacheManager;
            private readonly ITenantCacheClient alarmZoneCacheManager;
            private readonly ITenantDatabaseLocator _databaseLocator;
            #endregion Members

            #region Constructors
            /// <summary>
            /// Creates eleven independent TenantCacheClient instances that all share the same time
            /// provider. The instances are not shared with any other object, so flushing them only
            /// goes through the ClearAll methods below.
            /// </summary>
            public ActionTriggerCachedDataManager(ILinkingDataManager linkingDataManager, ITimeProvider timeProvider, ITenantDatabaseLocator databaseLocator)
            {
                _dataManager = linkingDataManager;
                readerCacheManager = new TenantCacheClient(timeProvider);
                doorCacheManager = new TenantCacheClient(timeProvider);
                floorCacheManager = new TenantCacheClient(timeProvider);
                inputCacheManager = new TenantCacheClient(timeProvider);
                outputCacheManager = new TenantCacheClient(timeProvider);
                panelCacheManager = new TenantCacheClient(timeProvider);
                userDbCacheManager = new TenantCacheClient(timeProvider);
                loginCacheManager = new TenantCacheClient(timeProvider);
                alarmPanelCacheManager = new TenantCacheClient(timeProvider);
                alarmPartitionCacheManager = new TenantCacheClient(timeProvider);
                alarmZoneCacheManager = new TenantCacheClient(timeProvider);
                _databaseLocator = databaseLocator;
            }
            #endregion Constructors

            #region Methods
            /// <summary>
            /// Each ClearAll method flushes every entry of one trigger kind for one tenant. Callers
            /// use them when that kind of trigger configuration changes, since cached lists are
            /// otherwise served as they were first loaded.
            /// </summary>
            public void ClearAllUserDb(Guid tenantId)
            {
                userDbCacheManager.FlushAll(tenantId);
            }
            public void ClearAllPanel(Guid tenantId)
            {
                panelCacheManager.FlushAll(tenantId);
            }
            public void ClearAllReader(Guid tenantId)
            {
                readerCacheManager.FlushAll(tenantId);
            }
            public void ClearAllDoor(Guid tenantId)
            {
                doorCacheManager.FlushAll(tenantId);
            }
            public void ClearAllFloor(Guid tenantId)
            {
                floorCacheManager.FlushAll(tenantId);
            }
            public void ClearAllInput(Guid tenantId)
            {
                inputCacheManager.FlushAll(tenantId);
            }
            public void ClearAllOutput(Guid tenantId)
            {
                outputCacheManager.FlushAll(tenantId);
            }
            public void ClearAllLogin(Guid tenantId)
            {
                loginCacheManager.FlushAll(tenantId);
            }
            public void ClearAllAlarmPanel(Guid tenantId)
            {
                alarmPanelCacheManager.FlushAll(tenantId);
            }
            public void ClearAllAlarmPartition(Guid tenantId)
            {
                alarmPartitionCacheManager.FlushAll(tenantId);
            }
            public void ClearAllAlarmZone(Guid tenantId)
            {
                alarmZoneCacheManager.FlushAll(tenantId);
            }

            /// <summary>
            /// Takes tenant and location from the panel session rather than from parameters. For
            /// partition 1, site 2 and panel 3 the key is "LCM:::APT:::1:::2:::3:::Panel:::"
            /// followed by the state name. PanelId is cast to int for the data manager query.
            /// </summary>
            public async Task<IEnumerable<ActionPlanTrigger>> PanelAction(IPanelSession session, PanelTriggers state)
            {
                var tenantId = session.TenantId;

                var cacheId = $"LCM:::APT:::{session.PartitionId}:::{session.SiteId}:::{session.PanelId}:::Panel:::{state}";

                var existing = panelCacheManager.Get<IEnumerable<ActionPlanTrigger>>(tenantId, cacheId);
                // Get returning null counts as a miss, so a null stored by an earlier query cannot
                // be told apart from a missing entry and leads to another query.
                if (existing != null) return existing;

                // The query is by location only, and the state appears only in the key, so each
                // state of the same panel holds its own cached copy of this result.
                var result = await _dataManager.FindPanelTriggers(tenantId, session.PartitionId, session.SiteId, (int)session.PanelId);

                panelCacheManager.Set(tenantId, cacheId, result);

                return result;
            }

            /// <summary>
            /// Keys by the full partition, site, panel and device path plus the state, for example
            /// "LCM:::APT:::1:::2:::3:::7:::Reader:::" and the state name for device 7.
            /// </summary>
            public async Task<IEnumerable<ActionPlanTrigger>> ReaderAction(Guid tenantId, int partitionId, int siteId, int panelId, int deviceId, ReaderTriggers state)
            {
                var cacheId = $"LCM:::APT:::{partitionId}:::{siteId}:::{panelId}:::{deviceId}:::Reader:::{state}";

                var existing = readerCacheManager.Get<IEnumerable<ActionPlanTrigger>>(tenantId, cacheId);
                if (existing != null) return existing;

                var result = await _dataManager.FindReaderTriggers(tenantId, partitionId, siteId, panelId, deviceId);

                readerCacheManager.Set(tenantId, cacheId, result);

                return result;
            }

            /// <summary>
            /// Follows the same pattern as ReaderAction, with "Door" in the key and its own cache,
            /// so door and reader entries for the same device number stay separate.
            /// </summary>
            public async Task<IEnumerable<ActionPlanTrigger>> DoorAction(Guid tenantId, int partitionId, int siteId, int panelId, int deviceId, DoorTriggers state)
            {
                var cacheId = $"LCM:::APT:::{partitionId}:::{siteId}:::{panelId}:::{deviceId}:::Door:::{state}";

                var existing = doorCacheManager.Get<IEnumerable<ActionPlanTrigger>>(tenantId, cacheId);
                if (existing != null) return existing;

                var result = await _dataManager.FindDoorTriggers(tenantId, partitionId, siteId, panelId, deviceId);

                doorCacheManager.Set(tenantId, cacheId, result);

                return result;
            }

            /// <summary>
            /// Follows the same keyed-by-device pattern, with floor triggers held in the floor
            /// cache.
            /// </summary>
            public async Task<IEnumerable<ActionPlanTrigger>> FloorAction(Guid tenantId, int partitionId, int siteId, int panelId, int deviceId, FloorTriggers state)
            {
                var cacheId = $"LCM:::APT:::{partitionId}:::{siteId}:::{panelId}:::{deviceId}:::Floor:::{state}";

                var existing = floorCacheManager.Get<IEnumerable<ActionPlanTrigger>>(tenantId, cacheId);
                if (existing != null) return existing;

                var result = await _dataManager.FindFloorTriggers(tenantId, partitionId, siteId, panelId, deviceId);

                floorCacheManager.Set(tenantId, cacheId, result);

                return result;
            }

            /// <summary>
            /// User database triggers are scoped only by partition, so the key has no site, panel
            /// or device part, for example "LCM:::APT:::5:::DBUser:::" and the state for partition
            /// 5.
            /// </summary>
            public async Task<IEnumerable<ActionPlanTrigger>> UserDbAction(Guid tenantId, int partitionId, UserDbTriggers state)
            {
                var cacheId = $"LCM:::APT:::{partitionId}:::DBUser:::{state}";

                var existing = userDbCacheManager.Get<IEnumerable<ActionPlanTrigger>>(tenantId, cacheId);
                if (existing != null) return existing;

                var result = await _dataManager.FindUserDbTriggers(tenantId, partitionId);

                userDbCacheManager.Set(tenantId, cacheId, result);

                return result;
            }

            /// <summary>
            /// Follows the same device-path pattern for input triggers.
            /// </summary>
            public async Task<IEnumerable<ActionPlanTrigger>> InputAction(Guid tenantId, int partitionId, int siteId, int panelId, int deviceId, InputTriggers state)
            {
                var cacheId = $"LCM:::APT:::{partitionId}:::{siteId}:::{panelId}:::{deviceId}:::Input:::{state}";

                var existing = inputCacheManager.Get<IEnumerable<ActionPlanTrigger>>(tenantId, cacheId);
                if (existing != null) return existing;

                var result = await _dataManager.FindInputTriggers(tenantId, partitionId, siteId, panelId, deviceId);

                inputCacheManager.Set(tenantId, cacheId, result);

                return result;
            }

            /// <summary>
            /// Follows the same device-path pattern for output triggers.
            /// </summary>
            public async Task<IEnumerable<ActionPlanTrigger>> OutputAction(Guid tenantId, int partitionId, int siteId, int panelId, int deviceId, OutputTriggers state)
            {
                var cacheId = $"LCM:::APT:::{partitionId}:::{siteId}:::{panelId}:::{deviceId}:::Output:::{state}";

                var existing = outputCacheManager.Get<IEnumerable<ActionPlanTrigger>>(tenantId, cacheId);
                if (existing != null) return existing;

                var result = await _dataManager.FindOutputTriggers(tenantId, partitionId, siteId, panelId, deviceId);

                outputCacheManager.Set(tenantId, cacheId, result);

                return result;
            }

            /// <summary>
            /// Keys only by administrator id and state, so the cached list reflects the
            /// administrator's partitions and SystemAdmin flag as they were at first lookup until
            /// ClearAllLogin runs for the tenant.
            /// </summary>
            public async Task<IEnumerable<ActionPlanTrigger>> LoginAction(Guid tenantId, Administrator administrator, LoginTriggers state)
            {
                var cacheId = $"LCM:::APT:::{administrator.Id}::{state}";

                var existing = loginCacheManager.Get<IEnumerable<ActionPlanTrigger>>(tenantId, cacheId);
                if (existing != null) return existing;

                // Partitions come from the tenant's own database, so the locator must resolve the
                // tenant before the data manager can filter triggers. This work runs only on a
                // cache miss.
                var db = await _databaseLocator.LocateDatabase(tenantId);
                var partitions = await administrator.GetPartitions(db);
                var result = await _dataManager.FindLoginTriggers(tenantId, administrator.SystemAdmin, partitions);

                loginCacheManager.Set(tenantId, cacheId, result);

                return result;
            }

            /// <summary>
            /// The key includes the alarm panel id, but the query is by partition only, so every
            /// alarm panel in a partition caches the same partition-wide list under its own entry.
            /// </summary>
            public async Task<IEnumerable<ActionPlanTrigger>> AlarmPanelAction(Guid tenantId, int partitionId, int alarmPanelId, AlarmPanelTriggers state)
            {
                var cacheId = $"LCM:::APT:::{partitionId}:::{alarmPanelId}:::{state}";

                var existing = alarmPanelCacheManager.Get<IEnumerable<ActionPlanTrigger>>(tenantId, cacheId);
                if (existing != null) return existing;

                var result = await _dataManager.FindAlarmPanelTriggers(tenantId, partitionId);

                alarmPanelCacheManager.Set(tenantId, cacheId, result);

                return result;
            }

            /// <summary>
            /// Mirrors AlarmPanelAction for alarm partitions, using a separate cache so the
            /// identical key shape does not collide with alarm panel entries.
            /// </summary>
            public async Task<IEnumerable<ActionPlanTrigger>> AlarmPartitionAction(Guid tenantId, int partitionId, int alarmPartitionId, AlarmPartitionTriggers state)
            {
                var cacheId = $"LCM:::APT:::{partitionId}:::{alarmPartitionId}:::{state}";

                var existing = alarmPartitionCacheManager.Get<IEnumerable<ActionPlanTrigger>>(tenantId, cacheId);
                if (existing != null) return existing;

                var result = await _dataManager.FindAlarmPartitionTriggers(tenantId, partitionId);

                alarmPartitionCacheManager.Set(tenantId, cacheId, result);

                return result;
            }

            /// <summary>
            /// Mirrors AlarmPanelAction for alarm zones, using the zone cache to keep keys of the
            /// same shape apart.
            /// </summary>
            public async Task<IEnumerable<ActionPlanTrigger>> AlarmZoneAction(Guid tenantId, int partitionId, int alarmZoneId, AlarmZoneTriggers state)
            {
                var cacheId = $"LCM:::APT:::{partitionId}:::{alarmZoneId}:::{state}";

                var existing = alarmZoneCacheManager.Get<IEnumerable<ActionPlanTrigger>>(tenantId, cacheId);
                if (existing != null) return existing;

                var result = await _dataManager.FindAlarmZoneTriggers(tenantId, partitionId);

                alarmZoneCacheManager.Set(tenantId, cacheId, result);

                return result;
            }

            #endregion Methods
        }
        #endregion Nested Classes
    }
}
