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

        private readonly ITenantCacheClient _cacheManager;
        private readonly ILogger<MessageGenerator> _log;
        private readonly IServiceScopeFactory _serviceFactory;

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
        public string ConvertToOldMessageSync(Guid tenantId, StoredNotification notification)
        {
            var task = ConvertToOld(tenantId, notification);
            task.Wait();
            return task.Result != null ? task.Result.Message : null;
        }

        /// <summary>
        /// Generates an user friendly text string based on notification type i.e. reader, door, etc.
        /// </summary>
        public async Task<INotification> ConvertToOld(Guid tenantId, StoredNotification notification)
        {
            string text;
            if (notification.EventNotification != null)
            {
                text = await HandleEventState(tenantId, notification);
            }
            else if (notification.StateChanged != null)
            {
                text = await HandleState(tenantId, notification);
            }
            else if (notification.AttemptNotification != null)
            {
                text = await HandleAccessState(tenantId, notification);
            }
            else if (notification.ActionPlanNotification != null)
            {
                text = await HandleActionPlanState(tenantId, notification);
            }
            else if (notification.MessageNotification != null)
            {
                text = await HandleActionPlanMessage(tenantId, notification);
            }
            else if (notification.OutputTimeZoneNotification != null)
            {
                text = await HandleOutputTimeZoneState(tenantId, notification);
            }
            else if (notification.InputTimeZoneNotification != null)
            {
                text = await HandleInputTimeZoneState(tenantId, notification);
            }
            else
            {
                // No recognised notification part means no message, and the source lookup is
                // skipped.
                return null;
            }
            
            var result = new OldNotification(notification)
            {
                Message = text
            };
            // The source is resolved independently of the branch that produced the text, so a door
            // event still gets its door as the source.
            await ApplySource(tenantId, notification, result);

            // A blank or whitespace message discards the whole result, including the source that
            // was just resolved.
            return !string.IsNullOrWhiteSpace(text) ? result : null;
        }

        private async Task<string> HandleActionPlanState(Guid tenantId, StoredNotification notification)
        {
            return await WithActionPlanName(tenantId, notification.ActionPlanNotification.ActionPlanId);
        }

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
            if (notification.ReaderNotification != null)
            {
                result.SourceType = nameof(Reader);

                result.SourceId = notification.ReaderNotification.ReaderId;
                result.SourceName = await WithReaderName(tenantId, result.SourceId);
            }
            else if (notification.DoorNotification != null)
            {
                result.SourceType = nameof(Door);

                result.SourceId = notification.DoorNotification.DoorId;
                result.SourceName = await WithDoorName(tenantId, result.SourceId);
            }
            else if (notification.ActionPlanNotification != null)
            {
                result.SourceType = nameof(ActionPlan);

                result.SourceId = notification.ActionPlanNotification.ActionPlanId;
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
                result.SourceName = await WithInputName(tenantId, result.SourceId);
            }
            else if (notification.OutputNotification != null)
            {
                result.SourceType = "Output";
                result.SourceId = notification.OutputNotification.OutputId;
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
            if (id == null)
            {
                return null;
            }

            string cacheKey = $"Area::{id}";
            string existing = _cacheManager.Get<string>(tenantId, cacheKey);
            if (existing != null)
            {
                return existing;
            }

            // A fresh scope per lookup gives each query its own tenant database context, which is
            // disposed when the scope ends. Nothing database-related outlives the call.
            using (IServiceScope scope = _serviceFactory.CreateScope())
            {
                ITenantDatabaseLocator locator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                MainDatabaseContext db = await locator.LocateDatabase(tenantId);

                string result = await db.Areas.Where(a => a.Id == id).Select(a => a.Name).FirstOrDefaultAsync();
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
            if (id == null)
            {
                return Generic.UnknownUser;
            }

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

                string cardValue = result.DisplayName;

                if (result.CredentialType == CredentialType.TapToAccess) cardValue = DefaultNames.STID_Green_Name;
                _cacheManager.Set(tenantId, cacheKey, cardValue, TimeSpan.FromMinutes(CACHE_IN_MINUTES));
                return cardValue;
            }
        }
 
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
        /// This notification is reused for both Output::AutoRelock
        /// and Output::ScheduledLockUnlock.
        /// </summary>
        private async Task<string> HandleOutputTimeZoneState(Guid tenantId, StoredNotification notification)
        {
            // IsNormalOpenOrClose selects the wording. True means a scheduled lock, false means a
            // scheduled unlock, and null means a full lock or unlock decided by DefaultState
            // alone. In the scheduled cases DefaultState picks between the create and ignore
            // context texts.
            var timeZone = notification.OutputTimeZoneNotification;

            // Auto-generated template
            var message = Lang.Notifications.OutputChangedNotification;

            // Auto-generated parameter mapping
            string arg0 = await WithOutputName(tenantId, timeZone.OutputId);
            string arg1 = timeZone.TimeZoneName;
            string arg2 = notification.DateTimeOffsetUtc.ToSiteTime(TimeFormatProvider.TimeFormats.LocalizedDateTimeOffset);
            
            string argState;
            string contextMessage;

            if (timeZone.IsNormalOpenOrClose.HasValue && timeZone.IsNormalOpenOrClose.Value)
            {
                // Lock scheduled (forced)
                // We don't use a parameter, we use a literal d/c translations already provide it.
                argState = Lang.Notifications.OutputLockedState;
                contextMessage = timeZone.DefaultState ? Lang.Notifications.OutputLockToCreateContext : Lang.Notifications.OutputLockToIgnoreContext;
            }
            else if (timeZone.IsNormalOpenOrClose.HasValue)
            {
                // Unlock scheduled (forced)
                argState = Lang.Notifications.OutputUnlockedState;
                contextMessage = timeZone.DefaultState ? Lang.Notifications.OutputUnlockToCreateContext : Lang.Notifications.OutputUnlockToIgnoreContext;
            }
            else if (timeZone.DefaultState)
            {
                // Full lock.
                argState = Lang.Notifications.OutputLockedState;
                contextMessage = Lang.Notifications.OutputLockContext;
            }
            else
            {
                // Full unlock
                argState = Lang.Notifications.OutputUnlockedState;
                contextMessage = Lang.Notifications.OutputUnlockContext;
            }

            string ending = Lang.Notifications.Period;
            // The array position is the placeholder number in OutputChangedNotification: {0}
            // output, {1} time zone, {2} site time, {3} state, {4} context, {5} period. Reordering
            // it changes the sentence.
            var parameters = new object[] { arg0, arg1, arg2, argState, contextMessage, ending };
            // The auto-relock path builds its own sentence and never uses the parameters array
            // above.
            if (timeZone.IsAutoRelock.HasValue && timeZone.IsAutoRelock.Value)
            {
                message = Lang.Notifications.OutputAutoRelockNotification + " ";
                string arg3 = await WithUserName(tenantId, notification.UserIdRequestor.TryParseAs<int>());
                // The arguments fill OutputRestoredContext as {0} output, {1} requesting user, {2}
                // site time, {3} time zone. Indexes 4 and 5 repeat the time so the template may
                // reference it more than once.
                message += string.Format(Lang.Notifications.OutputRestoredContext, arg0, arg3, arg2, arg1, arg2, arg2);
                // A missing badge counts as 0, and 0 skips the credential sentence entirely.
                uint badgeId = timeZone.BadgeId != null ? timeZone.BadgeId.BadgeId : 0;
                if (badgeId > 0)
                {
                    // The badge number is first mapped to a card primary key, which is cached for
                    // the same period, and then passed to WithCardNumber to get the display text.
                    // A badge with no matching card gives a null argument in the credential
                    // context.
                    string arg4 = await WithCardNumber(tenantId, await _cacheManager.GetOrFetch(tenantId, $"Card::{badgeId}", async () =>
                    {
                        using (IServiceScope scope = _serviceFactory.CreateScope())
                        {
                            ITenantDatabaseLocator locator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                            MainDatabaseContext db = await locator.LocateDatabase(tenantId);
                            // The cast to int? keeps the fetch delegate's result type nullable to
                            // match the WithCardNumber parameter. FirstOrDefaultAsync still yields
                            // 0 rather than null when no card matches.
                            return (int?) await db.Cards.Where(a => a.Credential == badgeId.ToOldCredentialString()).Select(a => a.Id).FirstOrDefaultAsync();
                        }
                    }, TimeSpan.FromMinutes(CACHE_IN_MINUTES)));
                    message += " " + string.Format(Lang.Notifications.OutputAutoRelockCredentialContext, arg4);
                }
                // The period is appended here because the auto-relock templates do not end the
                // sentence themselves.
                message += Lang.Notifications.Period;
            }
            else
            {
                string arg3 = await WithUserName(tenantId, notification.UserIdRequestor.TryParseAs<int>());
                message = String.Format(message, parameters);
                // Adds who changed the state and when, as {0} user and {1} site time.
                message += String.Format($" " + Lang.Notifications.StateChangedByUserNotification, arg3, arg2);
            }


            return message;
        }

        /// <summary>
        /// This notification is reused for both Input::AutoRetrigger
        /// and Input::ScheduledOverride.
        /// </summary>
        private async Task<string> HandleInputTimeZoneState(Guid tenantId, StoredNotification notification)
        {
            // As with outputs, IsNormalOpenOrClose true or false means a scheduled override on or
            // off, and null means an auto-retrigger. DefaultState chooses both the on or off state
            // word and, in the override cases, the create or ignore context.
            var message = Lang.Notifications.InputChangedNotification;
            var timeZone = notification.InputTimeZoneNotification;

            // Auto-generated parameter mapping
            string arg0 = await WithInputName(tenantId, timeZone.InputId);
            string argState = timeZone.DefaultState
                ? Lang.Notifications.InputOnState
                : Lang.Notifications.InputOffState;
            string arg1 = timeZone.TimeZoneName;
            string arg2 = notification.DateTimeOffsetUtc.ToSiteTime(TimeFormatProvider.TimeFormats.LocalizedDateTimeOffset);
            string contextMessage;

            if (timeZone.IsNormalOpenOrClose.HasValue && timeZone.IsNormalOpenOrClose.Value)
            {
                contextMessage = timeZone.DefaultState ? Lang.Notifications.InputOverrideOnToCreateContext : Lang.Notifications.InputOverrideOnToIgnoreContext;
            }
            else if (timeZone.IsNormalOpenOrClose.HasValue)
            {
                contextMessage = timeZone.DefaultState ? Lang.Notifications.InputOverrideOffToCreateContext : Lang.Notifications.InputOverrideOffToIgnoreContext;
            }
            else
            {
                contextMessage = Lang.Notifications.InputRetriggerContext;
            }

            string ending = Lang.Notifications.Period;
            // Placeholder order for InputChangedNotification: {0} input, {1} state, {2} time zone,
            // {3} site time, {4} context, {5} period. Note that state comes before time zone here,
            // unlike the output template.
            var parameters = new object[] { arg0, argState, arg1, arg2, contextMessage, ending };

            if (timeZone.IsAutoReset.HasValue && timeZone.IsAutoReset.Value)
            {
                // A missing badge becomes 0, which is not null, so WithCardNumber still queries
                // for card id 0.
                int id = timeZone.BadgeId != null ? timeZone.BadgeId.BadgeId.TryParseAs<int>() : 0;
                string arg3 = await WithCardNumber(tenantId, id);
                message = string.Format(Lang.Notifications.InputRetriggerStartMessage, arg0, arg3, parameters);
            }
            else
            {
                // The manual path names the requesting user, parsed from UserIdRequestor. An
                // unparsable or missing id falls back to the unknown-user text.
                string arg3 = await WithUserName(tenantId, notification.UserIdRequestor.TryParseAs<int>());
                message = String.Format(message, parameters);
                message += String.Format($" " + Lang.Notifications.StateChangedByUserNotification, arg3, arg2);
            }


            return message;
        }

        private async Task<string> HandleManTrapInputstate(Guid tenantId, StoredNotification notification)
        {
            // Any state value not listed, as well as NOTCONNECTED and SHORT, uses the input-off
            // wording. Only ON selects the input-on text.
            string strLookup = Lang.Notifications.DoorForbidToUnlockInputOffNotification;
            // Upper-casing with the current culture makes the match case-insensitive for the
            // listed ASCII values. A null StateVal throws here.
            switch (notification.StateVal.ToUpper(CultureInfo.CurrentCulture))
            {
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
            string arg0 = await WithDoorName(tenantId, notification.DoorNotification?.DoorId);
            return string.Format(strLookup, arg0);
        }
    }
}
