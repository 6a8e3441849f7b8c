using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Controllers.LiveFirmwareUpdate;
using System.Net.Sockets;

namespace ProtectorNet.Controllers;

/// <summary>
/// Represents a panel which is currently connected to the server. This class keeps track of the event queues
/// associated with the panel, which in turn is responsibile for sending commands to the panel as well as
/// tracking <see cref="IPanelEvent"/>(s)
/// </summary>
public class PanelSession : IGen1PanelSession, IPanelSession, IAmAPanel, IDisposable, ICloneable
{
	/// <summary>
	/// Configuration For Networking
	/// </summary>
	private readonly TCPServerConfiguration _config;

	/// <summary>
	/// ShouldSyncTime turns true once KeepAliveCount reaches this value. This class never resets
	/// the count.
	/// </summary>
	private const int NumberOfKeepAlivesBeforeTimeSync = 500;

	private readonly OutgoingMessageQueue outgoingMessageQueue;

	private readonly Timer activityTimer;

	private DateTime? _lastContact;

	/// <summary>
	/// Initializes a new instance of the <see cref="PanelSession"/> class.
	/// </summary>
	/// <param name="serviceProvider">The service provider.</param>
	/// <param name="config">The configuration.</param>
	/// <param name="receiveArgs">The <see cref="SocketAsyncEventArgs"/> used for receiving data for this panel.</param>
	/// <param name="sendArgs"></param>
	/// <param name="server"></param>
	public PanelSession(IServiceProvider serviceProvider, TCPServerConfiguration config, CommunicationServer server, SocketAsyncEventArgs receiveArgs,
	                    SocketAsyncEventArgs sendArgs)
	{
		_config = config;
		// Starts signalled, so the first wait on Reset passes at once.
		Reset = new AutoResetEvent(true);
		Server = server;
		ReceiveArgs = receiveArgs;
		SendArgs = sendArgs;
		// 0 means no session. MarkAsActive rejects 0, so an active session always holds a nonzero
		// id.
		SessionId = 0;

		// ActivatorUtilities passes this session as an explicit argument and fills the remaining
		// constructor parameters from the service provider.
		outgoingMessageQueue = ActivatorUtilities.CreateInstance<OutgoingMessageQueue>(serviceProvider, this);

		// Created stopped. MarkAsActive starts it with the TimeToLiveInterval period.
		activityTimer = new Timer(ActivityTimerElapsed, this, Timeout.Infinite, Timeout.Infinite);
		FirmwareUpdateManager = new NullHexUpdateManager(this);

		StatusTimer = new PanelStatusTimer(this);
	}

	internal event EventHandler<EventArgs> ConnectionInvalid = null;

	#region IGen1PanelSession

	async Task IPanelSession.Send(ICommand command) { await Send(command as IGen1Command); }

	/// <summary>
	/// Commands that are not IGen1Command are dropped by OfType.
	/// </summary>
	async Task IPanelSession.ChainedSend(params ICommand[] commands) { await ChainedSend(commands.OfType<IGen1Command>().ToArray()); }

	/// <summary>
	/// Requires MRAM installed and a door panel. An unset DoorsSupportAPB counts as supported; only
	/// an explicit false refuses.
	/// </summary>
	public bool SupportsAPB() { return this != null && MRamInstalled && (!DoorsSupportAPB.HasValue || DoorsSupportAPB.Value) && this.Is().Door(); }

	#region New Configuration for your panel

	public int CustomerId { get; set; }

	public int PartitionId { get; set; }

	public int SiteId { get; set; }

	public string PanelModel { get; set; }

	public FirmwareDeviceType FirmwareDeviceType { get; set; }

	public FirmwareVersion Version { get; set; }

	public bool IsEncypted { get; set; }

	public byte[] EncryptionKey { get; set; }

	public string NewKey { get; set; }

	public bool IsNewFormat { get; set; }

	#endregion

	/// <summary>
	/// The IP address of the device that is connected to the panel
	/// </summary>
	public string IpAddress
	{ get; set; }
	
	public int KeepAliveCount { get; set; }

	public TimeZoneInfo TimeZoneInfo { get; set; }

	/// <summary>
	/// Firmware update manager responsible for running a library and updating a panels
	/// firmware
	/// </summary>
	public IHexUpdateManager FirmwareUpdateManager { get; set; }

	public bool MRamInstalled { get; set; }

	public bool CanSendAPBPositions { get; set; }

	public bool? DoorsSupportAPB { get; set; }

	public bool Invalid { get; private set; } = false;

	public PanelRunMode RunningMode
	{ get; set; }

	#region Helper Methods

	public bool UsesDoorGlobalIndexes
	{
		get
		{
			// Throws until PanelModel is set, since the type checks below depend on it.
			if(PanelModel == null) throw new Exception("Panel Model Not Set in Session");
			// Global door indexes are used unless the panel is a new-format ELEV64, an IO64, or a
			// PRS that is not a door panel.
			return !((IsNewFormat && this.Is().ELEV64()) || this.Is().IO64() || (this.Is().PRS() && this.IsNot().Door()));
		}
	}

	public bool FirmwareCurrent
	{
		get
		{
			var minFirmwareVersion = SystemLimitations.FirmwareLimitations.MinFirmwareVersionFor(FirmwareDeviceType);
			// Written as not-less-than, so a version equal to the minimum counts as current.
			return !(this.Version < minFirmwareVersion);
		}
	}

	public bool ShouldSyncTime => KeepAliveCount >= NumberOfKeepAlivesBeforeTimeSync;

	#endregion

	#endregion

	#region PanelSession

	#region Properties[Not From Interface]

	/// <summary>
	/// Gets a value indicating whether the panel is active.
	/// </summary>
	/// <value><c>true</c> if active; otherwise, <c>false</c>.</value>
	public bool Active { get; private set; }

	/// <summary>
	/// Indicates If the session is currently disconnecting
	/// meaning something triggerd us to disconnect the panel
	/// such as an invalid firmware message, etc..
	/// </summary>
	public bool Disconnecting { get; set; }

	/// <summary>
	/// The <see cref="SocketAsyncEventArgs"/> used for receiving data.
	/// </summary>
	/// <value>The receive args.</value>
	public SocketAsyncEventArgs ReceiveArgs { get; set; }

	public SocketAsyncEventArgs SendArgs { get; set; }

	/// <summary>
	/// Stores the Panel Id. This is what the panel uses to uniquely identify itself
	/// and it has no correlation to the IP/MAC address or the Session ID. The Panel ID
	/// is used in lieu of these when a panel goes offline and comes back online again.
	/// </summary>
	public uint PanelId { get; set; }

	public string MacAddress { get; set; }

	public ushort SessionId { get; private set; }

	/// <summary>
	/// Gets or sets the server.
	/// </summary>
	/// <value>The server.</value>
	public CommunicationServer Server { get; set; }

	public string GlobalIdentifier => MacAddress;

	/// <summary>
	/// Gets or Sets AutoResetEvent
	/// </summary>
	public AutoResetEvent Reset { get; set; }

	public Guid TenantId { get; set; }

	public PanelStatusEntity Status { get; set; }

	public PanelStatusTimer StatusTimer { get; private set; }

	#endregion

	#endregion

	#region Methods

	#region PublicMethods

	/// <summary>
	/// Updates the last time time panel exchanged data with the server.
	/// </summary>
	public void UpdateLastContact()
	{
		_lastContact = DateTime.UtcNow;
	}

	/// <summary>
	/// Marks the panel as active.
	/// </summary>
	public void MarkAsActive(ushort sessionId)
	{
		// Zero is reserved for "no session"; GetNextSessionId returns it when no id is free.
		if(sessionId == 0) throw new InvalidOperationException("Invalid Session ID Received for Panel");
		Active = true;
		UpdateLastContact();
		SessionId = sessionId;
		// Due time and period are both TimeToLiveInterval, so the first check runs one interval
		// after activation. Each call also adds another CommandCompleted handler, so calling it
		// twice would raise CommandCompleted twice per command.
		activityTimer.Change(_config.TimeToLiveInterval, _config.TimeToLiveInterval);
		//Subscribe to the Command Completed Event From the Outgoing Message Queue.
		outgoingMessageQueue.CommandCompleted += OutgoingQue_CommandCompleted;
	}

	public void MarkAsInactive()
	{
		// Identity is cleared as well. The activity timer is not stopped here, but it stops itself
		// on its next tick because Active is false.
		Active = false;
		_lastContact = null;
		MacAddress = null;
		PanelId = 0;
	}

	#endregion

	internal event EventHandler<EventArgs> ActivityTimeout;

	protected void OutgoingQue_CommandCompleted(object sender, CommandCompletedEventArgs e) { CommandCompleted?.Invoke(this, e); }

	/// <summary>
	/// Notifies the panel that its que has received something from the actual panel
	/// </summary>
	public async Task ReceivedPacket(PanelPacketType packetType) { await outgoingMessageQueue.ReceivedResponseFor(packetType); }

	internal event EventHandler<CommandCompletedEventArgs> CommandCompleted;

	/// <summary>
	/// Sends the specified command.
	/// </summary>
	/// <param name="command">The command.</param>
	public Task Send(IGen1Command command)
	{
		outgoingMessageQueue.QueCommand(command);

		return Task.CompletedTask;
	}

	/// <summary>
	/// Commands are queued in array order. Send only queues them, so this does not wait for any
	/// response.
	/// </summary>
	public async Task ChainedSend(params IGen1Command[] commands) { foreach(var command in commands) await Send(command); }

	#region TimerHandlers

	private void ActivityTimerElapsed(object stateInfo)
	{
		// Stops the timer once the session is no longer active.
		if(!Active)
		{
			try
			{
				activityTimer.Change(Timeout.Infinite, Timeout.Infinite);
				return;
			} catch(ObjectDisposedException)
			{ }
		}

		// _lastContact is cleared by MarkAsInactive, so a tick that runs meanwhile does nothing. Example: with
		// TimeBeforeAutoDisconnect at 90000, more than 90 seconds of silence times the panel out.
		var lastContact = _lastContact;
		if(!lastContact.HasValue)
			return;
		var difference = DateTime.UtcNow - lastContact.Value;
		if(difference.TotalMilliseconds > _config.TimeBeforeAutoDisconnect)
		{
			//No Clients Are Connected Anymore ... Shut this thread/timer down
			ClientTimedOut();
		}
	}

	#endregion

	#region Dispose

	/// <summary>
	/// Shallow copy: the clone shares the timer, queue, socket args and key array with this
	/// session.
	/// </summary>
	public object Clone() { return MemberwiseClone(); }

	public void Dispose()
	{
		// Each resource is released in its own try, so one failure does not stop the rest from
		// being disposed.
		try
		{
			ReceiveArgs.Dispose();
		}
		catch { }

		try
		{
			SendArgs?.Dispose();
		}
		catch { }

		try
		{
			outgoingMessageQueue.Dispose();
		}
		catch { }

		try
		{
			activityTimer.Dispose();
		}
		catch { }
	}

	#endregion

	#endregion

	public void MarkSessionAsInvalid()
	{
		// Invalid is only ever set to true here; nothing in this class clears it.
		Invalid = true;

		ConnectionInvalid?.Invoke(this, new EventArgs());
	}

	private void ClientTimedOut()
	{
		// Stopped before raising the event, so handlers are not called again on later ticks.
		activityTimer.Change(Timeout.Infinite, Timeout.Infinite);
		ActivityTimeout?.Invoke(this, new EventArgs());
	}
}
