/*
 * Routes trigger events from panels to code that is waiting for a matching trigger, using one
 * broadcast hub per tenant. Listen fetches or creates the tenant's MultiSubscriber in the tenant
 * cache and registers a Subscription with its own buffer. It then waits until a caller-supplied
 * predicate accepts a trigger or the timeout passes. Each Send overload wraps the panel event in
 * the trigger type that matches its status enum and publishes it to every Subscription registered
 * at that moment. A Subscription removes itself from the hub when it finishes, so a trigger
 * reaches only listeners that subscribed before it was sent and are still waiting.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Linking.Triggers;

namespace ProtectorNet.ACE.DataManager
{
    public class SubscribedTriggerManager : ISubscribedTriggerManager
    {
        /// <summary>
        /// Listen and every Send use this same key, so within one tenant they all share a single
        /// hub.
        /// </summary>
        private const string CACHE_ENTRY_KEY = "SubTrigger::Cache";
        private readonly ITenantCacheClient _tenantCacheClient;
        private readonly ITimeProvider _timeProvider;

        public SubscribedTriggerManager(ITimeProvider timeProvider, ITenantCacheClient tenantCacheClient)
        {
            _timeProvider = timeProvider;
            _tenantCacheClient = tenantCacheClient;
        }

        /// <summary>
        /// Returns the first trigger published after this call for which compareFunc returns true,
        /// or null if none arrives within timeout milliseconds; for example, 5000 waits up to five
        /// seconds. Triggers sent before the subscription exists are never seen.
        /// </summary>
        public async Task<DeviceTriggerBase> Listen(Guid tenantId, Func<IPanelSession, IPanelEvent, DeviceTriggerBase, Task<bool>> compareFunc, int timeout)
        { 
            //Is the subscription list created?
            var subscriberList = _tenantCacheClient.GetOrAdd(tenantId, CACHE_ENTRY_KEY, () => new MultiSubscriber());
            var subscriber = subscriberList.Subscribe();
            var result = await subscriber.Start(timeout, compareFunc);
            return result;
        }

        public async Task Send(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, IActor device, OutputTriggers status)
        {
            //Is the subscription list created?
            var subscriberList = _tenantCacheClient.GetOrAdd(tenantId, CACHE_ENTRY_KEY, () => new MultiSubscriber());
            // panelEvent is dereferenced here, so it must not be null. The device Id fills both id
            // arguments, and the trigger is stamped with the event's local time.
            subscriberList.Publish(session, panelEvent, new OutputTrigger(session, device.Id, device.Id, device.Name, status, panelEvent.EventDate.LocalDateTime));

        }
        public async Task Send(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, IActor device, FloorTriggers status)
        {
            //Is the subscription list created?
            var subscriberList = _tenantCacheClient.GetOrAdd(tenantId, CACHE_ENTRY_KEY, () => new MultiSubscriber());
            subscriberList.Publish(session, panelEvent, new FloorTrigger(session, device.Id, device.Id, device.Name, status, panelEvent.EventDate.LocalDateTime));
        }
        public async Task Send(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, IActor device, DoorTriggers status)
        {
            //Is the subscription list created?
            var subscriberList = _tenantCacheClient.GetOrAdd(tenantId, CACHE_ENTRY_KEY, () => new MultiSubscriber());
            // Unlike the other device overloads, the door trigger receives the whole panel event
            // rather than only its local date.
            subscriberList.Publish(session, panelEvent, new DoorTrigger(session, device.Id, device.Id, device.Name, status, panelEvent));
        }
        public async Task Send(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, IActor device, InputTriggers status)
        {
            //Is the subscription list created?
            var subscriberList = _tenantCacheClient.GetOrAdd(tenantId, CACHE_ENTRY_KEY, () => new MultiSubscriber());
            subscriberList.Publish(session, panelEvent, new InputTrigger(session, device.Id, device.Id, device.Name, status, panelEvent.EventDate.LocalDateTime));
        }

        public async Task Send(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, DoorBase door, IActor device, ReaderTriggers status, User user = null, Card card = null)
        {
            //Is the subscription list created?
            var subscriberList = _tenantCacheClient.GetOrAdd(tenantId, CACHE_ENTRY_KEY, () => new MultiSubscriber());
            // Reader triggers carry the door plus an optional user and card. The next overload
            // differs only in passing an elevator instead of a door.
            subscriberList.Publish(session, panelEvent, new ReaderTrigger(session, device.Id, device.Id, device.Name, status, panelEvent.EventDate.LocalDateTime, door, user, card));
        }
        public async Task Send(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, Elevator elevator, IActor device, ReaderTriggers status, User user = null, Card card = null)
        {
            //Is the subscription list created?
            var subscriberList = _tenantCacheClient.GetOrAdd(tenantId, CACHE_ENTRY_KEY, () => new MultiSubscriber());
            subscriberList.Publish(session, panelEvent, new ReaderTrigger(session, device.Id, device.Id, device.Name, status, panelEvent.EventDate.LocalDateTime, elevator, user, card));
        }

        public async Task Send(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, PanelTriggers status)
        {
            //Is the subscription list created?
            var subscriberList = _tenantCacheClient.GetOrAdd(tenantId, CACHE_ENTRY_KEY, () => new MultiSubscriber());
            // This is the only overload that tolerates a null panelEvent; the trigger is then
            // stamped with the time provider's current UTC time. The panel, not a device, supplies
            // the id and name.
            subscriberList.Publish(session, panelEvent, new PanelTrigger(session, panel.Id, panel.Id, panel.Name, status, panelEvent?.EventDate.LocalDateTime ?? _timeProvider.UtcNow()));
        }
    }
    /// <summary>
    /// Broadcast hub that holds the active subscriptions and copies each published trigger into
    /// every one of them. All list access goes through _collLock because Publish, Subscribe and
    /// Unsubscribe can run on different threads.
    /// </summary>
    public class MultiSubscriber
    {
        private readonly List<Subscription> _collection = new List<Subscription>();
        private readonly object _collLock = new object();

        public void Publish(IPanelSession session, IPanelEvent panelEvent, DeviceTriggerBase item)
        {
            // Posting to a BufferBlock does not wait for a consumer, so the lock is held only
            // while items are queued. Holding it keeps the list from changing during the loop.
            lock (_collLock)
            {
                foreach (Subscription s in _collection)
                {
                    s.Post(session, panelEvent, item);
                }
            }
        }

        public Subscription Subscribe()
        {
            // Each subscription gets its own buffer, so every listener receives every trigger
            // independently of the others.
            var dataSource = new BufferBlock<TriggerWrapper>();
            lock (_collLock)
            {
                Subscription sub = new Subscription(this, dataSource);
                _collection.Add(sub);
                return sub;
            }
        }

        private void Unsubscribe(Subscription subscription)
        {
            lock (_collLock)
            {
                // Once the subscription is removed, later Publish calls no longer post to its
                // buffer.
                _collection.Remove(subscription);
                try
                {
                    // Any exception from Dispose is swallowed so that removal from the list
                    // still takes effect.
                    subscription.Dispose();
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Represents one listener's view of the hub: a private buffer of wrapped triggers and a
        /// cancellation source that stops its receive loop. Start removes the subscription from the
        /// hub on both the match path and the timeout path.
        /// </summary>
        public class Subscription : IDisposable
        {
            private readonly ISourceBlock<TriggerWrapper> itemSource;
            private readonly MultiSubscriber source;
            private readonly CancellationTokenSource cancelSource = new CancellationTokenSource();

            internal Subscription(MultiSubscriber source, ISourceBlock<TriggerWrapper> block)
            { this.source = source; this.itemSource = block; }

            public void Dispose()
            {
                // Cancelling before disposing ends any pending ReceiveAsync or delay that still
                // holds the token.
                cancelSource.Cancel();
                cancelSource.Dispose();
            }

            internal void Post(IPanelSession session, IPanelEvent panelEvent, DeviceTriggerBase item)
            {
                // BufferBlock<T> supports multiple writers via Post2:
                // http://msdn.microsoft.com/en-us/library/hh194853(v=vs.110).aspx
                ((ITargetBlock<TriggerWrapper>)itemSource).Post(new TriggerWrapper(session, panelEvent, item));
            }

            /// <summary>
            /// Races a delay of timeout milliseconds against a loop that takes queued triggers in
            /// arrival order and asks compareFunc about each one.
            /// </summary>
            public async Task<DeviceTriggerBase> Start(int timeout, Func<IPanelSession, IPanelEvent, DeviceTriggerBase, Task<bool>> compareFunc)
            {
                var timeoutTask = Task.Delay(TimeSpan.FromMilliseconds(timeout), cancelSource.Token);
                // StartNew with an async lambda yields a task of a task. Unwrap returns the inner
                // task, so WhenAny sees the loop's real completion and result.
                var waitTask = Task.Factory.StartNew(async () =>
                {
                    while (true)
                    {
                        if (cancelSource.IsCancellationRequested)
                        {
                            break;
                        }

                        // Waits for the next posted trigger. Cancelling the token ends this wait
                        // with an exception, which is how the timeout path stops the loop.
                        var item = await itemSource.ReceiveAsync(cancelSource.Token);
                        if (await compareFunc.Invoke(item.Session, item.PanelEvent, item.Trigger))
                        {
                            // Once a match is found, completing the block marks it as accepting no
                            // further posts.
                            itemSource.Complete();
                            return item.Trigger;
                        }
                        // Non-matching items are skipped and the next queued item is examined
                        // at once.
                    }
                    return null;
                }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).Unwrap();

                if (await Task.WhenAny(timeoutTask, waitTask) == waitTask)
                {
                    // Unsubscribing before awaiting the result stops further posts to this buffer.
                    // If compareFunc threw, the await below rethrows that exception.
                    source.Unsubscribe(this);

                    var result = await waitTask;

                    return result;
                }
                else
                {
                    // The timeout was reached, so this cancels the receive loop, drops the
                    // subscription and returns null.
                    cancelSource.Cancel();
                    source.Unsubscribe(this);
                }
                return null;
            }
        }

        /// <summary>
        /// Carries the session and panel event alongside the trigger so that compareFunc can
        /// inspect all three.
        /// </summary>
        public class TriggerWrapper
        {
            public TriggerWrapper(IPanelSession session, IPanelEvent panelEvent, DeviceTriggerBase trigger)
            {
                Session = session;
                Trigger = trigger;
                PanelEvent = panelEvent;
            }
            public IPanelSession Session { get; }
            public DeviceTriggerBase Trigger { get; }

            public IPanelEvent PanelEvent { get; }
        }
    }
}
