/*
 * Turns each processed notification into a web push delivery. Execute reads the "webpush" rule
 * results to pick target administrator ids and posts them to an in-memory buffer. A background
 * loop started by Init drains that buffer, builds the message text and hands it to the push
 * message queue. An empty destination array is the wildcard signal for every administrator, so a
 * filtered case with no recipients is never posted. Init must run before anything is drained;
 * Shutdown sets flags and wakes the consumer loop, after which Execute drops new input.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using ProtectorNet.WebPush;

namespace ProtectorNet.Notifications
{
    public class NCEWebPushSink : INotificationSink
    {
        /// <summary>
        /// Unbounded buffer between Execute and the consumer loop; Post returns at once, so rule
        /// evaluation never waits on delivery.
        /// </summary>
        private readonly BufferBlock<PushNotificationWrapper> _buffer;
        private readonly IWebPushDataManager _dataManager;
        private readonly IWebPushMessageQueue _messageQueue;
        private readonly IMultiTenantConfigurationManager _multiTenantConfigManager;
        private readonly MessageGenerator _messageGenerator;
        private readonly ILogger<NCEWebPushSink> _log;
        private CancellationTokenSource _consumeCts = new CancellationTokenSource();


        public NCEWebPushSink(IWebPushDataManager dataManager,
            IWebPushMessageQueue messageQueue,
            IMultiTenantConfigurationManager multiTenantConfigManager,
            MessageGenerator messageGenerator,
            ILogger<NCEWebPushSink> log)
        {
            _buffer = new BufferBlock<PushNotificationWrapper>();

            _dataManager = dataManager;
            _messageQueue = messageQueue;

            _log = log;

            _multiTenantConfigManager = multiTenantConfigManager;
            _messageGenerator = messageGenerator;
        }

        #region INotificationSink Members

        public string SinkType
        {
            get { return "webpush"; }
        }
        public bool Disabled { get; private set; }
        public bool IsInitialized { get; private set; }
        public int QueueDepth
        {
            // Number of posted notifications that the consumer loop has not yet taken.
            get { return _buffer.Count; }
        }
        public int Priority
        {
            get { return 8; }
        }



        public Task Init()
        {
            // A second call throws, which keeps a second consumer loop from draining the same
            // buffer.
            if (IsInitialized)
                throw new Exception("Web Push sink already initialized");


            // The consumer loop is started without being awaited, so Init returns at once while
            // the loop keeps running in the background.
            _consumeCts = new CancellationTokenSource();
            var buffer = ConsumeAsync(_buffer);

            IsInitialized = true;

            return Task.CompletedTask;
        }


        public Task Shutdown(bool finishWork)
        {
            // Flips the flags that Execute and the consumer loop check and wakes a waiting consumer
            // loop; nothing is completed or awaited here.
            IsInitialized = false;
            Disabled = true;
            _consumeCts.Cancel();


            return Task.CompletedTask;
        }


        public async Task Execute(ProcessedNotification wrapper)
        {
            // Once the sink is disabled, or for a null notification, nothing is posted.
            if (Disabled || wrapper == null)
                return;


            //not a wildcard
            var destinations = new List<int>();

            // Rule results for this sink, keyed by administrator id as text, plus the special
            // "_system" key that stands for all administrators.
            var dict = wrapper.RuleResults.Results[SinkType];

            // A lone "_system" allow rule is the wildcard case: the block is skipped, destinations
            // stays empty, and the message later goes out through SendAll.
            if (dict.Count != 1 ||
                !dict.Any(e => e.Key == "_system" && e.Value.IsDenyRule == false))
            {

                // Rules are walked from the lowest RulePriority value up, and the first "_system"
                // rule ends the walk. Example: deny "12" (1), allow "7" (2), allow "_system" (5),
                // with admins {7,12,30}: 7 is added, then {7,12,30} minus {12,7} adds 30, giving
                // {7,30}.
                foreach (var kvp in dict.OrderBy(e => e.Value.RulePriority))
                {
                    if (kvp.Key == "_system")
                    {
                        if (kvp.Value.IsDenyRule)
                        {
                            // A "_system" deny stops the walk and keeps only the admins allowed by
                            // rules ordered before it.
                            break;
                        }
                        else
                        {
                            var adminList = await _dataManager.GetWebPushAdministrators(wrapper.TenantId, wrapper.Notification.PartitionId);
                            // Denied keys are removed from the full list, as are ids already in
                            // destinations, so none is added twice.
                            var exceptionList = dict.Where(e => e.Key != "_system" && e.Value.IsDenyRule).Select(e => int.Parse(e.Key)).Concat(destinations).ToList();


                            destinations.AddRange(adminList.Except(exceptionList));
                        }

                        break;
                    }
                    else
                    {
                        // A per-admin allow rule adds that id; keys that do not parse as integers
                        // are skipped here.
                        if (kvp.Value.IsDenyRule == false)
                            if (int.TryParse(kvp.Key, out var adminId))
                                destinations.Add(adminId);
                    }
                }


                //no destinations left - no need to send
                if (destinations.Count == 0)
                    return;
            }

            // The result of Post is discarded; an empty Destinations array here can only come from
            // the wildcard branch.
            _ = _buffer.Post(new PushNotificationWrapper
            {
                Wrapper = wrapper,
                Destinations = destinations.ToArray(),
                TenantId = wrapper.TenantId,
            });
        }
        #endregion



        /// <summary>
        /// Builds the message once and reuses the same one-item data list for every recipient. An
        /// exception escapes to ConsumeAsync, which logs it, so admins after a failing SendAdmin
        /// are not sent.
        /// </summary>
        private async Task<bool> ProcessItem(PushNotificationWrapper msg)
        {
            var message = await _messageGenerator.ConvertToOld(msg.TenantId, msg.Wrapper.Notification as StoredNotification, null);

            var data = new List<object>() { new WebPushNotification(msg.Wrapper.Notification, message.Message, message.SourceType) };

            //all
            if (msg.Destinations.Length == 0)
            {
                await _messageQueue.SendAll(msg.TenantId,
                    msg.Wrapper.Notification.CustomerId,
                    msg.Wrapper.Notification.PartitionId,
                    "Notification",
                    data);
            }
            else
                //specific admins
                foreach (var destination in msg.Destinations)
                {
                    // Admins are sent one at a time, each awaited before the next.
                    await _messageQueue.SendAdmin(msg.TenantId,
                        msg.Wrapper.Notification.CustomerId,
                        msg.Wrapper.Notification.PartitionId,
                        destination,
                        "Notification",
                        data);
                }

            return true;
        }




        /// <summary>
        /// Single consumer: it takes one item and awaits its delivery before receiving the next, so
        /// items go out in the order they were posted. An error on one item is logged and the loop
        /// moves on.
        /// </summary>
        private async Task<ISourceBlock<PushNotificationWrapper>> ConsumeAsync(ISourceBlock<PushNotificationWrapper> source)
        {
            var token = _consumeCts.Token;
            while (!Disabled || _buffer.Count > 0)
            {
                PushNotificationWrapper msg;
                try
                {
                    msg = await source.ReceiveAsync(Disabled ? CancellationToken.None : token);
                }
                catch (OperationCanceledException)
                {
                    continue;
                }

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
    /// Unit of work in the buffer: the notification with its tenant and resolved admin ids, where
    /// an empty array means all administrators.
    /// </summary>
    struct PushNotificationWrapper
    {
        public Guid TenantId;
        public int[] Destinations;
        public ProcessedNotification Wrapper;
    }

    /// <summary>
    /// Copies the notification's fields and adds the generated message text and source type; this
    /// is the object placed in the data list sent to the push queue. Id is not copied and stays 0.
    /// </summary>
    public class WebPushNotification : IProcessableNotification
    {
        public WebPushNotification(IProcessableNotification notification, string message, string sourceType)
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
            SourceType = sourceType;
        }


        public long Id { get; set; }
        public string Message { get; set; }
        public Guid? UniqueId { get; set; }
        public int CustomerId { get; set; }
        public int PartitionId { get; set; }
        public bool RequiresAck { get; set; }
        public string NotificationType { get; set; }
        public string NotificationValue { get; set; }
        public DateTime OccuredOnUTC { get; set; }
        public DateTime OccuredOnLocal { get; set; }
        public DateTime StoredOn { get; set; }
        public DateTime? ExpiresOn { get; set; }
        public List<string> Metadata { get; set; }
        public string SourceType { get; set; }
    }
}
