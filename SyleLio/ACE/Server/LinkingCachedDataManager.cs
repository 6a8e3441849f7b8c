/*
 * Caches automation data per tenant. Executable action plans are loaded through the data manager,
 * decrypted when salted, parsed and stored under the plan id. Trigger lists for each device or
 * event kind are loaded the same way and stored under keys built from the event's location and
 * state. Every read follows one pattern: build a key, return the cached value if it is non-null,
 * otherwise query, store and return. Plans use the injected tenant cache client, while each
 * trigger kind has a client of its own. Apart from any expiry those clients apply, entries are
 * dropped only by ClearById or the ClearAll methods.
 */
using ProtectorNet.Linking;
using ProtectorNet.Linking.Triggers;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.Db;
using ProtectorNet.ACE.Parsers;
using ProtectorNet.Lang;
using ProtectorNet.Security;
using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using ProtectorNet.CacheTools;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.DateHelpers;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Auth.Abstract;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Triggers;
using ProtectorNet.Alarm.Abstract.Triggers;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.NCE;

namespace ProtectorNet.ACE.Server
{
    /// <summary>
    /// Holds the two sub-managers built in the constructor and exposes them through properties that
    /// only this class can reassign.
    /// </summary>
    public class LinkingCachedDataManager : ILinkingCachedDataManager
    {
        public IActionPlanCachedDataManger ActionPlans { get; private set; }
        public IActionTriggerCachedDataManager Triggers { get; private set; }

        /// <summary>
        /// Both sub-managers receive the same data manager. The service provider is used only for
        /// parser creation, and the time provider only for the trigger caches' clients.
        /// </summary>
        public LinkingCachedDataManager(ILinkingDataManager dataManager, ITenantCacheClient cacheClient, IServiceProvider serviceProvider, ITimeProvider timeProvider, ITenantDatabaseLocator databaseLocator)
        {
            ActionPlans = new ActionPlanCachedDataManager(dataManager, cacheClient, serviceProvider);
            Triggers = new ActionTriggerCachedDataManager(dataManager, timeProvider, databaseLocator);
        }

        /// <summary>
        /// Read-through cache of parsed action plans, keyed per tenant by plan id only.
        /// </summary>
        public class ActionPlanCachedDataManager : IActionPlanCachedDataManger
        {
            private readonly ILinkingDataManager _dataManager;
            private readonly IServiceProvider _serviceProvider;
            private readonly ITenantCacheClient _cacheClient;
            private readonly TimeSpan cacheDuraction = TimeSpan.FromDays(2);
            public ActionPlanCachedDataManager(ILinkingDataManager dataManager, ITenantCacheClient cacheClient, IServiceProvider serviceProvider)
            {
                _dataManager = dataManager;
                _cacheClient = cacheClient;
                _serviceProvider = serviceProvider;
            }
            /// <summary>
            /// Leaves every dependency null, so FindById and ClearById on such an instance would
            /// throw NullReferenceException.
            /// </summary>
            public ActionPlanCachedDataManager()
            {

            }
            /// <summary>
            /// customerId plays no part in the key, so it drops the same entry that
            /// FindById(tenantId, id) stores.
            /// </summary>
            public void ClearById(Guid tenantId, int customerId, int id)
            {
                // Must stay identical to the key format in FindById, or the clear would miss the
                // cached plan.
                string cacheId = $"LCM:::AP:::{id}";
                _cacheClient.Remove(tenantId, cacheId);
            }
            /// <summary>
            /// Returns the cached plan if present, otherwise loads, decrypts, parses and caches it.
            /// Returns null when no plan with that id exists, and throws
            /// FailedToGetActionPlanException when a found plan cannot be prepared.
            /// </summary>
            public async Task<IExecutableActionPlan> FindById(Guid tenantId, int id)
            {
                string cacheId = $"LCM:::AP:::{id}";
                IExecutableActionPlan existing = _cacheClient.Get<IExecutableActionPlan>(tenantId, cacheId);
                // Any non-null cached value is returned without checking the database again.
                if (existing != null)
                    return existing;
                // A missing plan returns null without writing a cache entry, so every later call
                // for that id queries again.
                ActionPlan result = await _dataManager.FindActionPlan(tenantId, id);
                if (result != null)
                {
                    // Everything that can fail on a found plan sits in this block. Nothing is
                    // cached unless parsing succeeds, so a failing plan is retried in full on the
                    // next call.
                    try
                    {
                        // Null or empty Contents counts as "no actions" and becomes the inner
                        // exception of the wrapped failure.
                        if (string.IsNullOrEmpty(result.Contents))
                            throw new InvalidOperationException(LinkingMessages.NoActionsDefined);
                        // The customer is fetched even for unsalted plans, although only the
                        // decryption branch reads it.
                        Customer customer = await _dataManager.FindCustomer(tenantId, result.CustomerId);
                        // A Salt of zero means Contents is used as stored. Any other value
                        // decrypts Contents in place, so the parser receives plain text. The key
                        // is the customer's AKey bytes read as ASCII text, and the salt is passed
                        // as its decimal string, so Salt 1234 becomes "1234".
                        if (result.Salt != 0)
                            result.Contents = RijndaelEncrypter.Decrypt(result.Contents, System.Text.Encoding.ASCII.GetString(customer.AKey), result.Salt.ToString());

                        // Creates a new parser on each cache miss. Its constructor arguments are
                        // resolved from the service provider.
                        JsonActionPlanParser parser = ActivatorUtilities.CreateInstance<JsonActionPlanParser>(_serviceProvider);
                        IExecutableActionPlan formattedPlan = parser.Parse(result);
                        // The parsed plan, not the raw entity, is what gets cached and what later
                        // hits return.
                        _cacheClient.Set(tenantId, cacheId, formattedPlan);
                        return formattedPlan;
                    }
                    catch (Exception ex)
                    {
                        throw new FailedToGetActionPlanException(result, ex);
                    }
                }
                // Reached only when the data manager found no plan.
                return null;
            }
        }

        /// <summary>
        /// Read-through caches of trigger lists, one cache client per trigger kind. A ClearAll
        /// method flushes one kind for one tenant without touching the others.
        /// </summary>
        public class ActionTriggerCachedDataManager : IActionTriggerCachedDataManager
        {
            private readonly ILinkingDataManager _dataManager;
            /// <summary>
            /// Each field gets its own TenantCacheClient in the constructor rather than the
            /// injected one. Flushing one of them leaves every other kind and the action-plan cache
            /// intact.
            /// </summary>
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
            private readonly ITenantCacheClient cameraIntegratorCacheManager;
            private readonly ITenantCacheClient cameraCacheManager;
            private readonly ITenantCacheClient webCacheManager;
            private readonly ITenantCacheClient alertCacheManager;
            private readonly ITenantDatabaseLocator _databaseLocator;
            private readonly TimeSpan cacheDuraction = TimeSpan.FromDays(30);

            /// <summary>
            /// Creates a fresh client for each trigger kind from the same time provider. Only the
            /// data manager and database locator are shared with the outside.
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
                cameraIntegratorCacheManager = new TenantCacheClient(timeProvider);
                cameraCacheManager = new TenantCacheClient(timeProvider);
                webCacheManager = new TenantCacheClient(timeProvider);
                alertCacheManager = new TenantCacheClient(timeProvider);
                _databaseLocator = databaseLocator;
            }
            /// <summary>
            /// Each ClearAll call empties the whole cache for one kind and one tenant. Use it after
            /// triggers of that kind change, since individual keys cannot be removed here.
            /// </summary>
            public void ClearAllUserDb(Guid tenantId) => userDbCacheManager.FlushAll(tenantId);
            public void ClearAllPanel(Guid tenantId) => panelCacheManager.FlushAll(tenantId);
            public void ClearAllReader(Guid tenantId) => readerCacheManager.FlushAll(tenantId);
            public void ClearAllDoor(Guid tenantId) => doorCacheManager.FlushAll(tenantId);
            public void ClearAllFloor(Guid tenantId) => floorCacheManager.FlushAll(tenantId);
            public void ClearAllInput(Guid tenantId) => inputCacheManager.FlushAll(tenantId);
            public void ClearAllOutput(Guid tenantId) => outputCacheManager.FlushAll(tenantId);
            public void ClearAllLogin(Guid tenantId) => loginCacheManager.FlushAll(tenantId);
            public void ClearAllAlarmPanel(Guid tenantId) => alarmPanelCacheManager.FlushAll(tenantId);
            public void ClearAllAlarmPartition(Guid tenantId) => alarmPartitionCacheManager.FlushAll(tenantId);
            public void ClearAllAlarmZone(Guid tenantId) => alarmZoneCacheManager.FlushAll(tenantId);
            public void ClearAllCameraIntegrator(Guid tenantId) => cameraIntegratorCacheManager.FlushAll(tenantId);
            public void ClearAllCamera(Guid tenantId) => cameraCacheManager.FlushAll(tenantId);
            public void ClearAllWeb(Guid tenantId) => webCacheManager.FlushAll(tenantId);
            public void ClearAllAlert(Guid tenantId) => alertCacheManager.FlushAll(tenantId);
            /// <summary>
            /// Takes the tenant and location from the panel session. The state value appears in the
            /// key, but the query does not use it.
            /// </summary>
            public async Task<IEnumerable<ActionPlanTrigger>> PanelAction(IPanelSession session, PanelTriggers state)
            {
                Guid tenantId = session.TenantId;
                // For partition 2, site 5, panel 7 and state Online, the key is
                // "LCM:::APT:::2:::5:::7:::Panel:::Online". Each state therefore caches its own
                // copy of the same query result.
                string cacheId = $"LCM:::APT:::{session.PartitionId}:::{session.SiteId}:::{session.PanelId}:::Panel:::{state}";
                IEnumerable<ActionPlanTrigger> existing = panelCacheManager.Get<IEnumerable<ActionPlanTrigger>>(tenantId, cacheId);
                if (existing != null) return existing;
                // PanelId is cast to int for the query, while the key uses the session value as it
                // stands.
                IEnumerable<ActionPlanTrigger> result = await _dataManager.FindPanelTriggers(tenantId, session.PartitionId, session.SiteId, (int)session.PanelId);
                panelCacheManager.Set(tenantId, cacheId, result);
                return result;
            }
            /// <summary>
            /// Reader triggers are keyed down to the device. The state only separates cache entries
            /// and is not passed to the query.
            /// </summary>
            public async Task<IEnumerable<ActionPlanTrigger>> ReaderAction(Guid tenantId, int partitionId, int siteId, int panelId, int deviceId, ReaderTriggers state)
            {
                // For partition 1, site 3, panel 4, device 9, the key is
                // "LCM:::APT:::1:::3:::4:::9:::Reader:::{state}". The Door, Floor, Input and
                // Output keys differ only in the kind segment and the cache client they use.
                string cacheId = $"LCM:::APT:::{partitionId}:::{siteId}:::{panelId}:::{deviceId}:::Reader:::{state}";
                IEnumerable<ActionPlanTrigger> existing = readerCacheManager.Get<IEnumerable<ActionPlanTrigger>>(tenantId, cacheId);
                if (existing != null) return existing;
                IEnumerable<ActionPlanTrigger> result = await _dataManager.FindReaderTriggers(tenantId, partitionId, siteId, panelId, deviceId);
                readerCacheManager.Set(tenantId, cacheId, result);
                return result;
            }
            /// <summary>
            /// Follows the same read-through pattern as ReaderAction, using the door cache and the
            /// door trigger query.
            /// </summary>
            public async Task<IEnumerable<ActionPlanTrigger>> DoorAction(Guid tenantId, int partitionId, int siteId, int panelId, int deviceId, DoorTriggers state)
            {
                string cacheId = $"LCM:::APT:::{partitionId}:::{siteId}:::{panelId}:::{deviceId}:::Door:::{state}";
                IEnumerable<ActionPlanTrigger> existing = doorCacheManager.Get<IEnumerable<ActionPlanTrigger>>(tenantId, cacheId);
                if (existing != null) return existing;
                IEnumerable<ActionPlanTrigger> result = await _dataManager.FindDoorTriggers(tenantId, partitionId, siteId, panelId, deviceId);
                doorCacheManager.Set(tenantId, cacheId, result);
                return result;
            }
            /// <summary>
            /// Follows the same read-through pattern as ReaderAction, using the floor cache and the
            /// floor trigger query.
            /// </summary>
            public async Task<IEnumerable<ActionPlanTrigger>> FloorAction(Guid tenantId, int partitionId, int siteId, int panelId, int deviceId, FloorTriggers state)
            {
                string cacheId = $"LCM:::APT:::{partitionId}:::{siteId}:::{panelId}:::{deviceId}:::Floor:::{state}";
                IEnumerable<ActionPlanTrigger> existing = floorCacheManager.Get<IEnumerable<ActionPlanTrigger>>(tenantId, cacheId);
                if (existing != null) return existing;
                IEnumerable<ActionPlanTrigger> result = await _dataManager.FindFloorTriggers(tenantId, partitionId, siteId, panelId, deviceId);
                floorCacheManager.Set(tenantId, cacheId, result);
                return result;
            }
            /// <summary>
            /// Keyed by partition and state only. The query receives just the partition.
            /// </summary>
            public async Task<IEnumerable<ActionPlanTrigger>> UserDbAction(Guid tenantId, int partitionId, UserDbTriggers state)
            {
                string cacheId = $"LCM:::APT:::{partitionId}:::DBUser:::{state}";
                IEnumerable<ActionPlanTrigger> existing = userDbCacheManager.Get<IEnumerable<ActionPlanTrigger>>(tenantId, cacheId);
                if (existing != null) return existing;
                IEnumerable<ActionPlanTrigger> result = await _dataManager.FindUserDbTriggers(tenantId, partitionId);
                userDbCacheManager.Set(tenantId, cacheId, result);
                return result;
            }
            /// <summary>
            /// Follows the same read-through pattern as ReaderAction, using the input cache and the
            /// input trigger query.
            /// </summary>
            public async Task<IEnumerable<ActionPlanTrigger>> InputAction(Guid tenantId, int partitionId, int siteId, int panelId, int deviceId, InputTriggers state)
            {
                string cacheId = $"LCM:::APT:::{partitionId}:::{siteId}:::{panelId}:::{deviceId}:::Input:::{state}";
                IEnumerable<ActionPlanTrigger> existing = inputCacheManager.Get<IEnumerable<ActionPlanTrigger>>(tenantId, cacheId);
                if (existing != null) return existing;
                IEnumerable<ActionPlanTrigger> result = await _dataManager.FindInputTriggers(tenantId, partitionId, siteId, panelId, deviceId);
                inputCacheManager.Set(tenantId, cacheId, result);
                return result;
            }
            /// <summary>
            /// Follows the same read-through pattern as ReaderAction, using the output cache and
            /// the output trigger query.
            /// </summary>
            public async Task<IEnumerable<ActionPlanTrigger>> OutputAction(Guid tenantId, int partitionId, int siteId, int panelId, int deviceId, OutputTriggers state)
            {
                string cacheId = $"LCM:::APT:::{partitionId}:::{siteId}:::{panelId}:::{deviceId}:::Output:::{state}";
                IEnumerable<ActionPlanTrigger> existing = outputCacheManager.Get<IEnumerable<ActionPlanTrigger>>(tenantId, cacheId);
                if (existing != null) return existing;
                IEnumerable<ActionPlanTrigger> result = await _dataManager.FindOutputTriggers(tenantId, partitionId, siteId, panelId, deviceId);
                outputCacheManager.Set(tenantId, cacheId, result);
                return result;
            }
            /// <summary>
            /// Login triggers are cached per administrator and state. The lookup depends on the
            /// administrator's partitions and SystemAdmin flag, so changes to either are not seen
            /// until ClearAllLogin runs.
            /// </summary>
            public async Task<IEnumerable<ActionPlanTrigger>> LoginAction(Guid tenantId, Administrator administrator, LoginTriggers state)
            {
                // The key uses a two-colon separator before the state. This matters only if code
                // elsewhere must rebuild the key.
                string cacheId = $"LCM:::LOGIN:::{administrator.Id}::{state}";
                IEnumerable<ActionPlanTrigger> existing = loginCacheManager.Get<IEnumerable<ActionPlanTrigger>>(tenantId, cacheId);
                if (existing != null) return existing;
                // A database context is opened only on a cache miss and is disposed when the block
                // exits, including when the lookup throws.
                using (MainDatabaseContext db = await _databaseLocator.LocateDatabase(tenantId))
                {
                    // The partitions are read through the tenant's context and then passed to the
                    // trigger query along with the SystemAdmin flag.
                    System.Collections.Generic.List<int> partitions = await administrator.GetPartitions(db);
                    IEnumerable<ActionPlanTrigger> result = await _dataManager.FindLoginTriggers(tenantId, administrator.SystemAdmin, partitions);
                    loginCacheManager.Set(tenantId, cacheId, result);
                    return result;
                }
            }
            /// <summary>
            /// The parameters take alarmPanelId before siteId, but the key and the query both put
            /// siteId first. Callers must pass the arguments in the declared order.
            /// </summary>
            public async Task<IEnumerable<ActionPlanTrigger>> AlarmPanelAction(Guid tenantId, int partitionId, int alarmPanelId, int siteId, AlarmPanelTriggers state)
            {
                string cacheId = $"LCM:::APT:::{partitionId}:::{siteId}:::{alarmPanelId}:::AlarmPanel:::{state}";
                IEnumerable<ActionPlanTrigger> existing = alarmPanelCacheManager.Get<IEnumerable<ActionPlanTrigger>>(tenantId, cacheId);
                if (existing != null) return existing;
                IEnumerable<ActionPlanTrigger> result = await _dataManager.FindAlarmPanelTriggers(tenantId, partitionId, siteId, alarmPanelId);
                alarmPanelCacheManager.Set(tenantId, cacheId, result);
                return result;
            }
            /// <summary>
            /// Follows the same pattern as AlarmPanelAction, with the partition id of the alarm
            /// system in place of the panel id.
            /// </summary>
            public async Task<IEnumerable<ActionPlanTrigger>> AlarmPartitionAction(Guid tenantId, int partitionId, int alarmPartitionId, int siteId, AlarmPartitionTriggers state)
            {
                string cacheId = $"LCM:::APT:::{partitionId}:::{siteId}:::{alarmPartitionId}:::AlarmPartition:::{state}";
                IEnumerable<ActionPlanTrigger> existing = alarmPartitionCacheManager.Get<IEnumerable<ActionPlanTrigger>>(tenantId, cacheId);
                if (existing != null) return existing;
                IEnumerable<ActionPlanTrigger> result = await _dataManager.FindAlarmPartitionTriggers(tenantId, partitionId, siteId, alarmPartitionId);
                alarmPartitionCacheManager.Set(tenantId, cacheId, result);
                return result;
            }
            /// <summary>
            /// Follows the same pattern as AlarmPanelAction, keyed by alarm zone.
            /// </summary>
            public async Task<IEnumerable<ActionPlanTrigger>> AlarmZoneAction(Guid tenantId, int partitionId, int alarmZoneId, int siteId, AlarmZoneTriggers state)
            {
                string cacheId = $"LCM:::APT:::{partitionId}:::{siteId}:::{alarmZoneId}:::AlarmZone:::{state}";
                IEnumerable<ActionPlanTrigger> existing = alarmZoneCacheManager.Get<IEnumerable<ActionPlanTrigger>>(tenantId, cacheId);
                if (existing != null) return existing;
                IEnumerable<ActionPlanTrigger> result = await _dataManager.FindAlarmZoneTriggers(tenantId, partitionId, siteId, alarmZoneId);
                alarmZoneCacheManager.Set(tenantId, cacheId, result);
                return result;
            }
            /// <summary>
            /// cameraIntegratorId and state only separate cache entries. The query returns all
            /// camera-integrator triggers in the partition.
            /// </summary>
            public async Task<IEnumerable<ActionPlanTrigger>> CameraIntegratorAction(Guid tenantId, int partitionId, int cameraIntegratorId, CameraIntegratorTriggers state)
            {
                string cacheId = $"LCM:::APT:::{partitionId}:::{cameraIntegratorId}:::CameraIntegrator:::{state}";
                IEnumerable<ActionPlanTrigger> existing = cameraIntegratorCacheManager.Get<IEnumerable<ActionPlanTrigger>>(tenantId, cacheId);
                if (existing != null) return existing;
                IEnumerable<ActionPlanTrigger> result = await _dataManager.FindCameraIntegratorTriggers(tenantId, partitionId);
                cameraIntegratorCacheManager.Set(tenantId, cacheId, result);
                return result;
            }
            /// <summary>
            /// As with the integrator, cameraId only separates cache entries, and the query covers
            /// the whole partition.
            /// </summary>
            public async Task<IEnumerable<ActionPlanTrigger>> CameraAction(Guid tenantId, int partitionId, int cameraId, CameraTriggers state)
            {
                string cacheId = $"LCM:::APT:::{partitionId}:::{cameraId}:::Camera:::{state}";
                IEnumerable<ActionPlanTrigger> existing = cameraCacheManager.Get<IEnumerable<ActionPlanTrigger>>(tenantId, cacheId);
                if (existing != null) return existing;
                IEnumerable<ActionPlanTrigger> result = await _dataManager.FindCameraTriggers(tenantId, partitionId);
                cameraCacheManager.Set(tenantId, cacheId, result);
                return result;
            }
            /// <summary>
            /// Intercom entries live in the camera cache under an "Intercom" segment.
            /// ClearAllCamera therefore also drops them, and no separate intercom flush exists.
            /// </summary>
            public async Task<IEnumerable<ActionPlanTrigger>> IntercomAction(Guid tenantId, int partitionId, int intercomId, IntercomTriggers state)
            {
                string cacheId = $"LCM:::APT:::{partitionId}:::{intercomId}:::Intercom:::{state}";
                IEnumerable<ActionPlanTrigger> existing = cameraCacheManager.Get<IEnumerable<ActionPlanTrigger>>(tenantId, cacheId);
                if (existing != null) return existing;
                IEnumerable<ActionPlanTrigger> result = await _dataManager.FindIntercomTriggers(tenantId, partitionId);
                cameraCacheManager.Set(tenantId, cacheId, result);
                return result;
            }
            /// <summary>
            /// Returns a single trigger rather than a list. It is the first enabled web trigger
            /// whose route matches, or null when none does.
            /// </summary>
            public async Task<ActionPlanTrigger> WebAction(Guid tenantId, string route, HttpRequestType requestType)
            {
                // A single key per tenant holds every web trigger, so any change to one of them
                // needs ClearAllWeb.
                string cacheId = "LCM::APT::Web";
                IEnumerable<ActionPlanTrigger> triggers = webCacheManager.Get<IEnumerable<ActionPlanTrigger>>(tenantId, cacheId);
                if (triggers == null)
                {
                    using (MainDatabaseContext db = await _databaseLocator.LocateDatabase(tenantId))
                    {
                        // Disabled triggers are filtered out before caching. Enabling one later
                        // has no effect until the web cache is flushed.
                        triggers = await db.ActionPlanTriggers.Where(e => !e.Disabled && e.TriggerType == ACETriggerType.Web).ToListAsync();
                        webCacheManager.Set(tenantId, cacheId, triggers);
                    }
                }
                // Routes match ignoring case, so "/Api/Open" matches a stored "/api/open". A
                // trigger with no WebMethod matches every request type. No ordering is applied, so
                // among several matches the winner follows the order in which the query returned
                // rows.
                return triggers.FirstOrDefault(e => e.WebRoute.ToLower() == route.ToLower() && (!e.WebMethod.HasValue || e.WebMethod.Value == requestType));
            }
            /// <summary>
            /// Keyed by partition and state. The query takes the partition only.
            /// </summary>
            public async Task<IEnumerable<ActionPlanTrigger>> AlertAction(Guid tenantId, int partitionId, AlertTriggers state)
            {
                string cacheId = $"LCM:::APT:::{partitionId}:::Alert:::{state}";
                IEnumerable<ActionPlanTrigger> existing = alertCacheManager.Get<IEnumerable<ActionPlanTrigger>>(tenantId, cacheId);
                if (existing != null) return existing;
                IEnumerable<ActionPlanTrigger> result = await _dataManager.FindAlertTriggers(tenantId, partitionId);
                alertCacheManager.Set(tenantId, cacheId, result);
                return result;
            }
            /// <summary>
            /// Alarm server entries are stored in the alarm-panel cache with a fixed "0" partition
            /// segment. ClearAllAlarmPanel therefore also flushes them.
            /// </summary>
            public async Task<IEnumerable<ActionPlanTrigger>> AlarmServerAction(Guid tenantId, int alarmServerId, AlarmServerTriggers state)
            {
                string cacheId = $"LCM:::APT:::0:::{alarmServerId}:::AlarmServer:::{state}";
                IEnumerable<ActionPlanTrigger> existing = alarmPanelCacheManager.Get<IEnumerable<ActionPlanTrigger>>(tenantId, cacheId);
                if (existing != null) return existing;
                IEnumerable<ActionPlanTrigger> result = await _dataManager.FindAlarmServerTriggers(tenantId, alarmServerId);
                alarmPanelCacheManager.Set(tenantId, cacheId, result);
                return result;
            }
        }
    }
}
