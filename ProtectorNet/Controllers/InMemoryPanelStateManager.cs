/*
 * Keeps connected panel sessions in a concurrent dictionary keyed by lower-cased MAC address and
 * answers lookups by tenant, MAC or panel id. Session ids are the lowest value from 1 upward not
 * held by a connected session. Removing a session raises Disconnected with a copy of it. When a
 * reporting interval is configured, a timer logs how many panels are online.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Status;
using System.Collections.Concurrent;


namespace ProtectorNet.Controllers
{
    public class InMemoryPanelStateManager : IPanelStateManager
    {
        private readonly StateManagerConfig _config;
        private readonly ILogger<IPanelSession> _log;
        private readonly ConcurrentDictionary<string, IPanelSession> connectedPanels;
        private readonly Timer _statusTimer;

        

        public InMemoryPanelStateManager(ILogger<IPanelSession> log, StateManagerConfig config)
        {
            _log = log;
            _config = config;
            connectedPanels = new ConcurrentDictionary<string, IPanelSession>(); //Lock not required using a concurrent dictionary
            // Zero or negative disables reporting and leaves _statusTimer null.
            if (_config.PanelStateManagerReporterInterval > 0)
                _statusTimer = new Timer(UpdateStatusTimerElapsed, this, 0, _config.PanelStateManagerReporterInterval);
        }

        public event EventHandler<PanelDisconnectedEventArgs>? Disconnected;


        public Task<ushort> GetNextSessionId()
        {
            // The lock makes concurrent callers scan one at a time; for example, if sessions hold
            // ids 1, 2 and 4, the scan returns 3.
            lock (connectedPanels)
            {
                for (ushort i = 1; i < ushort.MaxValue; i++)
                {
                    if (!connectedPanels.Where(a => a.Value.SessionId == i).Any())
                        return Task.FromResult(i);
                }
            }

            // 0 means ids 1 through 65534 are all taken, and MarkAsActive rejects it.
            return Task.FromResult<ushort>(0);
        }

        public Task<IEnumerable<IPanelSession>> AllConnected()
        {
            return Task.FromResult(connectedPanels.Values.AsEnumerable());
        }

        public Task<IEnumerable<IPanelSession>> Connected(Guid tenantId)
        {
            // The query is deferred over the live dictionary, so enumerating it later reflects
            // later adds and removals.
            return Task.FromResult(connectedPanels.Where(a => a.Value.TenantId == tenantId).Select(a => a.Value).AsEnumerable());
        }

        public IEnumerable<IPanelSession> ConnectedSync(Guid tenantId)
        {
            return connectedPanels.Where(a => a.Value.TenantId == tenantId).Select(a => a.Value);
        }


        /// <summary>
        /// MACs are compared without regard to case by lower-casing both sides, and the search
        /// covers every tenant.
        /// </summary>
        public Task<bool> IsLoggedIn(string macAddress) => Task.FromResult(connectedPanels.Where(a => a.Value.MacAddress != null && a.Value.MacAddress.ToLower() == macAddress.ToLower()).Any());

        public async Task<T?> FindPanel<T>(Guid tenantId, string macAddress) where T : IPanelSession
        {
            var connected = await Connected(tenantId);
            // Also compares MACs without regard to case, and returns the default when no session
            // of type T matches.
            return connected.OfType<T>().Where(a => a.MacAddress != null && a.MacAddress.ToLower() == macAddress.ToLower()).FirstOrDefault();
        }

        public async Task<List<IPanelSession>> FindAllPanelsByTenant(Guid tenantId)
        {
            var connected = await Connected(tenantId);
            return connected.ToList();
        }

        public async Task<T?> FindPanel<T>(Guid tenantId, uint panelId) where T : IPanelSession
        {
            var connected = await Connected(tenantId);
            return connected.OfType<T>().Where(a => a.PanelId == panelId).FirstOrDefault();
        }


        public Task<bool> AddConnection(IPanelSession panel)
        {
            // Returns false and keeps the existing session if the same MAC, in any letter case, is
            // already present.
            return Task.FromResult(connectedPanels.TryAdd(panel.MacAddress.ToLower(), panel));
        }

        public Task<bool> RemoveConnection(IPanelSession panel, PanelDisconnectionReason disconnectReason)
        {
            IPanelSession removedItem = null;
            if (!string.IsNullOrEmpty(panel.MacAddress))
            {
                var result = connectedPanels.TryRemove(panel.MacAddress.ToLower(), out removedItem);
                // No event is raised for sessions without a panel id. Handlers receive a shallow
                // clone as sender, so later reassignments of the live session's fields do not show
                // in it.
                if (result && Disconnected != null && panel.PanelId != 0)
                {
                    Disconnected(((ICloneable)panel).Clone(), new PanelDisconnectedEventArgs() { PanelId = panel.PanelId, DisconnectionReason = disconnectReason });
                }
                // True only when a session was removed for this MAC.
                return Task.FromResult(result);
            }
            else
                panel.MarkAsInactive();

            return Task.FromResult(false);
        }

        private void UpdateStatusTimerElapsed(object state)
        {
            // Runs once immediately and then every PanelStateManagerReporterInterval milliseconds.
            _log.LogInformation("{0} Panels Online", connectedPanels.Count);
        }


    }
}
