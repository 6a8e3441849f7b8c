/*
 * Fans out published triggers to every current listener. Subscribe gives each listener a
 * Subscription with its own BufferBlock. Publish posts the same trigger, with its session and
 * event, into every buffer under a lock. Start reads the buffer until the compare function accepts
 * an item or the timeout passes. It then removes the subscription from the list, so later
 * publishes skip it.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Linking.Triggers;
using System.Threading.Tasks.Dataflow;

namespace ProtectorNet.ACE.Server
{
    public class MultiSubscriber
    {
        /// <summary>
        /// Publish, Subscribe and Unsubscribe all take _collLock, so the list cannot change while
        /// Publish loops over it.
        /// </summary>
        private readonly List<Subscription> _collection = new List<Subscription>();
        private readonly object _collLock = new object();

        public class Subscription : IDisposable
        {
            /// <summary>
            /// This is the BufferBlock created in Subscribe; Post casts it back to a target in
            /// order to write into it.
            /// </summary>
            private readonly ISourceBlock<TriggerWrapper> itemSource;
            private readonly MultiSubscriber source;
            private readonly CancellationTokenSource cancelSource = new CancellationTokenSource();

            internal Subscription(MultiSubscriber source, ISourceBlock<TriggerWrapper> block)
            {
                this.source = source;
                this.itemSource = block;
            }

            /// <summary>
            /// The body is empty, so the Dispose call in Unsubscribe has no effect.
            /// </summary>
            public void Dispose()
            {
            }

            internal void Post(IPanelSession session, IPanelEvent panelEvent, DeviceTriggerBase item)
            {
                ((ITargetBlock<TriggerWrapper>)itemSource).Post(new TriggerWrapper(session, panelEvent, item));
            }

            /// <summary>
            /// The timeout is in milliseconds. Items are checked in arrival order, and a
            /// non-matching item is discarded and followed by a 100 ms pause. For example, with a
            /// 1000 ms timeout about ten non-matching items can be checked before time runs out.
            /// </summary>
            public async  Task<DeviceTriggerBase?> Start(int timeout, Func<IPanelSession, IPanelEvent, DeviceTriggerBase, Task<bool>> compareFunc)
            {
                var timeoutTask = Task.Delay(TimeSpan.FromMilliseconds(timeout), cancelSource.Token);
                // StartNew with an async lambda returns Task<Task<...>>. Unwrap gives the inner
                // task, which completes with the matched trigger.
                var waitTask = Task.Factory.StartNew(async () =>
                {
                    while(true)
                    {
                        if (cancelSource.IsCancellationRequested)
                        {
                            break;
                        }

                        var item = await itemSource.ReceiveAsync(cancelSource.Token);

                        if (await compareFunc(item.Session, item.PanelEvent, item.Trigger))
                        {
                            // Once the buffer is completed after a match, later posts to it are
                            // rejected.
                            itemSource.Complete();
                            return item.Trigger;
                        }

                        await Task.Delay(100);
                    }
                    return null;
                }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).Unwrap();

                // Whichever task finishes first decides the result, and the subscription is
                // removed in both cases.
                if(await Task.WhenAny(timeoutTask, waitTask) == waitTask)
                {
                    source.Unsubscribe(this);
                    return await waitTask;
                }
                else
                {
                    source.Unsubscribe(this);
                    cancelSource.Cancel();
                    return null;
                }
            }
        }

        /// <summary>
        /// BufferBlock has no bound, so Post returns without waiting while the lock is held.
        /// </summary>
        public void Publish(IPanelSession session, IPanelEvent panelEvent, DeviceTriggerBase item)
        {
            lock (_collLock)
            {
                foreach(Subscription subscription in _collection)
                {
                    subscription.Post(session, panelEvent, item);
                }
            }

        }

        /// <summary>
        /// The block is created outside the lock, because only the list add needs it.
        /// </summary>
        public Subscription Subscribe()
        {
            var block = new BufferBlock<TriggerWrapper>();
            lock (_collLock)
            {
                Subscription subscription = new Subscription(this, block);
                _collection.Add(subscription);
                return subscription;
            }
        }

        /// <summary>
        /// This private method is reachable from the nested Subscription class. Removing a
        /// subscription that is already gone does nothing, and Dispose errors are swallowed once
        /// removal is done.
        /// </summary>
        private void Unsubscribe(Subscription subscription)
        {
            lock (_collLock)
            {
                _collection.Remove(subscription);
                try
                {
                    subscription.Dispose();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Carries one published trigger, together with its session and panel event, to a
        /// listener's compare function.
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
