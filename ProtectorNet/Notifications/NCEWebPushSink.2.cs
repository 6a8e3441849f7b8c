/*
 * Decides which administrators should get a browser push for a notification and sends it in the
 * background. Execute reads the rule results, builds a list of administrator ids and posts a
 * wrapper to an in-memory buffer. The loop that Init starts takes wrappers one at a time, builds
 * the message text and passes it to the message queue, either per administrator or, when the list
 * is empty, to the whole partition. Shutdown stops new work and completes the buffer, optionally
 * dropping what is still waiting.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Alerts;
using ProtectorNet.WebPush;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace ProtectorNet.Notifications
{
    /// <summary>
    /// An empty Destinations array means broadcast to the notification's partition.
    /// </summary>
    internal struct PushNotificationWrapper
    {
        public Guid TenantId;
        public int[] Destinations;
        public IProcessableNotification Notification;
    }

    public class NCEWebPushSink : INotificationSink
    {
        /// <summary>
        /// Unbounded; once Complete has run, Post returns false and the item is dropped.
        /// </summary>
        readonly System.Threading.Tasks.Dataflow.BufferBlock<PushNotificationWrapper> _buffer;
        readonly IWebPushDataManager _dataManager;
        readonly IWebPushMessageQueue _messageQueue;
        readonly IMultiTenantConfigurationManager _multiTenantConfigManager;
        readonly MessageGenerator _messageGenerator;
        readonly ILogger<NCEWebPushSink> _log;

        public NCEWebPushSink(IWebPushDataManager dataManager, IWebPushMessageQueue messageQueue, IMultiTenantConfigurationManager multiTenantConfigManager, MessageGenerator messageGenerator, ILogger<NCEWebPushSink> log)
        {
            _buffer = new System.Threading.Tasks.Dataflow.BufferBlock<PushNotificationWrapper>();
            _dataManager = dataManager;
            _messageQueue = messageQueue;
            _log = log;
            _multiTenantConfigManager = multiTenantConfigManager;
            _messageGenerator = messageGenerator;
        }

        public String SinkType => "WebPush";

        public Boolean Disabled {
            get;
            private set;
        }

        public Boolean IsInitialized {
            get;
            private set;
        }

        public Int32 QueueDepth {
            get {
                return _buffer.Count;
            }
        }

        public Int32 Priority => 8;

        public Task Init()
        {
            if (IsInitialized)
                throw new Exception("Web Push sink already initialized");

            // Not awaited: the loop runs in the background until the buffer is completed and
            // empty.
            ConsumeAsync(_buffer);

            IsInitialized = true;
            return Task.CompletedTask;
        }

        public Task Shutdown(Boolean finishWork) {
            IsInitialized = false;
            Disabled = true;

            // Without finishWork, waiting wrappers are discarded unsent; with it, the loop still
            // drains them, as OutputAvailableAsync stays true until the completed buffer is empty.
            if (!finishWork)
                _buffer.TryReceiveAll(out _);
            _buffer.Complete();

            return Task.CompletedTask;
        }

        public async Task Execute(Guid tenantId, IProcessableNotification notification, IReadOnlyDictionary<string, RuleResult> ruleResults, IReadOnlyDictionary<string, IEnumerable<string>> metadataResults, string context = null, IAlertRule alertRule = null)
        {
            if (Disabled)
                return;

            if (notification == null)
                return;
            
            var destinations = new List<int>();

            // Fast path: a single allowing "_system" result skips filtering and leaves
            // Destinations empty, so ProcessItem broadcasts. Every other case, including no
            // results at all, goes through the loop and must yield at least one id.
            if(ruleResults.Count != 1 || !ruleResults.Any(e => e.Key == "_system" && !e.Value.IsDenyRule))
            {
                // Lowest RulePriority first. Allowing numeric keys before "_system" are added, and
                // "_system" ends the loop, so later rules count only through the deny list.
                // Example: "5" allow at 1, "_system" allow at 2, "7" deny at 3 and admins [5,7,9]
                // give exceptions [7,5] and destinations [5,9].
                foreach (var ruleResult in ruleResults.OrderBy(e => e.Value.RulePriority))
                {
                    if(ruleResult.Key == "_system")
                    {
                        if (ruleResult.Value.IsDenyRule)
                        {
                            // A denying "_system" keeps only ids already added; on its own, it
                            // leaves the list empty and nothing is posted.
                            break;
                        }

                        var adminList = await _dataManager.GetWebPushAdministrators(tenantId, notification.PartitionId);
                        // Every denied key must parse as an int here, unlike the TryParse below;
                        // a non-numeric one throws. Denied admins, and those already added, are
                        // excluded from the default list.
                        var exceptionList = ruleResults.Where(e => e.Key != "_system" && e.Value.IsDenyRule).Select(e => Int32.Parse(e.Key)).Concat(destinations).ToList();

                        destinations.AddRange(adminList.Except(exceptionList));
                        break;
                    }

                    // Non-numeric keys are skipped here without error.
                    if (!ruleResult.Value.IsDenyRule && Int32.TryParse(ruleResult.Key, out var adminId))
                        destinations.Add(adminId);
                }

                if (destinations.Count == 0)
                    return;
            }

            _buffer.Post(new PushNotificationWrapper()
            {
                Notification = notification,
                Destinations = destinations.ToArray(),
                TenantId = tenantId,
            });
        }

        /// <summary>
        /// The notification is cast with as, so one that is not a StoredNotification reaches
        /// ConvertToOld as null.
        /// </summary>
        async Task<Boolean> ProcessItem(PushNotificationWrapper msg)
        {
            var message = await _messageGenerator.ConvertToOld(msg.TenantId, (msg.Notification as StoredNotification));
            var data = new List<object>() { new WebPushNotification(msg.Notification, message.Message) };

            if (msg.Destinations.Length == 0) {
                await _messageQueue.SendAll(msg.TenantId, msg.Notification.CustomerId, msg.Notification.PartitionId, "Notification", data);
            }
            else
            {
                // Sent one administrator at a time; if one SendAdmin throws, such as for an
                // unknown customer, the rest of this wrapper's destinations are skipped.
                foreach(var destination in msg.Destinations)
                    await _messageQueue.SendAdmin(msg.TenantId, msg.Notification.CustomerId, msg.Notification.PartitionId, destination, "Notification", data);
            }

            return true;
        }

        /// <summary>
        /// One wrapper at a time, so a slow send holds up the rest. A failing item is logged and
        /// the loop moves on.
        /// </summary>
        async Task<System.Threading.Tasks.Dataflow.ISourceBlock<PushNotificationWrapper>> ConsumeAsync(System.Threading.Tasks.Dataflow.ISourceBlock<PushNotificationWrapper> source)
        {
            while (await source.OutputAvailableAsync())
            {
                var msg = await source.ReceiveAsync();

                try
                {
                    await ProcessItem(msg);
                }
                catch (Exception ex)
                {
                    _log.LogError(ex, "Error saving notification");
                }
            }

            return source;
        }
    }

    /// <summary>
    /// The notification plus its generated text, sent as the push payload's Data; Id is not copied
    /// and stays 0.
    /// </summary>
    public class WebPushNotification : IProcessableNotification
    {
        public WebPushNotification(IProcessableNotification notification, String message)
        {
            UniqueId = notification.UniqueId;
            CustomerId = notification.CustomerId;
            PartitionId = notification.PartitionId;
            RequiresAck = notification.RequiresAck;
            NotificationType = notification.NotificationType;
            NotificationValue = notification.NotificationValue;
            OccuredOnUTC = notification.OccuredOnUTC;
            OccuredOnLocal = notification.OccuredOnLocal;
            StoredOn = notification.StoredOn;
            ExpiresOn = notification.ExpiresOn;
            Metadata = notification.Metadata;
            Message = message;
        }


        public long Id {
            get;
            set;
        }

        public string Message {
            get;
            set;
        }

        public string UniqueId {
            get;
            set;
        }

        public int CustomerId {
            get;
            set;
        }

        public int PartitionId {
            get;
            set;
        }

        public bool RequiresAck {
            get;
            set;
        }

        public string NotificationType {
            get;
            set;
        }

        public string NotificationValue {
            get;
            set;
        }

        public DateTime OccuredOnUTC {
            get;
            set;
        }

        public DateTime OccuredOnLocal {
            get;
            set;
        }

        public DateTime StoredOn {
            get;
            set;
        }

        public DateTime? ExpiresOn {
            get;
            set;
        }

        public List<string> Metadata {
            get;
            set;
        }
    }
}
