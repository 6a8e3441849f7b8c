/*
 * Delivers processed notifications to connected browser sessions through a SignalR hub, scoped by
 * tenant and partition. Execute optionally loads alert recipients from the tenant database, then
 * walks the partition's realtime sessions, uses rule results to decide who may see the
 * notification, keeps only connections whose partition scopes allow it, and sends an "alert"
 * message, a "notification" message, or both. Payloads are built once per language by
 * FormatMessage, which localizes through the message generator and asks GetLink for a client-side
 * route. Init may run only while uninitialized, and Shutdown sets a flag that makes every later
 * Execute return at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.CommonActors;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Alerts;
using ProtectorNet.RealTime;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.Utilities;

namespace ProtectorNet.Notifications
{
    public class NCESignalRSink : INotificationSink
    {
        public string SinkType => "SignalR";
        public bool Disabled { get; private set; }

        public bool IsInitialized { get; private set; }
        public int QueueDepth { get; private set; }
        public int Priority => 3;

        private readonly IHubContext<NotificationHub> _hub;
        private readonly MessageGenerator            _messageGenerator;   
        private readonly IRuleMetadataManager _metadataManager;
        private readonly INotificationMetadataProcessor _metadataProcessor;
        
        private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
        private readonly ITenantDatabaseLocator _databaseLocator;
        private readonly IDatabaseOperations _databaseOperations;
        private readonly IRealtimeSessionStore _realtimeSessionStore;
        /// <summary>
        /// Set only by Shutdown; once true, Execute returns before doing any lookups or sends.
        /// </summary>
        private bool _blockAdd;

        public NCESignalRSink(IHubContext<NotificationHub> hub, 
                              MessageGenerator messageGenerator,
                              IRealtimeSessionStore realtimeSessionStore,
                              INotificationMetadataProcessor metadataProcessor,
                              IRuleMetadataManager metadataManager,
                              IMultiTenantConfigurationManager multiTenantConfigurationManager,
                              ITenantDatabaseLocator databaseLocator,
                              IDatabaseOperations databaseOperations)
        {
            Disabled = false;
            _hub = hub;
            _messageGenerator = messageGenerator;
            _multiTenantConfigurationManager = multiTenantConfigurationManager;
            _realtimeSessionStore = realtimeSessionStore;
            _metadataProcessor = metadataProcessor;
            _metadataManager = metadataManager;
            _databaseLocator = databaseLocator;
            _databaseOperations = databaseOperations;
        }

        /// <summary>
        /// Throws when already initialized; because Shutdown clears IsInitialized, Init can be
        /// called again after a shutdown.
        /// </summary>
        public Task Init()
        {
            if (IsInitialized)
                throw new Exception("SignalR sink already initialized");

            IsInitialized = true;
            return Task.FromResult(true);
        }

        /// <summary>
        /// Marks the sink disabled and uninitialized and blocks Execute; nothing is awaited, so the
        /// returned task is already complete.
        /// </summary>
        public Task Shutdown(bool finishWork)
        {
            IsInitialized = false;
            Disabled = true;
            _blockAdd = true;
            return Task.FromResult(true);
        }

        public async Task Execute(Guid tenantId, IProcessableNotification notification, IReadOnlyDictionary<string, RuleResult> ruleResults, IReadOnlyDictionary<string, IEnumerable<string>> metadataResults, string context = null, IAlertRule alertRule = null)
        {
            if (_blockAdd || notification == null)
                return;

            var tenantPrefix      = $"tenant::{tenantId}::";
            var partitionDestination = $"{tenantPrefix}partition::{notification.PartitionId}";
            var customerDestination  = $"{tenantPrefix}customer::{notification.CustomerId}";

            var globalMetadata = metadataResults.Where(e => e.Key == "_system").SelectMany(e => e.Value);

            // Starts empty, so no user receives an "alert" unless the rule lookup below returns
            // them.
            IEnumerable<int> recipients = new List<int>();

            // Only rule ids that parse as integers trigger a database query: "42" loads recipients
            // for rule 42, while a non-numeric id leaves the list empty.
            if (alertRule != null && int.TryParse(alertRule.RuleId, out var ruleId))
            {
                var db = await _databaseLocator.LocateDatabase(tenantId);
                recipients = await _databaseOperations.QueryAlertRecipients(db.Database.GetDbConnection(), ruleId);
            }

            // Cache keyed by language so each language is formatted once; users sharing a language
            // share one object, whose Metadata is overwritten per user before that user's sends
            // are awaited.
            var localizedNotification = new Dictionary<string, RealtimeNotification>();
            foreach (var user in await _realtimeSessionStore.GetSessionsByPartition(tenantId, notification.PartitionId))
            {
                // Takes the result with the lowest RulePriority among entries keyed by this user's
                // id or "_system", and treats a missing result as deny. Example: user 7 with "7"
                // at priority 1 (allow) and "_system" at priority 2 (deny) is allowed.
                var isDenyRule = ruleResults.Where(e => e.Key == user.Id.ToString() || e.Key == "_system").Select(e => e.Value).OrderBy(e => e.RulePriority).FirstOrDefault()?.IsDenyRule ?? true;

                // A user is skipped only when both denied and not a recipient, so alert recipients
                // continue even if the rules deny the ordinary notification.
                if (!recipients.Contains(user.Id) & isDenyRule)
                    continue;

                // A connection with no partition scopes sees every partition; a scoped one must
                // list this notification's partition. The query is lazy and re-evaluated at each
                // use below.
                var scopedConnections =
                    user.Connections.Where(
                        e => e != null && (!e.PartitionScopes.Any() ||
                                           e.PartitionScopes.Contains(notification.PartitionId)));

                // Users without a matching connection are dropped before any formatting work is
                // done.
                if (!scopedConnections.Any())
                {
                    continue;
                }

                if (user == null)
                    throw new InvalidOperationException("user is null");
                if (user.Language == null)
                    throw new InvalidOperationException("user.Language is null");

                if (!localizedNotification.TryGetValue(user.Language, out var formatted))
                {
                    formatted = await FormatMessage(tenantId, user.Language, notification);
                    localizedNotification.Add(user.Language, formatted);
                }

                // FormatMessage returns null when the old-format conversion yields nothing, which
                // here throws and stops delivery to the remaining users.
                if (formatted == null)
                    throw new InvalidOperationException("formatted is null");

                if (globalMetadata == null)
                    throw new InvalidOperationException("globalMetadata is null");

                if (metadataResults == null)
                    throw new InvalidOperationException("metadataResults is null");

                // Each user gets the "_system" metadata plus entries keyed by their own id, with
                // duplicates removed.
                formatted.Metadata = globalMetadata.Union(metadataResults.Where(e => e.Key == user.Id.ToString()).SelectMany(e => e.Value)).Distinct().ToList();

                // Alerts go to every scoped connection regardless of context, with the alert rule
                // passed as a second argument.
                if(recipients.Contains(user.Id))
                    await _hub.Clients.Clients(scopedConnections.Select(e => e.ConnectionId).ToList()).SendAsync("alert", formatted, alertRule);


                // Ordinary notifications go only to allowed users, and only to connections whose
                // Context matches the given context case-insensitively; a null context matches
                // only connections with a null Context.
                if (isDenyRule == false)
                {
                    var contextFiltered = scopedConnections.Where(e => (e.Context)?.ToLower() == (context)?.ToLower()).Select(e => e.ConnectionId).ToList();
                    await _hub.Clients.Clients(contextFiltered).SendAsync("notification", formatted);
                }

                formatted = null;
            }
        }

        /// <summary>
        /// Sets the thread language first so the message generator produces text in the user's
        /// language; the notification is treated as a StoredNotification throughout.
        /// </summary>
        private async Task<RealtimeNotification> FormatMessage(Guid tenantId, string language, IProcessableNotification notification)
        {
            LanguageHelper.SetThreadLanguage(language);
            var oldNotificationFormat = await _messageGenerator.ConvertToOld(tenantId, notification as StoredNotification);
            if (oldNotificationFormat == null)
                return null;

            var asStored = notification as StoredNotification;

            var hasProfilePicture = notification.Metadata.Any(e => e.StartsWith("UIMG".ToLower()));



            // A message carried by MessageNotification wins over the generated one; SourceId and
            // UserId fall back to 0 and the camera fields to empty strings.
            var result = new RealtimeNotification
            {
                Id               = notification.Id,
                Message          = asStored.MessageNotification != null? asStored.MessageNotification.Message : oldNotificationFormat.Message,
                Date             = oldNotificationFormat.UtcTime,
                Link             = GetLink(asStored),
                Metadata         = notification.Metadata,
                SourceId         = oldNotificationFormat.SourceId ?? 0,
                SourceName       = oldNotificationFormat.SourceName,
                SourceType       = oldNotificationFormat.SourceType,
                PartitionId      = notification.PartitionId,
                UserId           = asStored.UserNotification != null ? asStored.UserNotification.UserId : 0,
                NotificationType = asStored.StateType,
                StateValues = asStored.StateVal,
                CameraAssociationDevice = asStored.CameraNotificationAssociation?.CameraAssociationDevice ?? "",
                CameraAssociationTime = asStored.CameraNotificationAssociation?.CameraAssociationTime ?? "",

            };

            return result;
        }

        /// <summary>
        /// Maps the state type to a client hash route, testing the branches in order; the first
        /// match wins and null means no link.
        /// </summary>
        private string GetLink(StoredNotification notification)
        {
            if (notification == null)
                return null;


            // Case-insensitive prefix match: a "DOOR_OPEN" state with door id 12 yields
            // "#doors/edit/12".
            if (notification.StateType.StartsWith("DOOR", StringComparison.CurrentCultureIgnoreCase) && notification.DoorNotification != null)
                return $"#doors/edit/{notification.DoorNotification.DoorId}";
            else if (notification.StateType.StartsWith("PANEL", StringComparison.CurrentCultureIgnoreCase) && notification.PanelNotification != null)
                return $"#panels/edit/{notification.PanelNotification.PanelId}";
            else if ((notification.StateType == "READER_ACCESS_DENIED" || notification.StateType == "READER_ACCESS_GRANTED"  || notification.StateType == "READER_APB_STATUS" || notification.StateType== "FLOOR_LOCK_STATE"))
            {
                // An invalid card with no known user yields an add-user route from the
                // colon-separated parts: "CARD_INVALID:Ann:Lee:X" gives "#users/add/Ann/Lee/X",
                // and missing parts become question-mark placeholders.
                if (notification.StateVal.StartsWith("CARD_INVALID", StringComparison.CurrentCultureIgnoreCase) &&
                    notification.UserNotification == null)
                {
                    // open tab with add user prefilled
                    var parts = notification.StateVal.Split(':');
                    var fn    = parts.Length > 1 ? parts[1] : "???";
                    var ln    = parts.Length > 2 ? parts[2] : "?????";
                    var nn    = parts.Length > 3 ? parts[3] : "???";

                    return $"#users/add/{fn}/{ln}/{nn}";
                }
                else if (notification.UserNotification != null)
                    return $"#users/edit/{notification.UserNotification.UserId}";
            }
            else if (notification.StateType.StartsWith("ACTIONPLAN", StringComparison.CurrentCultureIgnoreCase) && notification.ActionPlanNotification != null)
            {

                    return $"#actionPlans/edit/{notification.ActionPlanNotification.ActionPlanId}" ;
                
            }

            return null;
        }

        public class NotificationList
        {
            public NotificationList()
            {
            }

           
        }

        /// <summary>
        /// Payload sent to clients in both "alert" and "notification" messages.
        /// </summary>
        public class RealtimeNotification
        {
            public long Id { get; set; }
            public string SourceType { get; set; }
            public string SourceName { get; set; }
            public int SourceId { get; set; }
            public string Message { get; set; }
            public string Link { get; set; }
            public DateTime Date { get; set; }
            /// <summary>
            /// Replaced per recipient in Execute with that user's merged metadata.
            /// </summary>
            public List<string> Metadata { get; set; }

            /// <summary>
            /// 0 when the notification carries no user.
            /// </summary>
            public int UserId { get; set; }

            public string NotificationType { get; set; }
            public int PartitionId { get; set; }

            public string StateValues { get; set; }

            public string CameraAssociationDevice { get; set; }

            public string CameraAssociationTime { get; set; }
        }
    }
}
