/*
 * Delivers each processed notification to the live SignalR connections of users who have a session
 * in the notification's partition. Execute first reads alert recipients from the tenant database
 * when an alert rule is attached. It then walks every rule context and every session, and for each
 * user sends an "alert" push, a "notification" push, both, or nothing. Messages are built once per
 * language through FormatMessage and GetLink, then reused with per-user metadata. Shutdown makes
 * every later Execute call return at once.
 */
using Microsoft.AspNetCore.SignalR;
using ProtectorNet.Db;
using ProtectorNet.Notifications;
using ProtectorNet.NCE;
using ProtectorNet.RealTime;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Database.SQL;
using Microsoft.EntityFrameworkCore;

namespace ProtectorNet.Notifications
{
    public class NCESignalRSink : INotificationSink
    {
        private readonly IHubContext<NotificationHub> _hub;
        private readonly MessageGenerator _messageGenerator;
        private readonly IRuleMetadataManager _metadataManager;
        private readonly INotificationMetadataProcessor _metadataProcessor;
        private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
        private readonly ITenantDatabaseLocator _databaseLocator;
        private readonly IDatabaseOperations _databaseOperations;
        private readonly IRealtimeSessionStore _realtimeSessionStore;

        /// <summary>
        /// Set only by Shutdown. Once it is true, Execute drops every incoming notification.
        /// </summary>
        private bool _blockAdd;

        public NCESignalRSink(IHubContext<NotificationHub> hub,
            MessageGenerator          messageGenerator,
            IRealtimeSessionStore     realtimeSessionStore,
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

        #region NotificationSink implementation

        public string SinkType => "signalr";
        public bool Disabled { get; private set; }
        public bool IsInitialized { get; private set; }
        public int QueueDepth { get; private set; }

        public int Priority
        {
            get { return 3; }
        }

        public Task Init()
        {
            // A second Init call throws. Shutdown clears IsInitialized again.
            if (IsInitialized) throw new Exception("SignalR sink already initialized");

            IsInitialized = true;
            return Task.FromResult(true);
        }

        public Task Shutdown(bool finishWork)
        {
            IsInitialized = false;
            Disabled      = true;
            _blockAdd     = true;
            return Task.FromResult(true);
        }

        public async Task Execute(NCE.Common.ProcessedNotification wrapper)
        {
            // Returns silently after Shutdown, or when the wrapper or its inner notification is
            // null.
            if (_blockAdd || wrapper == null || wrapper.Notification == null) return;

            var tenantPrefix = $"tenant::{wrapper.TenantId}::";
            var partitionDestination = $"{tenantPrefix}partition::{wrapper.Notification.PartitionId}";
            var customerDestination = $"{tenantPrefix}customer::{wrapper.Notification.CustomerId}";

            // Metadata keyed "_system" applies to every user and is merged with each user's own
            // entries further down.
            IEnumerable<string> globalMetadata = wrapper.MetadataResults.Results
                .Where(e => e.Key == "_system")
                .SelectMany(e => e.Value);
            
            // Stays empty unless an alert rule with a numeric RuleId is attached. A non-numeric id
            // therefore means no "alert" push is ever sent.
            IEnumerable<int> recipients = new List<int>();
            if(wrapper.AlertRule != null && int.TryParse(wrapper.AlertRule.RuleId, out var ruleId))
            {
                // The tenant database context is disposed as soon as the recipient ids have been
                // read.
                using (var db = await _databaseLocator.LocateDatabase(wrapper.TenantId))
                {
                    recipients = await _databaseOperations.QueryAlertRecipients(db.Database.GetDbConnection(), ruleId);
                }

            }
            
            // Keep a cache of notifications translated for each notification of a user
            var localizedNotification = new Dictionary<string, RealtimeNotification>();
            // Only users with a session in the notification's partition are considered at all.
            var users = await _realtimeSessionStore.GetSessionsByPartition(wrapper.TenantId, wrapper.Notification.PartitionId);
            
            // Rule result keys are the sink type plus an optional suffix. The key "signalr" gives
            // context "", and a longer key keeps everything after the prefix. That suffix loses
            // its first character when it is compared with a connection's context below.
            var contexts = wrapper.RuleResults.Results.Keys.Where(e => e.StartsWith(SinkType)).Select(e => e.Substring(SinkType.Length)).ToList();

            foreach (var context in contexts)
            {
                var ruleResults = wrapper.RuleResults.Results[SinkType + context];

                foreach (var user in users)
                {
                    // Picks the rule for this user's id or "_system" that has the lowest
                    // RulePriority value. With no match, the user counts as denied. Example: a
                    // user allow rule at priority 1 and a system deny rule at priority 5 gives
                    // allow.
                    var isDenyRule = ruleResults
                        .Where(e => e.Key == user.Id.ToString() || e.Key == "_system")
                        .Select(e => e.Value)
                        .OrderBy(e => e.RulePriority)
                        .FirstOrDefault()?.IsDenyRule ?? true;

                    // Alert recipients pass even when denied, so they can still get the alert.
                    // Every other denied user is skipped.
                    if (!recipients.Contains(user.Id) && isDenyRule) continue;
                    
                    // No connections on allowed partitions
                    var scopedConnections = user.Connections
                        .Where(e => e != null &&
                                    (!e.PartitionScopes.Any() || e.PartitionScopes.Contains(wrapper.Notification.PartitionId)));

                    // A connection with no partition scopes accepts any partition. A user with no
                    // matching connection is skipped before any formatting work is done.
                    if (!scopedConnections.Any())
                    {
                        continue;
                    }

                    // One formatted object is built per language in each Execute call. It is
                    // shared by all users and contexts that use that language.
                    if (!localizedNotification.TryGetValue(user.Language, out var formatted))
                    {
                        formatted = await FormatMessage(wrapper.TenantId, user.Language, wrapper.Notification);
                        localizedNotification.Add(user.Language, formatted);
                    }

                    if (formatted == null) continue;

                    // Each user gets the "_system" metadata plus entries keyed by their own id,
                    // with duplicates removed. The list is set on a per-user copy of the shared
                    // per-language object just before this user's sends.
                    var userFormatted = formatted.WithMetadata(globalMetadata
                        .Union(wrapper.MetadataResults.Results.Where(e => e.Key == user.Id.ToString()).SelectMany(e => e.Value))
                        .Distinct()
                        .ToList());

                    // The alert goes out only in the empty context, so each recipient gets it
                    // once, even if a deny rule blocks the plain notification.
                    if (recipients.Contains(user.Id) && context == "")
                    {
                        // Runs in the background and waits for OnSaved to supply the stored id
                        // before sending, so Execute never blocks on persistence. The alert rule
                        // travels along with the message.
                        _ = Task.Factory.StartNew(async () => { userFormatted.Id = await wrapper.OnSaved.Task; _hub.Clients.Clients(scopedConnections.Select(e => e.ConnectionId).ToList())
                                                .SendAsync("alert", userFormatted, wrapper.AlertRule); });
                    }
                    
                    // Allowed users get the plain notification only on connections whose context
                    // matches. The empty context reaches connections with a null context.
                    // Otherwise the context minus its first character is compared
                    // case-insensitively.
                    if (!isDenyRule)
                    {
                        var contextFiltered = scopedConnections
                            .Where(e => context.Length == 0 && e.Context == null ||
                                        context.Length > 0 && e.Context?.ToLower() == context.Substring(1).ToLower())
                            .Select(e => e.ConnectionId).ToList();
                        _hub.Clients.Clients(contextFiltered)
                            .SendAsync("notification", userFormatted);
                    }
                }
            }

        }

        #endregion

        /// <summary>
        /// Builds the client payload for one language from the old-format conversion, and returns
        /// null when the conversion yields nothing. The message text prefers the stored message
        /// notification. Source fields and time come from the converted form, and camera fields
        /// default to empty strings.
        /// </summary>
        private async Task<RealtimeNotification> FormatMessage(Guid tenantId, string language, IProcessableNotification notification)
        {
            INotification oldNotificationFormat =
                await _messageGenerator.ConvertToOld(tenantId, notification as StoredNotification, language);

            if (oldNotificationFormat == null) return null;

            var asStored = notification as StoredNotification;
            var hasProfilePicture = notification.Metadata
                .Any(e => e.StartsWith("uimg".ToLower()));

            var b = new RealtimeNotification
            {
                Id            = notification.Id,
                Message       = asStored.MessageNotification != null ? asStored.MessageNotification.Message : oldNotificationFormat.Message,
                Date          = oldNotificationFormat.UtcTime,
                Link          = GetLink(asStored),
                Metadata      = notification.Metadata,
                SourceId      = oldNotificationFormat.SourceId ?? 0,
                SourceName    = oldNotificationFormat.SourceName,
                SourceType    = oldNotificationFormat.SourceType,
                PartitionId   = notification.PartitionId,
                UserId        = asStored.UserNotification != null ? asStored.UserNotification.UserId : 0,
                NotificationType = asStored.StateType,
                StateValues   = asStored.StateVal,
                CameraAssociationDevice   = asStored.CameraNotificationAssociation?.CameraAssociationDevice ?? "",
				CameraAssociationTime   = asStored.CameraNotificationAssociation?.CameraAssociationTime ?? "",
                UniqueId      = notification.UniqueId.Value
            };

            return b;
        }

        /// <summary>
        /// Returns a client-side route fragment for the entity the notification concerns, or null
        /// when none applies. Door, panel and action plan states match by case-insensitive prefix.
        /// Reader and floor states link to the user, or to a prefilled add-user form for an invalid
        /// card with no known user.
        /// </summary>
        private string GetLink(StoredNotification notification)
        {
            if (notification == null) return null;
            if (notification.StateType.StartsWith("DOOR", StringComparison.CurrentCultureIgnoreCase) && notification.DoorNotification != null) return $"#doors/edit/{notification.DoorNotification.DoorId}";
            if (notification.StateType.StartsWith("PANEL", StringComparison.CurrentCultureIgnoreCase) && notification.PanelNotification != null) return $"#panels/edit/{notification.PanelNotification.PanelId}";
            if (notification.StateType == "READER_ACCESS_DENIED" ||
                notification.StateType == "READER_ACCESS_GRANTED" ||
                notification.StateType == "READER_APB_STATUS" ||
                notification.StateType == "FLOOR_LOCK_STATE")
            {
                if (notification.StateVal.StartsWith("CARD_INVALID", StringComparison.CurrentCultureIgnoreCase) &&
                     notification.UserNotification == null)
                {
                    // StateVal is split on ':' and fields 1 to 3 fill the route. For example,
                    // "CARD_INVALID:12:3456:7" gives "#users/add/12/3456/7", and missing fields
                    // become question-mark placeholders.
                    var split = notification.StateVal.Split(':');
                    string sitemap = split.Length > 1 ? split[1] : "???";
                    string uid = split.Length > 2 ? split[2] : "?????";
                    string ccode = split.Length > 3 ? split[3] : "???";
                    
                    return $"#users/add/{sitemap}/{uid}/{ccode}" ;
                }

                // Reader or floor states with no user attached fall through and return null.
                if (notification.UserNotification != null)
                    return $"#users/edit/{notification.UserNotification.UserId}";
            }
            else if (notification.StateType.StartsWith("ACTIONPLAN", StringComparison.CurrentCultureIgnoreCase) &&
                          notification.ActionPlanNotification != null)
            {
                return $"#actionPlans/edit/{notification.ActionPlanNotification.ActionPlanId}";
            }

            return null;
        }

        /// <summary>
        /// Payload that clients receive in both "alert" and "notification" messages.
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
            /// Set on each user's copy in Execute just before sending.
            /// </summary>
            public List<string> Metadata { get; set; }

            // For user-notification combination
            public int UserId { get; set; }

            public string NotificationType { get; set; }
            public int PartitionId { get; set; }
            public string StateValues { get; set; }
            public string CameraAssociationDevice { get; set; }
            public string CameraAssociationTime { get; set; }

            // For re-rendering
            public Guid UniqueId { get; set; }

            /// <summary>
            /// A copy of this notification with its own metadata list.
            /// </summary>
            public RealtimeNotification WithMetadata(List<string> metadata)
            {
                var copy = (RealtimeNotification)MemberwiseClone();
                copy.Metadata = metadata;
                return copy;
            }
        }
    }
}
