/*
 * Turns stored notifications into readable text and works out which device each one came from,
 * looking up display names by id. Each name lookup asks the cache first, keyed by tenant id and a
 * prefixed entity id. On a miss it opens a new dependency-injection scope, gets that tenant's
 * database through the locator and reads one value. Any value found is cached for
 * CACHE_IN_MINUTES. ApplySource fills the three source fields on a result, and the Handle methods
 * and the message builders in the other partial file call the same lookups to fill format
 * placeholders. ConvertToOldMessageSync is a blocking wrapper around ConvertToOld that keeps only
 * its Message.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.Notifications
{
    public partial class MessageGenerator
    {
        /// <summary>
        /// Every name lookup below keeps its result for this long. A device or user renamed in the
        /// database can therefore show its old name in messages for up to 15 minutes.
        /// </summary>
        private const int CACHE_IN_MINUTES = 15;

        /// <summary>
        /// Every Get and Set on this cache passes the tenant id together with the key, so a key
        /// text such as Door::5 is the same for all tenants and the tenant id keeps their entries
        /// apart.
        /// </summary>
        private readonly ITenantCacheClient _cacheManager;
        private readonly ILogger<MessageGenerator> _log;
        /// <summary>
        /// A scope factory is held instead of a database context. Each lookup builds its own scope
        /// from it and gets its database from that, so the generator carries no open context
        /// between calls.
        /// </summary>
        private readonly IServiceScopeFactory _serviceFactory;

        /// <summary>
        /// Only the cache, the logger and the scope factory are kept in fields. Every database
        /// access goes through a scope built from the factory when it is needed.
        /// </summary>
        public MessageGenerator(
            IServiceScopeFactory serviceFactory, ITimeProvider timeProvider,
            ILogger<MessageGenerator> log, ITenantCacheClient tenantCacheClient)
        {
            _cacheManager = tenantCacheClient;
            _serviceFactory = serviceFactory;
            _log = log;
        }

        /// <summary>
        /// Blocks the calling thread until the async conversion finishes. A failure inside
        /// ConvertToOld surfaces as an AggregateException from Wait. Returns null when no message
        /// could be built.
        /// </summary>
        public string ConvertToOldMessageSync(Guid tenantId, StoredNotification notification, string language = null)
        {
            // The optional language is passed on unchanged, so a null language reaches
            // ConvertToOld as null.
            var task = ConvertToOld(tenantId, notification, language);
            task.Wait();
            // A null task result gives null rather than a NullReferenceException. Otherwise only
            // the Message property goes back to the caller.
            return task.Result != null ? task.Result.Message : null;
        }

        /// <summary>
        /// Uses the action plan's name as the message text. ActionPlanNotification is read without
        /// a null check, so a notification with no action plan part throws NullReferenceException
        /// here rather than returning null.
        /// </summary>
        private async Task<string> HandleActionPlanState(Guid tenantId, StoredNotification notification)
        {
            return await WithActionPlanName(tenantId, notification.ActionPlanNotification.ActionPlanId);
        }

        /// <summary>
        /// Because of the null-conditional access, a notification with no message part also gives
        /// null instead of throwing, which differs from HandleActionPlanState.
        /// </summary>
        private async Task<string> HandleActionPlanMessage(Guid tenantId, StoredNotification notification)
        {
          // Returns the stored text as is, with no lookup or formatting. It may be null, and
          // ConvertToOld then drops the result.
          return notification.MessageNotification?.Message;
            
        }
        
        /// <summary>
        /// Sets SourceType, SourceId and SourceName from the first device part found, in this
        /// order: reader, door, action plan, floor, input, output, panel, alarm panel, alarm
        /// partition, alarm zone. If none is present the three fields stay unset. SourceName is
        /// null when the id is null or no row matches.
        /// </summary>
        private async Task ApplySource(Guid tenantId, StoredNotification notification, OldNotification result)
        {
            // The checks form one else-if chain, so the first part present wins. A notification
            // that carries both a reader and a door part is reported only as coming from the
            // reader, and its door is ignored.
            if (notification.ReaderNotification != null)
            {
                // nameof(Reader) gives the plain text Reader, which is what consumers of
                // SourceType receive.
                result.SourceType = nameof(Reader);

                // SourceId is assigned before the lookup, and the lookup then reads the id back
                // from result. Every branch follows this same order.
                result.SourceId = notification.ReaderNotification.ReaderId;
                result.SourceName = await WithReaderName(tenantId, result.SourceId);
            }
            else if (notification.DoorNotification != null)
            {
                result.SourceType = nameof(Door);

                result.SourceId = notification.DoorNotification.DoorId;
                // Door names are read from the AllDoors table by WithDoorName.
                result.SourceName = await WithDoorName(tenantId, result.SourceId);
            }
            else if (notification.ActionPlanNotification != null)
            {
                result.SourceType = nameof(ActionPlan);

                result.SourceId = notification.ActionPlanNotification.ActionPlanId;
                // Taking the action plan branch here means the source name and the text from
                // HandleActionPlanState come from the same cached lookup.
                result.SourceName = await WithActionPlanName(tenantId, result.SourceId);
            }
            else if (notification.FloorNotification != null)
            {
                result.SourceType = nameof(Floor);
                result.SourceId = notification.FloorNotification.FloorId;
                result.SourceName = await WithFloorName(tenantId, result.SourceId);
            }
            else if (notification.InputNotification != null)
            {
                // Input, Output and Panel use literal type names while the others use nameof.
                // Consumers compare against these strings, so renaming a class changes the value
                // only for the nameof cases.
                result.SourceType = "Input";
                result.SourceId = notification.InputNotification.InputId;
                // Input names come from the input configuration table, under the Input cache
                // prefix.
                result.SourceName = await WithInputName(tenantId, result.SourceId);
            }
            else if (notification.OutputNotification != null)
            {
                result.SourceType = "Output";
                result.SourceId = notification.OutputNotification.OutputId;
                // For outputs the name comes from the relay configuration table, and the cache key
                // uses the Relay prefix.
                result.SourceName = await WithOutputName(tenantId, result.SourceId);
            }
            else if (notification.PanelNotification != null)
            {
                result.SourceType = "Panel";
                result.SourceId = notification.PanelNotification.PanelId;
                result.SourceName = await WithPanelName(tenantId, result.SourceId);
            }
            else if (notification.AlarmPanelNotification != null)
            {
                // nameof on a qualified name yields only its last identifier, so SourceType
                // becomes AlarmPanel and not the full namespace path. The same applies to
                // AlarmPartition and AlarmZone below.
                result.SourceType = nameof(ProtectorNet.Db.Alarm.AlarmPanel);
                result.SourceId = notification.AlarmPanelNotification.AlarmPanelId;
                result.SourceName = await WithAlarmPanelName(tenantId, result.SourceId);
            }
            else if (notification.AlarmPartitionNotification != null)
            {
                result.SourceType = nameof(ProtectorNet.Db.Alarm.AlarmPartition);
                result.SourceId = notification.AlarmPartitionNotification.AlarmPartitionId;
                result.SourceName = await WithAlarmPartitionName(tenantId, result.SourceId);
            }
            else if (notification.AlarmZoneNotification != null)
            {
                result.SourceType = nameof(ProtectorNet.Db.Alarm.AlarmZone);
                result.SourceId = notification.AlarmZoneNotification.AlarmZoneId;
                result.SourceName = await WithAlarmZoneName(tenantId, result.SourceId);
            }
        }

        /// <summary>
        /// Every With...Name lookup follows the same pattern. A null id returns null without
        /// touching the cache or database. The per-tenant cache is checked first, and only a found
        /// name is stored. A missing row is never cached, so repeated events for a deleted device
        /// query the database each time.
        /// </summary>
        private async Task<string> WithAreaName(Guid tenantId, int? id)
        {
            // Returning before the cache is touched means a null id never creates a cache key such
            // as Area:: with nothing after it.
            if (id == null)
            {
                return null;
            }

            // The entity prefix keeps ids from different tables apart. Area 12 is stored under
            // Area::12, while door 12 is stored under Door::12.
            string cacheKey = $"Area::{id}";
            string existing = _cacheManager.Get<string>(tenantId, cacheKey);
            // A null from the cache counts as a miss. Since only non-null names are ever stored, a
            // cached entry can never look like a miss by mistake.
            if (existing != null)
            {
                return existing;
            }

            // A fresh scope per lookup gives each query its own tenant database context, which is
            // disposed when the scope ends. Nothing database-related outlives the call.
            using (IServiceScope scope = _serviceFactory.CreateScope())
            {
                ITenantDatabaseLocator locator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                // The database is located with the same tenant id that the cache uses, so a name
                // read here is cached for the tenant it belongs to.
                MainDatabaseContext db = await locator.LocateDatabase(tenantId);

                // Projecting to Name reads a single column. FirstOrDefaultAsync gives null when no
                // row matches, so a row whose Name is null looks the same as a missing row and is
                // not cached.
                string result = await db.Areas.Where(a => a.Id == id).Select(a => a.Name).FirstOrDefaultAsync();
                if (result == null)
                {
                    return null;
                }
                else
                {
                    // Storing only non-null names keeps the null-means-miss check above sound.
                    _cacheManager.Set(tenantId, cacheKey, result, TimeSpan.FromMinutes(CACHE_IN_MINUTES));
                    return result;
                }
            }
        }


        /// <summary>
        /// Follows the WithAreaName pattern over the Elevators table, under the Elevator prefix.
        /// </summary>
        private async Task<string> WithElevatorName(Guid tenantId, int? id)
        {
            if (id == null)
            {
                return null;
            }

            string cacheKey = $"Elevator::{id}";
            string existing = _cacheManager.Get<string>(tenantId, cacheKey);
            if (existing != null)
            {
                return existing;
            }

            using (IServiceScope scope = _serviceFactory.CreateScope())
            {
                ITenantDatabaseLocator locator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                MainDatabaseContext db = await locator.LocateDatabase(tenantId);

                string result = await db.Elevators.Where(a => a.Id == id).Select(a => a.Name).FirstOrDefaultAsync();
                if (result == null)
                {
                    return null;
                }
                else
                {
                    _cacheManager.Set(tenantId, cacheKey, result, TimeSpan.FromMinutes(CACHE_IN_MINUTES));
                    return result;
                }
            }
        }

        /// <summary>
        /// Follows the same pattern over the Panels table. The time-zone mode messages pass the raw
        /// panel id into the text as well, so the id still shows even when this returns null.
        /// </summary>
        private async Task<string> WithPanelName(Guid tenantId, int? id)
        {
            if (id == null)
            {
                return null;
            }

            string cacheKey = $"Panel::{id}";
            string existing = _cacheManager.Get<string>(tenantId, cacheKey);
            if (existing != null)
            {
                return existing;
            }

            using (IServiceScope scope = _serviceFactory.CreateScope())
            {
                ITenantDatabaseLocator locator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                MainDatabaseContext db = await locator.LocateDatabase(tenantId);

                string result = await db.Panels.Where(a => a.Id == id).Select(a => a.Name).FirstOrDefaultAsync();
                if (result == null)
                {
                    return null;
                }
                else
                {
                    _cacheManager.Set(tenantId, cacheKey, result, TimeSpan.FromMinutes(CACHE_IN_MINUTES));
                    return result;
                }
            }
        }

        /// <summary>
        /// Used by both ApplySource and HandleActionPlanState, so both read from one cache entry
        /// per action plan.
        /// </summary>
        private async Task<string> WithActionPlanName(Guid tenantId, int? id)
        {
            if (id == null)
            {
                return null;
            }

            string cacheKey = $"ActionPlan::{id}";
            string existing = _cacheManager.Get<string>(tenantId, cacheKey);
            if (existing != null)
            {
                return existing;
            }

            using (IServiceScope scope = _serviceFactory.CreateScope())
            {
                ITenantDatabaseLocator locator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                MainDatabaseContext db = await locator.LocateDatabase(tenantId);

                var result = await db.ActionPlans.Where(a => a.Id == id).Select(a => a.Name).FirstOrDefaultAsync();
                if (result == null)
                {
                    return null;
                }
                else
                {
                    _cacheManager.Set(tenantId, cacheKey, result, TimeSpan.FromMinutes(CACHE_IN_MINUTES));
                    return result;
                }
            }
        }

        /// <summary>
        /// Follows the shared pattern, reading names from AllDoors under the Door prefix. The
        /// man-trap message also reads door names through this method.
        /// </summary>
        private async Task<string> WithDoorName(Guid tenantId, int? id)
        {
            if (id == null)
            {
                return null;
            }

            string cacheKey = $"Door::{id}";
            string existing = _cacheManager.Get<string>(tenantId, cacheKey);
            if (existing != null)
            {
                return existing;
            }

            using (IServiceScope scope = _serviceFactory.CreateScope())
            {
                ITenantDatabaseLocator locator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                MainDatabaseContext db = await locator.LocateDatabase(tenantId);

                var result = await db.AllDoors.Where(a => a.Id == id).Select(a => a.Name).FirstOrDefaultAsync();
                if (result == null)
                {
                    return null;
                }
                else
                {
                    _cacheManager.Set(tenantId, cacheKey, result, TimeSpan.FromMinutes(CACHE_IN_MINUTES));
                    return result;
                }
            }
        }

        /// <summary>
        /// Follows the shared pattern over the Floors table, under the Floor prefix.
        /// </summary>
        private async Task<string> WithFloorName(Guid tenantId, int? id)
        {
            if (id == null)
            {
                return null;
            }

            string cacheKey = $"Floor::{id}";
            string existing = _cacheManager.Get<string>(tenantId, cacheKey);
            if (existing != null)
            {
                return existing;
            }

            using (IServiceScope scope = _serviceFactory.CreateScope())
            {
                ITenantDatabaseLocator locator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                MainDatabaseContext db = await locator.LocateDatabase(tenantId);

                var result = await db.Floors.Where(a => a.Id == id).Select(a => a.Name).FirstOrDefaultAsync();
                if (result == null)
                {
                    return null;
                }
                else
                {
                    _cacheManager.Set(tenantId, cacheKey, result, TimeSpan.FromMinutes(CACHE_IN_MINUTES));
                    return result;
                }
            }
        }

        /// <summary>
        /// The time-zone mode messages in the other partial file also use this lookup for the input
        /// placeholder.
        /// </summary>
        private async Task<string> WithInputName(Guid tenantId, int? id)
        {
            if (id == null)
            {
                return null;
            }

            string cacheKey = $"Input::{id}";
            string existing = _cacheManager.Get<string>(tenantId, cacheKey);
            if (existing != null)
            {
                return existing;
            }

            using (IServiceScope scope = _serviceFactory.CreateScope())
            {
                ITenantDatabaseLocator locator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                MainDatabaseContext db = await locator.LocateDatabase(tenantId);

                var result = await db.InputConfigurationItems.Where(a => a.Id == id).Select(a => a.Name).FirstOrDefaultAsync();
                if (result == null)
                {
                    return null;
                }
                else
                {
                    _cacheManager.Set(tenantId, cacheKey, result, TimeSpan.FromMinutes(CACHE_IN_MINUTES));
                    return result;
                }
            }
        }

        /// <summary>
        /// Follows the shared pattern. Output ids are looked up in RelayConfigurationItems.
        /// </summary>
        private async Task<string> WithOutputName(Guid tenantId, int? id)
        {
            if (id == null)
            {
                return null;
            }

            // The output name is read from the relay table, so its cache key uses the Relay prefix
            // rather than Output.
            string cacheKey = $"Relay::{id}";
            string existing = _cacheManager.Get<string>(tenantId, cacheKey);
            if (existing != null)
            {
                return existing;
            }

            using (IServiceScope scope = _serviceFactory.CreateScope())
            {
                ITenantDatabaseLocator locator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                MainDatabaseContext db = await locator.LocateDatabase(tenantId);

                var result = await db.RelayConfigurationItems.Where(a => a.Id == id).Select(a => a.Name).FirstOrDefaultAsync();
                if (result == null)
                {
                    return null;
                }
                else
                {
                    _cacheManager.Set(tenantId, cacheKey, result, TimeSpan.FromMinutes(CACHE_IN_MINUTES));
                    return result;
                }
            }
        }

        /// <summary>
        /// Reader is the first branch that ApplySource checks, so this is the lookup it tries
        /// first.
        /// </summary>
        private async Task<string> WithReaderName(Guid tenantId, int? id)
        {
            if (id == null)
            {
                return null;
            }

            string cacheKey = $"Reader::{id}";
            string existing = _cacheManager.Get<string>(tenantId, cacheKey);
            if (existing != null)
            {
                return existing;
            }

            using (IServiceScope scope = _serviceFactory.CreateScope())
            {
                ITenantDatabaseLocator locator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                MainDatabaseContext db = await locator.LocateDatabase(tenantId);

                var result = await db.Readers.Where(a => a.Id == id).Select(a => a.Name).FirstOrDefaultAsync();
                if (result == null)
                {
                    return null;
                }
                else
                {
                    _cacheManager.Set(tenantId, cacheKey, result, TimeSpan.FromMinutes(CACHE_IN_MINUTES));
                    return result;
                }
            }
        }

        /// <summary>
        /// Unlike the other lookups, this never returns null. A null id or a missing user both give
        /// the localized unknown-user text, so messages always have someone to name.
        /// </summary>
        private async Task<string> WithUserName(Guid tenantId, int? id)
        {
            // The fallback text is returned without being cached, so the next call with a real id
            // still goes to the cache and the database.
            if (id == null)
            {
                return Generic.UnknownUser;
            }

            // When a user is missing, the fallback below is not cached either. A user added later
            // is therefore found on the very next call and not after a delay.
            string cacheKey = $"User::{id}";
            string existing = _cacheManager.Get<string>(tenantId, cacheKey);
            if (existing != null)
            {
                return existing;
            }

            using (IServiceScope scope = _serviceFactory.CreateScope())
            {
                ITenantDatabaseLocator locator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                MainDatabaseContext db = await locator.LocateDatabase(tenantId);

                // First and last name are joined with one space. A user with an empty last name is
                // shown with a trailing space.
                var result = await db.Users.Where(a => a.Id == id).Select(a => a.FirstName + " " + a.LastName).FirstOrDefaultAsync();
                if (result == null)
                {
                    return Generic.UnknownUser;
                }
                else
                {
                    _cacheManager.Set(tenantId, cacheKey, result, TimeSpan.FromMinutes(CACHE_IN_MINUTES));
                    return result;
                }
            }
        }

        /// <param name="id">PK of Card Entity</param>
        private async Task<string> WithCardNumber(Guid tenantId, int? id)
        {
            if (id == null)
            {
                return null;
            }

            // For example, card row 40 is cached under Card::40, whatever its display name is.
            string cacheKey = $"Card::{id}";
            string existing = _cacheManager.Get<string>(tenantId, cacheKey);
            if (existing != null)
            {
                return existing;
            }

            using (IServiceScope scope = _serviceFactory.CreateScope())
            {
                ITenantDatabaseLocator locator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                MainDatabaseContext db = await locator.LocateDatabase(tenantId);

                // The whole card row is loaded because both DisplayName and CredentialType are
                // needed.
                var result = await db.Cards.Where(a => a.Id == id).Select(a => a).FirstOrDefaultAsync();
                if (result == null)
                {
                    return null;
                }

                // The display name is the default text, and one credential type overrides it
                // below.
                string cardValue = result.DisplayName;

                // For STIDGreen cards, the fixed name replaces the display name before caching.
                // The cache therefore holds the text that is shown, not the stored display name.
                if (result.CredentialType == CredentialType.STIDGreen) cardValue = DefaultNames.STID_Green_Name;
                // Unlike the other lookups, this stores a value whenever the card row exists, even
                // when DisplayName is null. A null stored that way reads back as a miss, so such a
                // card is queried again on each call.
                _cacheManager.Set(tenantId, cacheKey, cardValue, TimeSpan.FromMinutes(CACHE_IN_MINUTES));
                return cardValue;
            }
        }
 
        /// <summary>
        /// Follows the shared pattern over the AlarmPanels table, under the AlarmPanel prefix.
        /// </summary>
        private async Task<string> WithAlarmPanelName(Guid tenantId, int? id)
        {
            if (id == null)
            {
                return null;
            }

            string cacheKey = $"AlarmPanel::{id}";
            string existing = _cacheManager.Get<string>(tenantId, cacheKey);
            if (existing != null)
            {
                return existing;
            }

            using (IServiceScope scope = _serviceFactory.CreateScope())
            {
                ITenantDatabaseLocator locator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                MainDatabaseContext db = await locator.LocateDatabase(tenantId);

                // SingleOrDefaultAsync throws if more than one alarm panel has this id. The other
                // lookups use FirstOrDefaultAsync and take the first match instead.
                var result = await db.AlarmPanels.Where(a => a.Id == id).Select(a => a.Name).SingleOrDefaultAsync();
                if (result == null)
                {
                    return null;
                }
                else
                {
                    _cacheManager.Set(tenantId, cacheKey, result, TimeSpan.FromMinutes(CACHE_IN_MINUTES));
                    return result;
                }
            }
        }

        /// <summary>
        /// The partition messages in the other partial file pass
        /// AlarmPartitionNotification?.AlarmPartitionId. With no partition part the name is null,
        /// and string.Format renders that as an empty string, not as an exception.
        /// </summary>
        private async Task<string> WithAlarmPartitionName(Guid tenantId, int? id)
        {
            if (id == null)
            {
                return null;
            }

            string cacheKey = $"AlarmPartition::{id}";
            string existing = _cacheManager.Get<string>(tenantId, cacheKey);
            if (existing != null)
            {
                return existing;
            }

            using (IServiceScope scope = _serviceFactory.CreateScope())
            {
                ITenantDatabaseLocator locator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                MainDatabaseContext db = await locator.LocateDatabase(tenantId);

                var result = await db.AlarmPartitions.Where(a => a.Id == id).Select(a => a.Name).FirstOrDefaultAsync();
                if (result == null)
                {
                    return null;
                }
                else
                {
                    _cacheManager.Set(tenantId, cacheKey, result, TimeSpan.FromMinutes(CACHE_IN_MINUTES));
                    return result;
                }
            }
        }

        /// <summary>
        /// Follows the shared pattern over the AlarmZones table, under the AlarmZone prefix. It is
        /// the last branch that ApplySource checks.
        /// </summary>
        private async Task<string> WithAlarmZoneName(Guid tenantId, int? id)
        {
            if (id == null)
            {
                return null;
            }

            string cacheKey = $"AlarmZone::{id}";
            string existing = _cacheManager.Get<string>(tenantId, cacheKey);
            if (existing != null)
            {
                return existing;
            }

            using (IServiceScope scope = _serviceFactory.CreateScope())
            {
                ITenantDatabaseLocator locator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                MainDatabaseContext db = await locator.LocateDatabase(tenantId);

                var result = await db.AlarmZones.Where(a => a.Id == id).Select(a => a.Name).FirstOrDefaultAsync();
                if (result == null)
                {
                    return null;
                }
                else
                {
                    _cacheManager.Set(tenantId, cacheKey, result, TimeSpan.FromMinutes(CACHE_IN_MINUTES));
                    return result;
                }
            }
        }

        /// <summary>
        /// Chooses between two localized texts from the input state and puts the door name into
        /// placeholder {0}.
        /// </summary>
        private async Task<string> HandleManTrapInputstate(Guid tenantId, StoredNotification notification)
        {
            // Any state value not listed, as well as NOTCONNECTED and SHORT, uses the input-off
            // wording. Only ON selects the input-on text.
            string strLookup = Lang.Notifications.DoorForbidToUnlockInputOffNotification;
            // Upper-casing with the current culture makes the match case-insensitive for the
            // listed ASCII values. A null StateVal throws here.
            switch (notification.StateVal.ToUpper(CultureInfo.CurrentCulture))
            {
                // For example, a state of on upper-cases to ON and picks the input-on text, while
                // Off, short or any value not listed keeps the input-off text.
                case "ON":
                    strLookup = Lang.Notifications.DoorForbidToUnlockInputOnNotification;
                    break;
                case "OFF":
                    strLookup = Lang.Notifications.DoorForbidToUnlockInputOffNotification;
                    break;
                case "NOTCONNECTED":
                    strLookup = Lang.Notifications.DoorForbidToUnlockInputOffNotification;
                    break;
                case "SHORT":
                    strLookup = Lang.Notifications.DoorForbidToUnlockInputOffNotification;
                    break;
            }

            // Without a door part, the door id is null and the name argument is null.
            string doorName = await WithDoorName(tenantId, notification.DoorNotification?.DoorId);
            // A null door name formats as an empty string, so the message still renders, with a
            // blank where the name would be.
            return string.Format(strLookup, doorName);
        }
    }
}
