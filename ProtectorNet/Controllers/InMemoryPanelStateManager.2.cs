using Microsoft.Extensions.Logging;
using ProtectorNet.Controllers.Gen1.Abstract;
using System.Collections.Concurrent;

namespace ProtectorNet.Controllers;

/// <summary>
/// Represents an implementation of IPanelStateManager which stores data in memory on the local server
/// </summary>
public class InMemoryPanelStateManager : IPanelStateManager
{
	#region Members

	private readonly StateManagerConfig _config;
	private readonly ILogger<IPanelSession> _log;

	/// <summary>
	/// Keyed by lower-cased MAC address, so there is one entry per panel regardless of letter case.
	/// </summary>
	private readonly ConcurrentDictionary<string, IPanelSession> connectedPanels;
	private readonly Timer _statusTimer;

	#endregion

	#region Constructor

	public InMemoryPanelStateManager(ILogger<IPanelSession> log, StateManagerConfig config)
	{
		_log = log;
		_config = config;
		connectedPanels = new ConcurrentDictionary<string, IPanelSession>();

		// A zero or negative interval disables the online-count log. Otherwise it logs at once and
		// then every interval.
		if(_config.PanelStateManagerReporterInterval > 0)
			_statusTimer = new Timer(UpdateStatusTimerElapsed, this, 0, _config.PanelStateManagerReporterInterval);
	}

	#endregion

	#region IPanelStateManager

	#region Event Handlers

	public event EventHandler<PanelDisconnectedEventArgs> Disconnected;

	#endregion

	#region Methods

	public Task<ushort> GetNextSessionId()
	{
		lock(connectedPanels)
		{
			// Returns the lowest id from 1 to 65534 that no connected panel holds. It returns 0
			// when all of them are taken.
			for(ushort i = 1; i < ushort.MaxValue; i++)
				if(!connectedPanels.Where(a => a.Value.SessionId == i).Any())
					return Task.FromResult(i);
		}

		// Return zero if we cant assign a session id
		return Task.FromResult((ushort)0);
	}

	public Task<IEnumerable<IPanelSession>> AllConnected()
	{
		return Task.FromResult(connectedPanels.Values.AsEnumerable());
	}

	public Task<IEnumerable<IPanelSession>> Connected(Guid tenantId)
	{
		// Filtering is deferred, so the sequence reflects the dictionary when it is enumerated,
		// not when this is called.
		return Task.FromResult(connectedPanels.Where(a => a.Value.TenantId == tenantId)
		                               .Select(a => a.Value)
		                               .AsEnumerable());
	}

	public IEnumerable<IPanelSession> ConnectedSync(Guid tenantId)
	{
		return connectedPanels.Where(a => a.Value.TenantId == tenantId)
		                      .Select(a => a.Value)
		                      .AsEnumerable();
	}

	public Task<bool> IsLoggedIn(string macAddress)
	{
		// Matches a lower-cased MAC across all tenants.
		return Task.FromResult(connectedPanels.Where(a => a.Value.MacAddress != null && a.Value.MacAddress.ToLower() == macAddress.ToLower()).Any());
	}

	public async Task<T> FindPanel<T>(Guid tenantId, string macAddress)
		where T : IPanelSession
	{
		var connected = await Connected(tenantId);
		return connected.OfType<T>()
		                .Where(a => a.MacAddress != null && a.MacAddress.ToLower() == macAddress.ToLower())
		                .FirstOrDefault();
	}

	public async Task<T> FindPanel<T>(Guid tenantId, uint panelId)
		where T : IPanelSession
	{
		var connected = await Connected(tenantId);

		var result = connected
		            .OfType<T>()
		            .Where(a => a.PanelId == panelId)
		            .FirstOrDefault();

		return result;
	}

	/// <summary>
	/// Returns false if a panel with the same MAC is already present. MacAddress must be non-null.
	/// </summary>
	public Task<bool> AddConnection(IPanelSession panel) { return Task.FromResult(connectedPanels.TryAdd(panel.MacAddress.ToLower(), panel)); }

	public Task<bool> RemoveConnection(IPanelSession panel, PanelDisconnectionReason disconnectReason)
	{
		IPanelSession? temp = null;

		// The mac address isnt always set
		if(!string.IsNullOrEmpty(panel.MacAddress))
		{
			var result = connectedPanels.TryRemove(panel.MacAddress.ToLower(), out temp);

			// Fires only when an entry was actually removed, as long as PanelId is nonzero.
			// The shallow clone lets handlers see the panel as it was at removal.
			if(result
			   && Disconnected != null
			   && panel.PanelId != 0) // Only Fire This For Authenticated Panels
				Disconnected(
					(panel as ICloneable).Clone() as IPanelSession,
					new PanelDisconnectedEventArgs
					{
						PanelId = panel.PanelId,
						DisconnectionReason = disconnectReason
					});

			return Task.FromResult(result);
		}

		// Without a MAC no entry can be found, so the panel is only marked inactive and false is
		// returned.
		panel.MarkAsInactive();
		return Task.FromResult(false);
	}

	#endregion

	#endregion

	#region Events

	/// <summary>
	/// This event Fires every X seconds where this number is read from the app settings.
	/// This serves as timer but also let's us know that the process is still running.
	/// </summary>
	/// <param name="state"></param>
	private void UpdateStatusTimerElapsed(object state) { _log.LogInformation("{0} Panels Online", connectedPanels.Count); }

	#endregion
}
