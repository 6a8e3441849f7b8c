/*
 * Tracks which panels need a firmware update and passes update progress on to each panel's status
 * entity. Per-tenant lists of out-of-date panels live in a plain dictionary guarded by a one-slot
 * semaphore. Connected edits these lists, NeedsUpdate reads them, and a one-minute timer prunes
 * panels that are no longer installed and reports each tenant's status. A concurrent dictionary
 * keyed "tenantId:panelId" holds one PanelUpdateSession per panel being updated. The two Notify
 * methods register entries, the UDP server's login event binds a server session id to an entry,
 * and its status and disconnect events update or remove that entry.
 */
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Controllers.LiveFirmwareUpdate;
using ProtectorNet.UDPFirmwareUpdater.Server;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.DateHelpers;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.StatusManager.Abstract.Enums;
using ProtectorNet.UDPFirmwareUpdater;

namespace ProtectorNet.Controllers {
	public class FirmwareUpdateNotifier : IFirmwareUpdateNotifier {
		private const int StatusTimerInterval = 60 * 1000;

		/// <summary>
		/// Guards outOfDatePanels, a plain Dictionary that is reached from timer callbacks and from
		/// async callers.
		/// </summary>
		private readonly SemaphoreSlim _lock = new SemaphoreSlim (1);

		private readonly Timer statusTimer;

		/// <summary>
		/// Keys use the same "tenantId:panelId" format as PanelUpdateSession.Id, and the disconnect
		/// handler relies on that when it removes entries.
		/// </summary>
		private readonly ConcurrentDictionary<string, PanelUpdateSession> clients;

		/// <summary>
		/// Maps a tenant id to the panels reported out of date; it is read and written only while
		/// _lock is held.
		/// </summary>
		private readonly Dictionary<Guid, List<PanelFirmwareDetails>> outOfDatePanels = new ();

		private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;

		private readonly IUDPFirmwareUpdateServer _updateServer;

		private readonly IRealtimeNotificationReporter _realTimeReporter;

		private readonly IPanelDataManager _panelDataManager;

		private readonly ITenantDatabaseLocator _dbLocator;

		private readonly ILogger<FirmwareUpdateNotifier> _log;

		private readonly UDPFirmwareServerSettings _settings;

		private readonly IStatusTracker _statusTracker;

		private readonly ITimeProvider _timeProvider;

		public FirmwareUpdateNotifier (ILogger<FirmwareUpdateNotifier> log, IPanelDataManager panelDataManager, IMultiTenantConfigurationManager multiTenantConfigurationManager, IUDPFirmwareUpdateServer updateServer, IRealtimeNotificationReporter realtimeReporter, ITenantDatabaseLocator dbLocator, UDPFirmwareServerSettings settings, IStatusTracker statusTracker, ITimeProvider timeProvider) {
			_log = log;
			_multiTenantConfigurationManager = multiTenantConfigurationManager;
			_updateServer = updateServer;
			_panelDataManager = panelDataManager;
			_realTimeReporter = realtimeReporter;
			_dbLocator = dbLocator;
			_settings = settings;

			// Fires one minute after construction and then every minute.
			statusTimer = new Timer (TimerElapsed, this, StatusTimerInterval, StatusTimerInterval);
			_statusTracker = statusTracker;
			_timeProvider = timeProvider;

			clients = new ConcurrentDictionary<string, PanelUpdateSession> ();

			updateServer.ClientLoggedIn += UpdateServer_ClientLoggedIn;
			updateServer.ClientDisconnected += UpdateServer_ClientDisconnected;
			updateServer.ClientStatus += UpdateServer_ClientStatus;
		}

		private async void TimerElapsed (object state)
		{
			// Runs as async void on a timer thread. The lock keeps it from overlapping Connected
			// or NeedsUpdate, and every exception is caught and logged below.
			await _lock.WaitAsync ();
			try {
				foreach (Guid tenant in outOfDatePanels.Keys)
				{
					if (outOfDatePanels [tenant] == null || outOfDatePanels [tenant].Count == 0)
						continue;
					
					// Captured before pruning, so the reported customer id comes from the first
					// listed panel even if that panel is removed below.
					PanelFirmwareDetails tenantConfig = outOfDatePanels[tenant].FirstOrDefault();

					using (MainDatabaseContext context = await _dbLocator.LocateDatabase(tenant)) {
						// Collects the MACs of installed, undeleted panels, lowercased so the
						// comparison below ignores case.
						List<string> macsOnSystem = await context.Panels.Where (a => a.DeletedOn == null && a.Installed).Select(a => a.PanelMacAddress.ToLower()).ToListAsync();

						// Iterates over a copy, because removing items from the list being
						// enumerated would throw.
						List<PanelFirmwareDetails> tempPanelList = outOfDatePanels[tenant].ToList();

						foreach (PanelFirmwareDetails panel in tempPanelList)
						{
							if (panel == null || string.IsNullOrEmpty(panel.MacAddress))
								continue;
							
							if (!macsOnSystem.Contains(panel.MacAddress.ToLower()))
							{
								outOfDatePanels[tenant].Remove(panel);
							}
						}
					}
					
					// Reports true while any panel of the tenant is still out of date.
					await _realTimeReporter.FirmwareStatus (tenant, tenantConfig.CustomerId, outOfDatePanels [tenant].Count > 0);
				}
			} catch (Exception ex) {
				_log.LogError (ex, "Firmware Update Status Timer Exception {0}", ex.InnerException?.Message ?? ex.Message);
			} finally {
				_lock.Release ();
			}
		}
		/// <summary>
		/// Records whether a connecting panel is out of date. It adds the panel's MAC to the
		/// tenant's list once, or removes every entry with that MAC. It then drops any update
		/// session for the panel and reports the tenant's status. MAC comparison here is
		/// case-sensitive, unlike the timer's pruning.
		/// </summary>
		public async Task Connected (IGen1PanelSession session, bool outOfDate)
		{
			await _lock.WaitAsync ();
			try {
				if (!outOfDatePanels.ContainsKey (session.TenantId))
					outOfDatePanels [session.TenantId] = new List<PanelFirmwareDetails> ();

				if (outOfDate) {
					if (!outOfDatePanels [session.TenantId].Where (e => e.MacAddress == session.MacAddress).Any ())
						outOfDatePanels [session.TenantId].Add (new PanelFirmwareDetails (session));
				} else {
					outOfDatePanels [session.TenantId].RemoveAll (e => e.MacAddress == session.MacAddress);
				}

				clients.TryRemove ($"{session.TenantId}:{session.PanelId}", out PanelUpdateSession client);

				await _realTimeReporter.FirmwareStatus (session.TenantId, session.CustomerId, outOfDatePanels [session.TenantId].Count > 0);
			} finally {
				_lock.Release ();
			}
		}

		/// <summary>
		/// Returns true only if the panel's MAC is listed for its tenant; an unknown tenant gives
		/// false.
		/// </summary>
		public async Task<bool> NeedsUpdate (IGen1PanelSession session)
		{
			await _lock.WaitAsync ();
			try {
				if (!outOfDatePanels.ContainsKey (session.TenantId))
					return false;
				
				return outOfDatePanels [session.TenantId].Where (e => e.MacAddress == session.MacAddress).Any ();
			} finally {
				_lock.Release ();
			}
		}

		/// <summary>
		/// Prepares tracking for an in-process update. It subscribes to the panel's update manager,
		/// then creates or refreshes the panel's entry from the session. It links the entry to the
		/// status entity and resets progress so that the next reading is reported.
		/// </summary>
		public void NotifyLiveUpdate (IGen1PanelSession panel)
		{

			panel.FirmwareUpdateManager.UpdateStatus += LiveUpdate_UpdateStatus;

			PanelUpdateSession client = clients.GetOrAdd ($"{panel.TenantId}:{panel.PanelId}", new PanelUpdateSession { TenantId = panel.TenantId, PanelId = panel.PanelId });

			client.IpAddress = panel.IpAddress;
			client.Firmware = panel.Version;
			client.CustomerId = panel.CustomerId;
			client.PartitionId = panel.PartitionId;
			client.MacAddress = panel.MacAddress;

			// The tracker builds a PanelStatusEntity only when none exists. The cast uses as, so
			// an entity of another type yields null.
			client.Status = _statusTracker.GetOrAdd(panel.TenantId, StatusEntityCategory.Panel, (int)panel.PanelId, e => new PanelStatusEntity(panel.TenantId, panel.PanelId, panel.MacAddress, panel.PanelModel, panel.PartitionId, panel.SiteId, _timeProvider)) as PanelStatusEntity;

			client.Reset ();
		}

		/// <summary>
		/// Registers or refreshes the entry for an update over the UDP server, without resetting
		/// progress or SessionId.
		/// </summary>
		public void NotifyFirmwareUpdate (IGen1PanelSession session)
		{
			PanelUpdateSession client = clients.GetOrAdd ($"{session.TenantId}:{session.PanelId}", new PanelUpdateSession { TenantId = session.TenantId, PanelId = session.PanelId });

			// Keeps the text before the first colon of the remote endpoint. TryLookupWithList
			// compares this value with the text before the first colon of the server's session id.
			client.IpAddress = session.ReceiveArgs.AcceptSocket != null ? session.ReceiveArgs.AcceptSocket.RemoteEndPoint.ToString().Split(':').First() : session.IpAddress;
			client.Firmware = session.Version;
			client.CustomerId = session.CustomerId;
			client.PartitionId = session.PartitionId;
			client.MacAddress = session.MacAddress;

			client.Status = _statusTracker.GetOrAdd(session.TenantId, StatusEntityCategory.Panel, (int)session.PanelId, e => new PanelStatusEntity(session.TenantId, session.PanelId, session.MacAddress, session.PanelModel, session.PartitionId, session.SiteId, _timeProvider)) as PanelStatusEntity;
		}

		/// <summary>
		/// Binds a logged-in UDP client to an entry and marks its shared status as FirmwareUpdate;
		/// if every lookup fails, the login is ignored.
		/// </summary>
		private async void UpdateServer_ClientLoggedIn (object sender, ClientLoggedInEventArgs e)
		{
			PanelUpdateSession client = await FindOrCreateSession (e.PanelId, e.Id, e.MacAddress);

			if (client == null)
				return;

			client.CurrentFile = e.FirmwareFile;
			client.Status.Connection = ConnectionStatus.FirmwareUpdate;
		}

		/// <summary>
		/// Finds the entries bound to the disconnected server session. A successful update removes
		/// the entry. A failed one keeps the entry but clears its SessionId and progress, so
		/// TryLookupWithList can match it again on a later login.
		/// </summary>
		private void UpdateServer_ClientDisconnected (object sender, ClientDisconnectedEventArgs e)
		{
			List<string> possibleUpdatesToRemove = clients.Values.Where (f => f.SessionId == e.Id).Select (f => f.Id).ToList ();

			foreach (string possibleUpdate in possibleUpdatesToRemove) {
				if (e.WasSuccessful) {
					clients.TryRemove (possibleUpdate, out PanelUpdateSession client);
				} else {
					if (clients.TryGetValue (possibleUpdate, out PanelUpdateSession client)) {
						client.Reset ();
						client.Status.FirmwareUpdatePercent = 0;
						client.Status.FirmwareUpdate = FirmwareUpdateStatus.Inactive;
					}
				}
			}

		}

		/// <summary>
		/// Copies server progress into the bound entry and throttles what reaches the status
		/// entity.
		/// </summary>
		private void UpdateServer_ClientStatus (object sender, ClientStatusEventArgs e)
		{

			PanelUpdateSession session = clients.Values.FirstOrDefault (f => f.SessionId == e.Id);
			if (session == null)
				return;

			session.Percent = e.OverallProgress;
			session.Stage = e.Stage;

			// A status with an Unknown stage and no message has nothing to report.
			if (session.Stage == UDPFirmwareUpdateServer.UpdateStage.Unknown && String.IsNullOrEmpty (e.Message))
				return;
				
			// Entries not yet tied to a customer and partition, or to a tenant in multi-tenant
			// mode, are not reported.
			if (((_multiTenantConfigurationManager.MultiTenantMode && session.TenantId == Guid.Empty) || session.PartitionId == 0) || session.CustomerId == 0)
				return;

			// OverallProgress is a fraction. With RTPercentMultiple 5, 0.237 floors to 23 and is
			// skipped, while 0.25 gives 25 and is reported once, after which LastPercentSent is
			// 25. An Unknown stage is always reported, because && binds tighter than ||.
			double currentPercent = Math.Floor (session.Percent * 100);
			if (currentPercent % _settings.RTPercentMultiple == 0 && currentPercent != session.LastPercentSent  || session.Stage == UDPFirmwareUpdateServer.UpdateStage.Unknown) {
				string message = null;

				if (!String.IsNullOrEmpty (e.Message))
					message = e.Message;
				else
					message = session.Stage == UDPFirmwareUpdateServer.UpdateStage.UpdatingFirmware ? session.CurrentFile.ToString () : DescriptiveEnumHelper.GetDescriptionForEnum (session.Stage);

				session.Status.FirmwareUpdate = e.Status;
				session.Status.FirmwareUpdatePercent = currentPercent;
				session.LastPercentSent = currentPercent;
			}
		}

		/// <summary>
		/// Applies the same throttling to in-process updates, keyed by the panel's tenant and id.
		/// When the stage is the default HexUpdateStep value or Switch_App, the handler
		/// unsubscribes and removes the entry.
		/// </summary>
		private void LiveUpdate_UpdateStatus (object sender, UpdateStatusEventArgs e)
		{
			if (!clients.TryGetValue ($"{e.Session.TenantId}:{e.Session.PanelId}", out PanelUpdateSession session))
				return;

			double currentPercent = Math.Floor (e.Percent * 100);
			if (currentPercent % _settings.RTPercentMultiple == 0 && currentPercent != session.LastPercentSent) {
				session.Status.FirmwareUpdate = e.Status;
				session.Status.FirmwareUpdatePercent = currentPercent;
				session.LastPercentSent = currentPercent;
			}

			if (e.Stage == default(HexUpdateStep) || e.Stage == HexUpdateStep.Switch_App) {
				e.Session.FirmwareUpdateManager.UpdateStatus -= LiveUpdate_UpdateStatus;
				clients.TryRemove ($"{e.Session.TenantId}:{e.Session.PanelId}", out PanelUpdateSession client);
			}

		}

		/// <summary>
		/// Resolves the entry for a UDP login in this order: by MAC (skipped for an empty or all-F
		/// MAC), then by an unclaimed entry with matching panel id and IP, then by panel id in
		/// single-tenant mode. Null means all three failed.
		/// </summary>
		private async Task<PanelUpdateSession> FindOrCreateSession (uint panelId, string sessionId, string macAddress)
		{
			_log.LogDebug ("Looking up session for {0} panel id {1} mac {2}", sessionId, panelId, macAddress);

			PanelUpdateSession session;
			if (!string.IsNullOrEmpty (macAddress) && macAddress != "FFFFFFFFFFFF" && (session = await TryLookupWithMAC (macAddress, sessionId)) != null)
				return session;

			if ((session = TryLookupWithList (panelId, sessionId)) != null)
				return session;

			if ((session = await TryLookupWithId (panelId, sessionId)) != null)
				return session;

			return null;

		}

		/// <summary>
		/// Finds the tenant and panel that own the MAC, then creates or reuses the panel's entry.
		/// It overwrites the entry's identity fields from the database record and binds the
		/// SessionId.
		/// </summary>
		private async Task<PanelUpdateSession> TryLookupWithMAC (string macAddress, string sessionId)
		{
			TenantConfig tenant = _multiTenantConfigurationManager.GetTenantConfigByMAC (macAddress);

			if (tenant == null)
				return null;
			HardwarePanel panel = await _panelDataManager.FindPanelByMac (tenant.Id, macAddress, true, false, false);

			if (panel == null)
				return null;

			PanelUpdateSession client = clients.GetOrAdd ($"{tenant.Id}:{panel.Id}", new PanelUpdateSession ());
			client.TenantId = tenant.Id;
			client.PanelId = (uint)panel.Id;
			client.MacAddress = macAddress;
			client.CustomerId = panel.CustomerId;
			client.PartitionId = panel.PartitionId;
			client.SessionId = sessionId;
			client.Status = _statusTracker.GetOrAdd(tenant.Id, StatusEntityCategory.Panel, panel.Id, e => new PanelStatusEntity(tenant.Id, (uint)panel.Id, panel.PanelMacAddress, panel.PanelModel, panel.PartitionId, panel.SiteId, _timeProvider)) as PanelStatusEntity;

			return client;
		}

		/// <summary>
		/// Takes the text before the first colon of the server session id as the IP. Exactly one
		/// unclaimed entry (SessionId null) with that panel id and IP must match; zero or several
		/// matches return null.
		/// </summary>
		private PanelUpdateSession TryLookupWithList (uint panelId, string sessionId)
		{
			string ipAddress = sessionId.Split (':').FirstOrDefault ();

			IEnumerable<PanelUpdateSession> possible = clients.Values.Where (e => e.PanelId == panelId && e.IpAddress == ipAddress && e.SessionId == null);
			if (possible.Count () == 1) {
				PanelUpdateSession session = possible.FirstOrDefault ();
				session.PanelId = panelId;
				session.SessionId = sessionId;

				_log.LogDebug ("Found via List {0}", sessionId);

				return session;
			} else {
				_log.LogDebug ("Unable to lookup via List {0}", possible.Count ());
			}

			return null;
		}

		/// <summary>
		/// Runs only in single-tenant mode: the tenant is looked up with Guid.Empty, and the
		/// login's panel id is used as the database panel id.
		/// </summary>
		private async Task<PanelUpdateSession> TryLookupWithId (uint panelId, string sessionId)
		{
			if (_multiTenantConfigurationManager.MultiTenantMode)
				return null;

			TenantConfig tenant = await _multiTenantConfigurationManager.FindTenant (Guid.Empty);

			if (tenant == null)
				return null;

			HardwarePanel panel = await _panelDataManager.FindPanel (tenant.Id, (int)panelId, false);

			if (panel == null)
				return null;
			
			PanelUpdateSession client = clients.GetOrAdd ($"{tenant.Id}:{panelId}", new PanelUpdateSession ());
			client.TenantId = tenant.Id;
			client.PanelId = panelId;
			client.MacAddress = panel.PanelMacAddress;
			client.CustomerId = panel.CustomerId;
			client.PartitionId = panel.PartitionId;
			client.SessionId = sessionId;
			client.Status = _statusTracker.GetOrAdd(tenant.Id, StatusEntityCategory.Panel, panel.Id, e => new PanelStatusEntity(tenant.Id, (uint)panel.Id, panel.PanelMacAddress, panel.PanelModel, panel.PartitionId, panel.SiteId, _timeProvider)) as PanelStatusEntity;

			_log.LogDebug ("Found via Id {0}", sessionId);

			return client;
		}
	}
}
