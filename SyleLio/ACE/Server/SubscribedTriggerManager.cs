/*
 * Connects panel events to callers waiting for them. Listen subscribes to the tenant's
 * MultiSubscriber, which the tenant cache holds under one fixed key and creates on first use. It
 * then waits up to the timeout for a trigger that the compare function accepts. Each Send overload
 * builds a trigger for one kind of device state and publishes it, with its session and event, to
 * every current listener of that tenant. A trigger sent while nobody listens reaches no one.
 */
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Linking.Triggers;
using System.Threading.Tasks.Dataflow;

namespace ProtectorNet.ACE.Server
{
    public class SubscribedTriggerManager: ISubscribedTriggerManager
    {
        /// <summary>
        /// There is one key per tenant, so all listeners of a tenant share one MultiSubscriber.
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
        /// The timeout is in milliseconds, as Subscription.Start uses it; the result is null when
        /// the timeout passes without a match.
        /// </summary>
        public async Task<DeviceTriggerBase?> Listen(Guid tenantId, Func<IPanelSession, IPanelEvent, DeviceTriggerBase, Task<bool>> compareFunc, int timeout)
        {
            MultiSubscriber collection = _tenantCacheClient.GetOrAdd(tenantId, CACHE_ENTRY_KEY, () => new MultiSubscriber());
            
            // Subscribing before Start means events published from this point on are buffered for
            // this listener.
            var subscription = collection.Subscribe();
            return await subscription.Start(timeout, compareFunc);
        }

        /// <summary>
        /// Nothing here is awaited; Publish only posts into buffers, so the returned task has
        /// already completed.
        /// </summary>
        public async Task Send(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, IActor device, OutputTriggers status)
        {
            MultiSubscriber collection = _tenantCacheClient.GetOrAdd(tenantId, CACHE_ENTRY_KEY, () => new MultiSubscriber());
            
            // The device id fills both id arguments, and the trigger's time is the event's local
            // date time.
            collection.Publish(session, panelEvent, new OutputTrigger(session, device.Id, device.Id, device.Name, status, panelEvent.EventDate.LocalDateTime));
        }

        public async Task Send(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, IActor device, FloorTriggers status)
        {
            MultiSubscriber collection = _tenantCacheClient.GetOrAdd(tenantId, CACHE_ENTRY_KEY, () => new MultiSubscriber());
           
            collection.Publish(session, panelEvent, new FloorTrigger(session, device.Id, device.Id, device.Name, status, panelEvent.EventDate.LocalDateTime));
        }

        public async Task Send(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, IActor device, DoorTriggers status)
        {
            MultiSubscriber collection = _tenantCacheClient.GetOrAdd(tenantId, CACHE_ENTRY_KEY, () => new MultiSubscriber());
           
            // Door triggers receive the whole panel event rather than only its time.
            collection.Publish(session, panelEvent, new DoorTrigger(session, device.Id, device.Id, device.Name, status, panelEvent));
        }

        public async Task Send(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, IActor device, InputTriggers status)
        {
            MultiSubscriber collection = _tenantCacheClient.GetOrAdd(tenantId, CACHE_ENTRY_KEY, () => new MultiSubscriber());

            collection.Publish(session, panelEvent, new InputTrigger(session, device.Id, device.Id, device.Name, status, panelEvent.EventDate.LocalDateTime));
        }

        /// <summary>
        /// This reader trigger is tied to a door and carries the user and card from the read when
        /// they are given.
        /// </summary>
        public async Task Send(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, DoorBase door, IActor device, ReaderTriggers status, User? user = null, Card? card = null)
        {
            MultiSubscriber collection = _tenantCacheClient.GetOrAdd(tenantId, CACHE_ENTRY_KEY, () => new MultiSubscriber());

            collection.Publish(session, panelEvent, new ReaderTrigger(session, device.Id, device.Id, device.Name, status, panelEvent.EventDate.LocalDateTime, door, user, card));
        }

        public async Task Send(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, Elevator elevator, IActor device, ReaderTriggers status, User? user = null, Card? card = null)
        {
            MultiSubscriber collection = _tenantCacheClient.GetOrAdd(tenantId, CACHE_ENTRY_KEY, () => new MultiSubscriber());

            // This works as the door reader overload above, but ties the trigger to an elevator.
            collection.Publish(session, panelEvent, new ReaderTrigger(session, device.Id, device.Id, device.Name, status, panelEvent.EventDate.LocalDateTime, elevator, user, card));
        }

        public async Task Send(Guid tenantId, IPanelEvent panelEvent, IPanelSession session, Site site, HardwarePanel panel, PanelTriggers status)
        {
            MultiSubscriber collection = _tenantCacheClient.GetOrAdd(tenantId, CACHE_ENTRY_KEY, () => new MultiSubscriber());
            
            // Panel triggers use the panel's own id and name. panelEvent may be null here, in
            // which case the time falls back to the time provider's UtcNow, converted to local time.
            collection.Publish(session, panelEvent, new PanelTrigger(session, panel.Id, panel.Id, panel.Name, status, panelEvent?.EventDate.LocalDateTime ?? _timeProvider.UtcNow().ToLocalTime()));
        }
    }
}
