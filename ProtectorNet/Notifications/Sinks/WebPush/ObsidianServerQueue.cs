/*
 * Relays web push messages to one Obsidian host through a SignalR client feature, using a bounded
 * channel of 1000 with one background reader. Enqueue never blocks: it accepts only while Active
 * and returns false when the queue is full or stopped. Start launches the reader once; Stop
 * completes the writer and cancels the reader, so messages still queued are not sent. Each
 * message's first data item is reshaped through JSON into the local WebPushNotification before
 * sending.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ProtectorNet.Obsidian;
using ProtectorNet.Obsidian.Features;
using ProtectorNet.WebPush;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace ProtectorNet.Notifications.Sinks.WebPush
{
    public class ObsidianServerQueue : IServerQueue
    {
        private const int MaxInQueue = 1000;

        private readonly Channel<WebPushMessageWrapper> queue;
        private readonly ObsidianSignalRClientV2 _obsidianSignalRClientV2;
        private readonly ILogger<ObsidianServerQueue> _logger;

        private readonly CancellationTokenSource _tokenSource = new CancellationTokenSource();

        public bool Active { get; protected set; }

        public string Host { get; protected set; }


        public ObsidianServerQueue(string host, ObsidianSignalRClientV2 obsidianSignalRClientV2, ILogger<ObsidianServerQueue> logger)
        {
            // Because Enqueue uses TryWrite, the Wait full mode makes a full channel reject the
            // new write rather than evict older items. SingleReader matches the one
            // ProcessQueueAsync loop.
            queue = Channel.CreateBounded<WebPushMessageWrapper>(
                new BoundedChannelOptions(MaxInQueue)
                {
                    SingleReader = true,
                    FullMode = BoundedChannelFullMode.Wait
                });

            Host = host;
            _obsidianSignalRClientV2 = obsidianSignalRClientV2;
            _logger = logger;
        }

        private async Task ProcessQueueAsync()
        {
            try
            {
                // The push feature is fetched once for the whole run of the reader.
                var pushNotification = _obsidianSignalRClientV2.GetFeature<PushNotifications>();

                await foreach (var item in queue.Reader.ReadAllAsync(_tokenSource.Token))
                    try
                    {
                        // An administrator's token comes as PushToken; a phone's device token added
                        // as a subscription (/api/Obsidian/AddDeviceToken) is kept as its Auth.
                        // Messages with neither are skipped silently.
                        var pushToken = item.PushToken ?? item.Subscription?.Auth;
                        if (pushToken != null)
                        {
                            //data in obsidian client should be single - being sent only one item in it

                            string serializedData = JsonConvert.SerializeObject(item.Data.ToArray().FirstOrDefault());
                            // The JSON round trip maps whatever object the data holds onto the
                            // local WebPushNotification shape by property name; a null first item
                            // deserializes to null and is skipped.
                            var webPushNotification = JsonConvert.DeserializeObject<WebPushNotification>(serializedData);

                            if (webPushNotification != null)
                                await pushNotification.SendPushNotification(
                                    pushToken,
                                    webPushNotification.SourceType,
                                    webPushNotification.Message,
                                    webPushNotification.OccuredOnUTC.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        // Per-item failures are logged at debug level, and the loop continues with
                        // the next message.
                        _logger.LogDebug(ex, "Failed sending push notification through Obsidian");
                    }
            }
            catch (OperationCanceledException)
            { /* normal shutdown */ }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Obsidian push queue stopped unexpectedly");
            }
        }

        /// <summary>
        /// Set to 1 after a drop warning is logged and back to 0 after any successful write, so the
        /// warning appears once each time the queue fills.
        /// </summary>
        private int _droppingLogged;

        public bool Enqueue(WebPushMessageWrapper message)
        {
            if (!Active)
                return false;

            if (queue.Writer.TryWrite(message))
            {
                Interlocked.Exchange(ref _droppingLogged, 0);
                return true;
            }


            // Exchange returns the previous value, so only the first drop since the last
            // successful write logs: 0 gives a warning and sets 1, and later drops see 1 and stay
            // quiet.
            if (Interlocked.Exchange(ref _droppingLogged, 1) == 0)
                _logger.LogWarning("Obsidian push queue is full ({MaxInQueue} waiting); new push notifications are dropped until it drains", MaxInQueue);
            return false;
        }

        public void Start()
        {
            if (Active)
                return;

            Active = true;

            // The reader runs in the background; its task is not awaited, and it handles its own
            // errors.
            _ = ProcessQueueAsync();
        }

        public void Stop()
        {
            if (!Active)
                return;

            Active = false;
            // Completing the writer makes later TryWrite calls fail. Cancelling the token ends
            // ReadAllAsync even if items remain, through the OperationCanceledException caught in
            // ProcessQueueAsync.
            queue.Writer.TryComplete();
            _tokenSource.Cancel();
        }
    }

    /// <summary>
    /// Target of the JSON round trip; the sender reads only SourceType, Message and OccuredOnUTC
    /// from it.
    /// </summary>
    public class WebPushNotification
    {
        public int Id { get; set; }
        public string Message { get; set; }
        public string UniqueId { get; set; }
        public int CustomerId { get; set; }
        public int PartitionId { get; set; }
        public bool RequiresAck { get; set; }
        public string NotificationType { get; set; }
        public string NotificationValue { get; set; }
        public DateTime OccuredOnUTC { get; set; }
        public DateTime OccuredOnLocal { get; set; }
        public DateTime StoredOn { get; set; }
        public object ExpiresOn { get; set; }
        public System.Collections.Generic.List<object> Metadata { get; set; }
        public string SourceType { get; set; }

    }
}
