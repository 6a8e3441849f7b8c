/*
 * Sends push messages to one push-service host. Enqueue adds wrappers to a bounded blocking
 * collection, and one background loop started by Start sends them in order through WebPushClient,
 * signed with the customer's VAPID details. A 429 reply pauses the whole queue for the Retry-After
 * time, a 404 or 410 deletes the subscription, and other failures are logged. Stop cancels the
 * token, which ends the loop.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ProtectorNet.DateHelpers;
using WebPush;

namespace ProtectorNet.WebPush
{
    public class EndpointServerQueue
    {
        private readonly ITimeProvider _timeProvider;

        /// <summary>
        /// Never replaced: after Stop cancels it, a later Start's loop ends at once, as
        /// GetConsumingEnumerable throws on a cancelled token.
        /// </summary>
        private readonly CancellationTokenSource tokenSource;
        private readonly BlockingCollection<WebPushMessageWrapper> queue;
        private readonly WebPushClient webPushClient;
        private readonly IWebPushDataManager _dataManager;
        private readonly ILogger<WebPushMessageQueue> _log;

        /// <summary>
        /// At 300 waiting items TryAdd fails at once and Enqueue returns false.
        /// </summary>
        const int MaxInQueue = 300;
        /// <summary>
        /// Milliseconds, used when a 429 reply has no usable Retry-After header.
        /// </summary>
        const int DefaultRateLimitDelay = 30000;

        public EndpointServerQueue(IWebPushDataManager dataManager, ITimeProvider timeProvider, ILogger<WebPushMessageQueue> log, String host)
        {
            tokenSource = new CancellationTokenSource();
            _dataManager = dataManager;
            _timeProvider = timeProvider;
            _log = log;

            webPushClient = new WebPushClient();
            queue = new BlockingCollection<WebPushMessageWrapper>(MaxInQueue);

            Host = host;
        }

        /// <summary>
        /// Runs until the token is cancelled; cancellation makes GetConsumingEnumerable throw, and
        /// that exception is caught here so the loop ends quietly.
        /// </summary>
        private async void Queue()
        {
            try
            {
            foreach (WebPushMessageWrapper item in queue.GetConsumingEnumerable(tokenSource.Token))
            {
                try
                {
                    // The subject is the dealer's email as a mailto: URI, and the keys come from
                    // the customer record.
                    var vapidDetails = new VapidDetails("mailto:" + item.Customer.DealerEmail, item.Customer.VKey, item.Customer.VPKey);
                    var pushSub = new PushSubscription(item.Subscription.Endpoint, item.Subscription.PublicKey, item.Subscription.Auth);

                    var message = new PushNotification()
                    {
                        MessageType = item.MessageType,
                        Data = item.Data
                    };

                    await webPushClient.SendNotificationAsync(pushSub, JsonConvert.SerializeObject(message), vapidDetails, default);
                }
                catch (WebPushException e)
                {
                    switch (e.StatusCode)
                    {
                        case HttpStatusCode.TooManyRequests:
                            // Holds milliseconds, as Task.Delay takes them: a Retry-After of 120
                            // seconds gives 120000, and a date already past clamps to 0.
                            int delayInSeconds = DefaultRateLimitDelay;

                            var header = e.Headers.RetryAfter;
                            if (header != null)
                            {
                                if (header.Delta.HasValue)
                                    delayInSeconds = (int)Math.Max(0, header.Delta.Value.TotalMilliseconds);
                                else if (header.Date.HasValue)
                                    delayInSeconds = (int)Math.Max(0, (header.Date.Value - _timeProvider.UtcNow()).TotalMilliseconds);
                            }

                            _log.LogWarning("Exceeded push server {0} rate limit. Waiting {1} ms", Host, delayInSeconds);
                            // The single consumer waits, so every message for this host waits too;
                            // the item that got 429 is not queued again. Stop during the wait
                            // throws OperationCanceledException out of this catch to the outer
                            // handler.
                            await Task.Delay(delayInSeconds, tokenSource.Token);
                        break;

                        case HttpStatusCode.NotFound:
                        case HttpStatusCode.Gone:
                            _log.LogWarning(e.Message);
                            _log.LogWarning("Removing push subscription {0}, server reports no longer valid.", item.Subscription.Id);
                            // The server reports the subscription gone, so its row and cached
                            // entries are removed.
                            await _dataManager.DeletePushSubscription(item.TenantId, item.Subscription.AdministratorId, item.Subscription.Id);
                        break;

                        default:
                            _log.LogError(e, "Failed sending push notification for {0}", item.Subscription.Id);
                        break;
                    }
                }
                catch (Exception e)
                {
                    _log.LogError(e, "Failed sending push notification for {0}", item.Subscription.Id);
                }
            }
            }
            catch (OperationCanceledException)
            {
            }
        }

        public String Host {
            get;
            protected set;
        }

        public Int32 QueueDepth {
            get {
                return queue.Count;
            }
        }

        public Boolean Active
        {
            get;
            protected set;
        }

        public void Start()
        {
            if(Active)
                return;
            
            Active = true;
            // Queue is async void, so the task StartNew returns finishes at the loop's first
            // await, not when the loop ends.
            Task.Factory.StartNew(Queue);
        }

        public void Stop()
        {
            if(!Active)
                return;

            Active = false;
            tokenSource.Cancel();
        }

        public Boolean Enqueue(WebPushMessageWrapper message)
        {
            // A stopped queue refuses new work instead of holding items no loop will send.
            if(!Active)
                return false;

            return queue.TryAdd(message);
        }
    }
}
