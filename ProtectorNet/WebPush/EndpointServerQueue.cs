/*
 * Sends web push messages for one push server host through a bounded in-memory channel that a
 * single background loop drains. Start launches the loop, Enqueue writes without waiting, and Stop
 * completes the channel and cancels the loop's token. Each item is signed with the dealer's VAPID
 * keys and sent as JSON. A 429 reply pauses the whole loop for the server's Retry-After time, and
 * a 404 or 410 reply deletes the subscription through the data manager. A failure on one item is
 * logged and does not end the loop.
 */
using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http.Headers;
using System.Threading.Channels;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using WebPush;
using ProtectorNet.Lang;
using ProtectorNet.DateHelpers;
using ProtectorNet.Notifications.Sinks.WebPush;

namespace ProtectorNet.WebPush
{
    public class EndpointServerQueue : IServerQueue
    {
        readonly ITimeProvider _timeProvider;
        
        /// <summary>
        /// Channel capacity: once 300 items are waiting, Enqueue's TryWrite returns false instead
        /// of blocking.
        /// </summary>
        const int MaxInQueue = 300;
        /// <summary>
        /// Pause in milliseconds (30 seconds) used when a 429 reply carries no usable Retry-After
        /// header.
        /// </summary>
        const int DefaultRateLimitDelay = 30000;

        readonly CancellationTokenSource tokenSource;
        readonly Channel<WebPushMessageWrapper> queue;
        readonly WebPushClient webPushClient;

        readonly IWebPushDataManager _dataManager;
        readonly ILogger<WebPushMessageQueue> _log;

        public EndpointServerQueue(IWebPushDataManager dataManager, ITimeProvider timeProvider, ILogger<WebPushMessageQueue> log, string host)
        {
            tokenSource = new CancellationTokenSource();

            _dataManager = dataManager;
            _timeProvider = timeProvider;
            _log = log;

            webPushClient = new();

            // SingleReader matches the one ProcessQueueAsync loop. With FullMode Wait, TryWrite
            // fails on a full channel rather than dropping older items.
            queue = Channel.CreateBounded<WebPushMessageWrapper>(new BoundedChannelOptions(MaxInQueue)
            {
                SingleReader = true,
                FullMode = BoundedChannelFullMode.Wait
            });

            Host = host;
        }

        async Task ProcessQueueAsync()
        {
            try
            {
                // Ends when Stop completes the writer or cancels the token. Items are awaited one
                // at a time, so a rate-limit delay inside SendAsync holds back every later item
                // for this host.
                await foreach (WebPushMessageWrapper item in queue.Reader.ReadAllAsync(tokenSource.Token))
                {
                    try
                    {
                        await SendAsync(item);
                    }
                    catch (OperationCanceledException) when (tokenSource.IsCancellationRequested)
                    {
                        // Cancellation caused by Stop is rethrown so the outer catch ends the
                        // loop. Any other exception is logged and the loop carries on.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        _log.LogError(ex, "Failed handling push notification for {0}", item.Subscription?.Id);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        async Task SendAsync(WebPushMessageWrapper item)
        {
            try
            {
            // The subject is "mailto:" plus the dealer's email, and VKey and VPKey are passed as
            // the VAPID public and private keys.
            VapidDetails vapidDetails = new VapidDetails("mailto:" + item.Customer.DealerEmail, item.Customer.VKey, item.Customer.VPKey);
            // Endpoint, PublicKey and Auth come straight from the stored browser subscription.
            PushSubscription pushSub = new PushSubscription(item.Subscription.Endpoint, item.Subscription.PublicKey, item.Subscription.Auth);

            PushNotification message = new PushNotification()
            {
                        MessageType = item.MessageType,
                Data = item.Data
            };

                // The payload is the serialized PushNotification, so its Title defaults to the
                // product name.
                await webPushClient.SendNotificationAsync(pushSub, JsonConvert.SerializeObject(message), vapidDetails);
            }
            catch (WebPushException e)
            {
                switch (e.StatusCode)
                {
                    // rate limit exceeded
                    case HttpStatusCode.TooManyRequests:
                        int delay = DefaultRateLimitDelay;

                        RetryConditionHeaderValue header = e.Headers.RetryAfter;
                        
                        if (header != null)
                        {
                            // Retry-After is either a delta or a date. A delta of 120 seconds
                            // gives 120000 ms. A date is converted to milliseconds from the time
                            // provider's current UTC time.
                            if (header.Delta.HasValue)
                                delay = (int) header.Delta.Value.TotalMilliseconds;
                            else if (header.Date.HasValue)
                                delay = (int) (header.Date.Value - _timeProvider.UtcNow()).TotalMilliseconds;
                        }
                        
                        // A Retry-After date already in the past gives a negative delay, which is
                        // clamped to 0 so Task.Delay accepts it.
                        delay = Math.Max(delay, 0);
                        
                        _log.LogWarning("Exceeded push server {0} rate limit. Waiting {1} ms", Host, delay);
                        // A cancellation thrown here comes from inside a catch block, so the
                        // catch(Exception) below does not see it. It reaches ProcessQueueAsync and
                        // ends the loop. Otherwise the loop moves on to the next item after the
                        // wait.
                        await Task.Delay(delay, tokenSource.Token);
                        break;

                case HttpStatusCode.NotFound:
                case HttpStatusCode.Gone:
                        _log.LogWarning(e.Message);
                        _log.LogWarning("Removing push subscription {0}, server reports no longer valid.", item.Subscription.Id);

                        // Deleting also clears the tenant's cached subscription lists, so later
                        // sends no longer read this subscription from the cache.
                        await _dataManager.DeletePushSubscription(item.TenantId, item.Subscription.AdministratorId, item.Subscription.Id);

                        break;

                    default:
                        _log.LogError(e, "Failed sending push notification for {0}", item.Subscription.Id);
                        break;
                }
            }
            catch (Exception e)
            {
                // Also catches failures outside the web push call, such as building the VAPID
                // details or the subscription from the wrapper.
                _log.LogError(e, "Failed sending push notification for {0}", item.Subscription.Id);
            }
        }

        #region Public API

        public string Host { get; protected set; }
        
        /// <summary>
        /// Counts only the items still waiting in the channel, not the one currently being sent.
        /// </summary>
        public int QueueDepth => queue.Reader.Count;
        
        public bool Active { get; protected set; }

        public void Start()
        {
            if (Active)
                return;

            Active = true;

            // The call is not awaited: the loop runs in the background and Start returns at once.
            ProcessQueueAsync();
        }
        
        public void Stop()
        {
            if (!Active)
                return;

            Active = false;
            
            queue.Writer.TryComplete();
        
            // Completing the writer first refuses new writes. Cancelling then interrupts a pending
            // read or a rate-limit delay, so items still queued are not sent.
            tokenSource.Cancel();
        }
        
        public bool Enqueue(WebPushMessageWrapper message)
        {
            if (!Active)
                return false;

            // Returns false when the queue is stopped or when the 300-item channel is full; the
            // message is then not queued.
            return queue.Writer.TryWrite(message);
        }
        
        #endregion
    }
}
