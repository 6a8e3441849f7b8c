/*
 * Runs one alarm panel's encrypted UDP link. The server passes in the SDK, the panel's endpoint
 * and its shared socket through Setup, which builds an ITv2 channel with a block cipher and starts
 * a 100 ms timer that drives the channel and the security base. Incoming datagrams go into the
 * channel under a shared lock, and the packets the channel produces go back to the same endpoint.
 * When the channel reports the panel's identity, the panel record is looked up, the session's ids
 * are filled in and a security base is attached; after authentication, online notifications go
 * out. Status changes are queued as buffer events stamped with the session's ids, and Dispose
 * reports the panel offline and releases everything.
 */
namespace App.RENBELIXServer.Server;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using NLog;
using ProtectorNet.UDPServer;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using BRAVEBEX.RENBELIX_InteractiveSDK;
using App.RENBELIXServer.EventBuffer;
using ProtectorNet.StatusManager.Abstract.Enums;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;
using ProtectorNet.Alarm.Abstract.Enums;
using System.Timers;
using System.Runtime.InteropServices;
using ProtectorNet.Alarm.Abstract.Triggers;

public class RENBELIXAlarmPanelSession : IUDPSession ,IDisposable
{
    private readonly ILogger<RENBELIXAlarmPanelSession> _logger;
    /// <summary>
    /// _sdk, _endpoint and _client stay null until Setup assigns them, so SetupChannel and the send
    /// handler depend on Setup having run first.
    /// </summary>
    private BRAVEBEX.RENBELIX_InteractiveSDK.InteractiveSDK _sdk = default!;
    private IPEndPoint _endpoint = default!;
    private UdpClient _client = default!;
    private readonly IDataStore _dataStore;
    private readonly RENBELIXServerSettings _settings;
    /// <summary>
    /// The constructor hands both the director and the event processor a back reference to this
    /// session, so one instance of each can serve only one session.
    /// </summary>
    private RENBELIXAlarmDirector _director;
    private RENBELIXEventProcessor _eventProcessor;
    private System.Timers.Timer? _tickTimer;
    public IVirtualKeypadManager? VirtualKeypadManager { get; set; }
    public ISecurityBase? SecurityBase { get; private set; }
    public IChannel Channel { get; private set; }
    /// <summary>
    /// Holds the last channel state flags parsed in Channel_StateNotificationEventAsync; a
    /// notification that fails to parse leaves it unchanged.
    /// </summary>
    public ChannelState State { get; protected set; }
    public DSCAPPanel AlarmPanel { get; set; }
    /// <summary>
    /// Cleared by RefreshDoneNotification, which also raises SetEvent.
    /// </summary>
    public bool InRefresh { get; set; } = false;
    public RENBELIXAccessCodeManager AccessCodes { get; set; }

    #region IUDPSession Implementation
    public string Id { get; private set; } = default!;
    public bool IsConnected { get; set; } = false;
    public string? IntegrationId { get; set; }
    /// <summary>
    /// AlarmPanelId, HCPartitionId and CustomerId stay zero until the Identified event fills them,
    /// and they are copied into every buffer event, so status queued earlier carries zeros.
    /// </summary>
    public int AlarmPanelId { get; set; }
    public int HCPartitionId { get; set; }
    public int CustomerId { get; set; }
    public Guid TenantId { get; set; } = Guid.Empty;
    public bool BeingUsed { get; set; }

    #endregion

    /// <summary>
    /// Raised from Dispose; the server subscribes in CreateSession so that it can drop the session
    /// from its client table.
    /// </summary>
    public event EventHandler RemoveSession ;
    public event EventHandler SetEvent;


    public ConcurrentDictionary<uint, AlarmSource> PartitionAlarms { get; protected set; } = new ConcurrentDictionary<uint, AlarmSource>();
    public ConcurrentDictionary<uint, AlarmSource> ZoneAlarms { get; protected set; } = new ConcurrentDictionary<uint, AlarmSource>();

    public string? MasterCode { get; protected set; } = default!;

    /// <summary>
    /// Binds the director and the event processor to this session before the access code manager is
    /// built, so none of them sees a session without its collaborators.
    /// </summary>
    public RENBELIXAlarmPanelSession(
        ILogger<RENBELIXAlarmPanelSession> logger,
        IDataStore dataStore,
        IOptions<RENBELIXServerSettings> settings,
        RENBELIXAlarmDirector director,
        RENBELIXEventProcessor eventProcessor,
        RENBELIXDbBufferHelper renbelixDbBufferHelper)
    {
        _logger = logger;
        _dataStore = dataStore;
        _settings = settings.Value;
        _director = director;
        _eventProcessor = eventProcessor;
        _director.SetSession(this);
        _eventProcessor.SetSession(this);
        AccessCodes = new RENBELIXAccessCodeManager(_logger, this);
        _renbelixDbBufferHelper = renbelixDbBufferHelper;
    }

    ~RENBELIXAlarmPanelSession()
    {
        Dispose(false);
    }

    /// <summary>
    /// Serializes the timer tick, incoming data, security base teardown and channel disposal, so
    /// Channel is never disposed while ProcessState or ReceiveRawData is running on it.
    /// </summary>
    private readonly object Lock = new object();

    /// <summary>
    /// The body runs once, guarded by disposedValue and disposeStarted. On the Dispose path the timer stops first so
    /// that no tick overlaps the teardown, handlers are unhooked, and the channel is disposed under
    /// the lock. Server removal, offline status and the director's disconnect run on both the
    /// Dispose and the finalizer paths.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue && System.Threading.Interlocked.Exchange(ref disposeStarted, 1) == 0)
        {
            if (disposing)
            {
                _tickTimer?.Stop();
                _tickTimer?.Dispose();
                DisconnectSecurityBase();
                DisconnectChannelEvents();
                lock (Lock)
                {
                    // dispose managed state (managed objects)
                    Channel?.Dispose();
                    Channel = null;
                }
                _dataStore?.Dispose();
            }

            // The server's handler removes this session by Id and queues a PanelDisconnected
            // event.
            RemoveSession(this, null);
            
            // Queues an Offline connection status without waiting for the buffer write to finish.
            var t = UpdatePanelStateAsync<ConnectionStatus>("Connection", ConnectionStatus.Offline);
            
            IsConnected = false;
            _director.OnDisconnected(IntegrationId);
            disposedValue = true;
        }
    }

    private bool disposedValue;
    private int disposeStarted;

    // This code added to correctly implement the disposable pattern.
    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Assigns id, endpoint, SDK and socket before SetupChannel, because the channel's Tag uses Id
    /// and its send handler uses the endpoint and socket. The timer starts last, after the channel
    /// exists, and its 100 ms ticks are serialized by Lock: a tick that finds Lock taken is skipped
    /// rather than waiting, since each waiting tick would hold a pool thread (while a datagram waits
    /// on the web server's account lookup, they starved the pool its reply needs).
    /// </summary>
    public void Setup(InteractiveSDK sdk, string id, IPEndPoint endpoint, UdpClient client)
    {
        Id = id;
        _endpoint = endpoint;
        _sdk = sdk;
        _client = client;

        SetupChannel();

        _tickTimer = new();
        _tickTimer.Elapsed += _tickTimer_Elapsed;
        _tickTimer.Interval = 100;
        _tickTimer.Start();
    }

    /// <summary>
    /// Each tick advances the channel and then the security base. An SEHException raised from the
    /// SDK's native code is logged as a connection problem, and the next tick tries again.
    /// </summary>
    private void _tickTimer_Elapsed(object? sender, ElapsedEventArgs e)
    {

        if (!Monitor.TryEnter(Lock))
            return;
        try
        {
            if (Channel != null)
            {
                try
                {
                    Channel.ProcessState();
                }
                catch (SEHException)
                {
                    _logger.LogError("Check your panel connection");
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex.Message);
                }
            }

            SecurityBase?.ProcessState();
        }
        finally
        {
            Monitor.Exit(Lock);
        }
    }

    public void RefreshDoneNotification()
    {
        InRefresh = false;
        SetEvent?.Invoke (this, null);
    }

    /// <summary>
    /// Takes Lock so that the tick cannot call ProcessState on a disposed security base. Handlers
    /// are detached before disposal. A second call does nothing, because SecurityBase is null
    /// afterwards.
    /// </summary>
    public void DisconnectSecurityBase()
    {
        lock (Lock)
        {
            if (SecurityBase != null)
            {
                SecurityBase.RemoveChannel(Channel);
                SecurityBase.GeneralNotificationEvent -= _eventProcessor.SecurityBase_GeneralNotificationEventAsync;
                SecurityBase.DataUpdateNotificationExtEvent -= _eventProcessor.SecurityBase_DataUpdateNotificationEvent;
                SecurityBase.Dispose();
                SecurityBase = null;
            }
        }
    }

    /// <summary>
    /// Hands one datagram to the channel, which decrypts and parses it and may raise the channel
    /// events below on this thread, including outgoing sends. Returns true even when there is no
    /// channel or the channel throws.
    /// </summary>
    public Task<bool> ProcessReceivedData(byte[] data)
    {

        lock (Lock)
        {
            try
            {
                if (Channel != null)
                    Channel.ReceiveRawData(data);
            }
            catch (Exception e)
            {
                _logger.LogError(e.Message);
            }
        }
        return Task.FromResult(true);
    }

    /// <summary>
    /// Throws if called twice. Creates the ITv2 channel, attaches the data store and the standards
    /// cipher, and copies the retry and idle timeouts from settings. The subscriptions at the end
    /// are the session's only link to channel output; without SendDataPacketEvent nothing reaches
    /// the panel.
    /// </summary>
    public void SetupChannel()
    {
        if (Channel != null)
        {
            throw new InvalidOperationException("Channel is already setup");
        }

        Channel = _sdk.CreateChannel(BRAVEBEX.RENBELIX_InteractiveSDK.ProtocolType.ITv2);
        if (Channel == null)
        {
            throw new Exception("Failed to create ITV2 channel");
        }

        Channel.ConnectionInfo = "UDP";
        Channel.DataStore = _dataStore;

        var cipher = _sdk.CreateBlockCipher(CipherType.InnerActiveStandardsCipher);
        if (cipher == null)
        {
            throw new Exception("Failed to create block cipher");
        }

        Channel.SetBlockCipher(CipherType.InnerActiveStandardsCipher, cipher);

        Channel.TxRetryDelay = _settings.TxRetryDelay;
        Channel.TxRetryCount = _settings.TxRetryCount;
        Channel.TxIdleTimeout = _settings.TxIdleTimeout;
        Channel.RxIdleTimeout = _settings.RxIdleTimeout;

        Channel.Tag = Id;

        // subscribe to the events
        Channel.ErrorNotificationEvent += Channel_ErrorNotificationEvent;
        Channel.EventNotificationEvent += Channel_EventNotificationEvent;
        Channel.SendDataPacketEvent += Channel_SendDataPacketEvent;
        Channel.StateNotificationEvent += Channel_StateNotificationEventAsync;
        Channel.PacketReceivedEvent += Channel_PacketReceivedEvent;
    }

    /// <summary>
    /// Called from the Identified handler. If creation fails it only logs and leaves SecurityBase
    /// null, so a later Identified event tries again. Installer credentials are set only when a
    /// non-empty code is given.
    /// </summary>
    public void SetupSecurityBase(string installerCode)
    {
        lock (Lock)
        {
            if (Channel == null)
                return;

            _logger.LogTrace("Creating Security Base");
            SecurityBase = _sdk.CreateSecurityBase(BRAVEBEX.RENBELIX_InteractiveSDK.ProtocolType.ITv2);
            if (SecurityBase == null)
            {
                _logger.LogWarning("Failed to create SecurityBase for {0}", Id);
                return;
            }

            _logger.LogTrace("Adding Channel to SecurityBase");
            SecurityBase.AddChannel(Channel);
            if (!string.IsNullOrEmpty(installerCode)){
                _logger.LogTrace("Adding InstallerCode to SecurityBase");
                SecurityBase.InstallerCredentials = _sdk.CreateAccessCredentials(AccessCredentialsType.PlainText);
                SecurityBase.InstallerCredentials.CredentialsString = installerCode;
            }
            
            _logger.LogTrace("Subscribing to SecurityBase");
            SecurityBase.GeneralNotificationEvent += _eventProcessor.SecurityBase_GeneralNotificationEventAsync;
            SecurityBase.DataUpdateNotificationExtEvent += _eventProcessor.SecurityBase_DataUpdateNotificationEvent;
        }
    }

    /// <summary>
    /// Mirrors the subscriptions in SetupChannel and does nothing when no channel exists.
    /// </summary>
    public void DisconnectChannelEvents()
    {
        if (Channel != null)
        {
            Channel.ErrorNotificationEvent -= Channel_ErrorNotificationEvent;
            Channel.EventNotificationEvent -= Channel_EventNotificationEvent;
            Channel.SendDataPacketEvent -= Channel_SendDataPacketEvent;
            Channel.StateNotificationEvent -= Channel_StateNotificationEventAsync;
            Channel.PacketReceivedEvent -= Channel_PacketReceivedEvent;
        }
    }

    /// <summary>
    /// Wraps a user code in plain-text SDK credentials for use with the panel.
    /// </summary>
    public IAccessCredentials CreateAccessCredential(string userAccessCode)
    {
        var uacc = _sdk.CreateAccessCredentials(AccessCredentialsType.PlainText);
        uacc.CredentialsString = userAccessCode;
        return uacc;
    }

    #region Event Handlers

    void Channel_PacketReceivedEvent(IChannel? ptrSender, string? strText, ChannelEvent flgNotification, byte[]? bufData)
    {

    }

    /// <summary>
    /// Converts the flag word into ChannelState through its decimal text, then logs the name of
    /// every defined flag present in it.
    /// </summary>
    void Channel_StateNotificationEventAsync(IChannel? ptrSender, string? strText, ChannelEvent flgNotification, uint flgFlags)
    {

        if (!Enum.TryParse(flgFlags.ToString(), out ChannelState state))
        {
            return;
        }

        State = state;
        var states = new List<string>();
        foreach (var flag in Enum.GetValues(typeof(ChannelState)))
            if (State.HasFlag((ChannelState)flag))
                states.Add(Enum.GetName(typeof(ChannelState), flag));
        _logger.LogTrace("RENBELIX Panel {0} UDP Channel State: {1}", Id, string.Join(", ", states));

        // Every state notification that carries Authenticated repeats this sequence on the thread
        // pool, leaving the SDK callback free. IsConnected turns true only after OnAuthorized
        // completes. Any failure reports the panel offline and disposes the session.
        if (State.HasFlag(ChannelState.Authenticated))
        {
            Task.Run(async () =>
            {
                try
                {
                    IsConnected = false;
                    await _director.OnAuthorized();
                    IsConnected = true;
                    await _director.PanelNotification("ALARM_PANEL_STATUS", "ONLINE");
                    await _director.TriggerAlarmPanel(AlarmPanel.Id, AlarmPanelTriggers.Online);

                }
                catch (Exception ise)
                {
                    _logger.LogError(ise.Message);
                    IsConnected = false;
                    try
                    {
                        _director.OnDisconnected(strText);
                        await _director.PanelNotification("ALARM_PANEL_STATUS", "OFFLINE");
                        await _director.TriggerAlarmPanel(AlarmPanel.Id, AlarmPanelTriggers.Offline);

                    }
                    catch (Exception e)
                    {
                        _logger.LogError(e.Message);
                    }

                    this.Dispose();
                }

            });
        }
    }

    /// <summary>
    /// Sends each encrypted packet to the panel's endpoint over the server's shared socket. A short
    /// write or socket error disposes the session. This can happen while the caller holds Lock,
    /// so the disposal runs on the thread pool and waits for the lock to be released.
    /// </summary>
    void Channel_SendDataPacketEvent(IChannel? ptrSender, string? strText, ChannelEvent flgNotification, byte[]? bufData)
    {
        try
        {
            if (_client.Send(bufData, bufData.Length, _endpoint) != bufData.Length)
                throw new System.InvalidProgramException($"Failed to send {bufData.Length} bytes to {Id}");
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to send data to {0}, disconnecting.", Id);
            _ = Task.Run(() => this.Dispose());
        }
    }

    /// <summary>
    /// Because this is async void, the outer try/catch is what keeps an exception from escaping to
    /// the thread pool, where the SDK caller could not catch it.
    /// </summary>
    async void Channel_EventNotificationEvent(IChannel ptrSender, string? strText, ChannelEvent flgNotification)
    {
        try
        {
            switch (flgNotification)
            {
                // Detaching the security base, then disposing and clearing Channel under Lock off
                // the callback thread, stops the tick and ProcessReceivedData from using it; the
                // session itself is not disposed here.
                case ChannelEvent.Closed:
                case ChannelEvent.Disconnected:
                    _logger.LogTrace("RENBELIX Panel {0} closed", Id);
                    _ = Task.Run(() =>
                    {
                        lock (Lock)
                        {
                            DisconnectSecurityBase();
                            Channel?.Dispose();
                            Channel = null;
                        }
                    });
                    break;

                // strText carries the panel's integration identifier, which the director resolves
                // to a panel record. A missing record, or one without a master code, ends the
                // session.
                case ChannelEvent.Identified:
                    {
                        _logger.LogTrace("RENBELIX Panel {0} identified as {1}", Id, strText);

                        var panel = await _director.OnConnected(strText);
                        if (panel is null || panel.MasterCode is null)
                        {
                            _logger.LogWarning("RENBELIX Panel {0} is not found, disconnecting.", Id);
                            await _director.PanelNotification("ALARM_PANEL_STATUS", "OFFLINE");
                            // AlarmPanel is null on a first identification, so the offline trigger
                            // fires only when an earlier identification on this session succeeded.
                            if (AlarmPanel is not null)
                                await _director.TriggerAlarmPanel(AlarmPanel.Id, AlarmPanelTriggers.Offline);
                            Dispose();
                            return;
                        }

                        // From here on, every status event carries these ids.
                        AlarmPanel = panel;
                        IntegrationId = strText;
                        AlarmPanelId = panel.Id;
                        HCPartitionId = panel.PartitionId;
                        CustomerId = panel.CustomerId;

                        // Records the panel as online, with the connection time as UTC text.
                        await _renbelixDbBufferHelper.AddEventAsync<Dictionary<string, string>>(new BufferEvent<object>()
                        {
                            EventId = Guid.NewGuid(),
                            MessageType = BufferEventType.UpdatePanelStatus,
                            Message = new Dictionary<string, string>()
                            {
                                {"Connection", ConnectionStatus.Online.ToString() },
                                {"ConnectionTime", DateTime.UtcNow.ToString() }
                            },
                            EventTime = DateTime.UtcNow,
                            IntegrationId = strText,
                            TenantId = TenantId,
                            AlarmPanelId = AlarmPanelId,
                            CustomerId = CustomerId,
                            HCPartitionId = HCPartitionId
                        });

                        _logger.LogTrace("Checking Security Base ");
                        // A repeated Identified event keeps the existing security base instead of
                        // creating a second one.
                        if (SecurityBase != null) break;
                        SetupSecurityBase(panel.InstallerCode);
                    }
                    break;

                // A half-open channel always ends the session. Only a session that had completed
                // the online sequence (IsConnected) sends offline notifications first, and
                // failures there do not stop the Dispose.
                case ChannelEvent.IsHalfOpen:
                    if (IsConnected)
                    {
                        IsConnected = false;
                        // Attempt to notify the panel that it has gone offline
                        // but don't let failures here prevent cleanup.
                        try
                        {
                            Console.WriteLine("{0} {1} {2}", strText, ptrSender, flgNotification);
                            _director.OnDisconnected(strText);
                            await _director.PanelNotification("ALARM_PANEL_STATUS", "OFFLINE");
                            await _director.TriggerAlarmPanel(AlarmPanel.Id, AlarmPanelTriggers.Offline);
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex.Message);
                        }

                        this.Dispose();
                    }
                    else
                    {
                        _logger.LogTrace("RENBELIX Panel {0} Channel Event {1}", Id, flgNotification);
                        this.Dispose();
                    }
                    break;

                default:
                    _logger.LogTrace("RENBELIX Panel {0} Channel Event {1}", Id, flgNotification);
                    break;
            }
        }
        catch (Exception ex)
        {
            // Log any unexpected exceptions that might occur during event handling
            _logger.LogError("Channel_EventNotificationEvent threw exception " + ex.Message);
        }
    }

    /// <summary>
    /// Channel errors are only logged and never close the session.
    /// </summary>
    void Channel_ErrorNotificationEvent(IChannel? ptrSender, string? strText, ChannelEvent flgNotification, ChannelError flgError)
    {
        _logger.LogWarning("RENBELIX Panel {0} Event {1}, Channel Error {2}", Id, flgNotification, flgError);
    }

    #endregion

    /// <summary>
    /// Turns one value into a single-entry dictionary through ToString; for example ("Connection",
    /// ConnectionStatus.Offline) becomes {"Connection": "Offline"}.
    /// </summary>
    public async Task UpdatePanelStateAsync<T>(string stateId, T stateVal)
    {
        await UpdatePanelStatusAsync(new Dictionary<string, string> { { stateId, stateVal.ToString() } });
    }

    /// <summary>
    /// Reads the session's ids at the moment of queueing, so a later identification does not change
    /// events already queued.
    /// </summary>
    public async Task UpdatePanelStatusAsync(Dictionary<string, string> states)
    {
        await _renbelixDbBufferHelper.AddEventAsync<Dictionary<string, string>>(new BufferEvent<object>()
        {
            EventTime = DateTime.UtcNow,
            EventId = Guid.NewGuid(),
            TenantId = TenantId,
            AlarmPanelId = AlarmPanelId,
            CustomerId = CustomerId,
            HCPartitionId = HCPartitionId,
            IntegrationId = IntegrationId,
            MessageType = BufferEventType.UpdatePanelStatus,
            Message = states
        });
    }


    /// <summary>
    /// Always returns true once the event is queued.
    /// </summary>
    public async Task<bool> UpdatePartitionStateAsync<T>(uint partitionIndex, string stateId, T stateVal)
    {
        return await UpdatePartitionStatusAsync(partitionIndex, new Dictionary<string, string> { { stateId, stateVal.ToString() } });
    }

    public async Task<bool> UpdatePartitionStatusAsync(uint partitionIndex, Dictionary<string,string> states)
    {
        await _renbelixDbBufferHelper.AddEventAsync<PartitionState>(new BufferEvent<object>()
        {
            EventTime = DateTime.UtcNow,
            EventId = Guid.NewGuid(),
            TenantId = TenantId,
            AlarmPanelId = AlarmPanelId,
            CustomerId = CustomerId,
            HCPartitionId = HCPartitionId, 
            IntegrationId = IntegrationId,
            MessageType = BufferEventType.UpdatePartitionStatus,
            Message = new PartitionState()
            {
                PartitionIndex = partitionIndex,
                States = states
            }
        });

        return true;
    }

    public async Task UpdateZoneStateAsync<T>(uint zoneIndex, string stateId, T stateVal)
    {
        await UpdateZoneStatusAsync(zoneIndex, new Dictionary<string, string> { { stateId, stateVal.ToString() } });
    }

    /// <summary>
    /// Zone updates reuse PartitionState, with the zone index stored in PartitionIndex; only the
    /// UpdateZoneStatus message type tells them apart from partition updates.
    /// </summary>
    public async Task UpdateZoneStatusAsync(uint zoneIndex, Dictionary<string, string> states)
    {
        await _renbelixDbBufferHelper.AddEventAsync<PartitionState>(new BufferEvent<object>()
        {
            EventTime = DateTime.UtcNow,
            EventId = Guid.NewGuid(),
            TenantId = TenantId,
            AlarmPanelId = AlarmPanelId,
            CustomerId = CustomerId,
            HCPartitionId = HCPartitionId,
            IntegrationId = IntegrationId,
            MessageType = BufferEventType.UpdateZoneStatus,
            Message = new PartitionState()
            {
                PartitionIndex = zoneIndex,
                States = states
            }
        });
    }

    private readonly RENBELIXDbBufferHelper _renbelixDbBufferHelper;
}
