/*
 * Manages one alarm panel that talks over UDP, from its first datagram until teardown. Setup
 * stores the SDK, endpoint and shared UdpClient, builds an AES-ciphered ITv2 channel and starts a
 * 100 ms timer that drives the channel and security base. Incoming datagrams go through
 * ProcessReceivedData into the channel, and the channel hands outgoing packets back through
 * SendDataPacketEvent. Channel events drive the lifecycle: PeerIdentified resolves tenant and
 * panel and creates the security base, ServerSideAuthorized marks the session connected, and close
 * or abort events release resources. One lock object serializes the timer, the receive path and
 * teardown around Channel and SecurityBase, and status changes go to the web link only when the
 * RPC service provides one.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Net.Sockets;
using System.Net;
using System.Runtime.InteropServices;
using BRAVEBEX.RENBELIX_InteractiveSDK;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.UDPServer;
using ProtectorNet.StatusManager.Abstract.Enums;
using ProtectorNet.Db.Alarm;
using ProtectorNet.Alarm.Abstract.Triggers;

namespace App.RENBELIXServer.Server
{
    public class RENBELIXAlarmPanelSession : IUDPSession, IDisposable
    {
        private readonly ILogger<RENBELIXAlarmPanelSession> _logger;
        private readonly RPCService _rpcService;
        /// <summary>
        /// These four fields are filled only by Setup, so the null-forgiving initializers mean
        /// nothing that touches the SDK, endpoint, client or timer may run before Setup.
        /// </summary>
        private InteractiveSDK _sdk = null!;
        private IPEndPoint _endpoint = null!;
        private UdpClient _client = null!;
        private System.Timers.Timer _tickTimer = null!;
        private readonly IDataStore _dataStore;
        private readonly RENBELIXServerSettings _settings;
        private RENBELIXAlarmDirector _director;
        private IMultiTenantConfigurationManager _multiTenantConfigurationManager;
        private RENBELIXEventProcessor _eventProcessor;
        public IVirtualKeypadManager VirtualKeypadManager { get; set; }
        public ISecurityBase SecurityBase { get; private set; }
        public IChannel Channel { get; private set; }
        public ChannelState State { get; protected set; }
        public RENBELIXAlarmPanel AlarmPanel { get; set; }

        public RENBELIXAccessCodeManager AccessCodes { get; set; }
        public string Id { get; private set; }
        public string IntegrationId { get; set; }
        public int AlarmPanelId { get; set; }
        public int HCPartitionId { get; set; }
        public int CustomerId {  get; set; }
        public bool BeingUsed { get; set; }
        public event EventHandler RemoveSession;
        public event EventHandler SetEvent;
        public string MasterCode { get; protected set; }

        /// <summary>
        /// disposedValue is set after teardown finishes, while disposeStarted is swapped atomically
        /// so concurrent Dispose calls from event handlers, background tasks or the finalizer run
        /// the body at most once.
        /// </summary>
        private bool disposedValue;
        private int disposeStarted;

        public RENBELIXAlarmPanelSession(ILogger<RENBELIXAlarmPanelSession> logger, IDataStore dataStore, IOptions<RENBELIXServerSettings> settings,
            RPCService rpcService,
            RENBELIXAlarmDirector director, IMultiTenantConfigurationManager multiTenantConfigurationManager, RENBELIXEventProcessor eventProcessor)
        {
            _logger = logger;
            _dataStore = dataStore;
            _settings = settings.Value;
            _director = director;
            _multiTenantConfigurationManager = multiTenantConfigurationManager;
            _eventProcessor = eventProcessor;
            // The director and event processor get a back-reference before any channel exists, so
            // every callback they receive later can act on this session.
            _director.SetSession(this);
            _eventProcessor.SetSession(this);
            AccessCodes = new RENBELIXAccessCodeManager(_logger, this);
            _rpcService = rpcService;
        }

        
        protected virtual void Dispose(bool disposing)
        {
            // Only the caller whose Interlocked.Exchange turns 0 into 1 enters. A second call made
            // while the first is still running sees 1 and returns at once, even though
            // disposedValue is still false.
            if (!disposedValue && System.Threading.Interlocked.Exchange(ref disposeStarted, 1) == 0)
            {
                if (disposing)
                {
                    // The timer is stopped first so no new tick starts. A tick already running
                    // holds Lock, so the channel disposal below waits for it to finish.
                    _tickTimer?.Stop(); 
                    _tickTimer?.Dispose();  
                    DisconnectSecurityBase();
                    DisconnectChannelEvents();
                    // Channel is released under Lock because the tick handler and
                    // ProcessReceivedData both call into it while holding the same lock.
                    lock (Lock)
                    {
                        Channel?.Dispose();
                        Channel = null;
                    }
                    _dataStore?.Dispose();
                }

                // This part runs on both paths, the finalizer included, so subscribers are told to
                // drop the session however it ends.
                RemoveSession.Invoke(this, null);
                // The Disconnected status update is started but not awaited, so disposal goes on
                // without waiting for the web link.
                UpdatePanelStateAsync("Connection", ConnectionStatus.Disconnected).ConfigureAwait(false);
                IsConnected = false;

                // IntegrationId is set only when a panel is identified, so a session that never
                // got that far passes null here.
                _director.OnDisconnected(IntegrationId);

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        ~RENBELIXAlarmPanelSession()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: false);
        }

        /// <summary>
        /// IsConnected becomes true only after the director's OnAuthorized completes, and it is
        /// cleared on any failure or abort.
        /// </summary>
        public bool IsConnected { get;  set; } = false;
        /// <summary>
        /// Stays Guid.Empty until PeerIdentified finds a tenant configuration, and also when none
        /// matches.
        /// </summary>
        public Guid TenantId { get; set; } = Guid.Empty;
        /// <summary>
        /// Guards Channel and SecurityBase. Monitor locks are re-entrant, so DisconnectSecurityBase
        /// can take it again inside the close handler's lock.
        /// </summary>
        private readonly object Lock = new object();

        /// <summary>
        /// The fields must be assigned before SetupChannel, which reads _sdk, _dataStore and Id.
        /// The timer starts last so its first tick finds a channel. Calling Setup a second time
        /// throws from SetupChannel because Channel is already set.
        /// </summary>
        public void Setup(
            InteractiveSDK sdk,
            string id, IPEndPoint endpoint,
            UdpClient client)
        {
            Id = id;
            _endpoint = endpoint;
            _sdk = sdk;
            _client = client;
            SetupChannel();
            _tickTimer = new System.Timers.Timer();
            _tickTimer.Elapsed += _tickTimer_Elapsed;
            // At 100 ms ProcessState runs about ten times a second. The timer repeats by default
            // and fires on the thread pool, so overlapping ticks queue on Lock.
            _tickTimer.Interval = 100;
            _tickTimer.Start();
        }

        private void _tickTimer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
        {
            lock (Lock) {
                if (Channel != null)
                {
                    try {
                        Channel.ProcessState();
                    } catch (SEHException e1)
                    {
                        _logger.LogError("Check your panel connection");
                    }
                    catch (Exception e2)
                    {
                        _logger.LogError(e2.Message);
                    }
                }

                // The security base is advanced even when the channel has already been released by
                // a close event.
                if (SecurityBase != null)
                    SecurityBase.ProcessState();
            }
        }
        public void RefreshDoneNotification()
        {
            // Raised with null arguments. The null-conditional means a session with no subscriber
            // simply does nothing.
            SetEvent?.Invoke(this, null);
        }

        
        /// <summary>
        /// Detaches the channel, removes the same two handlers that SetupSecurityBase added, then
        /// disposes. Because the property is cleared, a second call does nothing.
        /// </summary>
        public void DisconnectSecurityBase()
        {
            lock (Lock) {
                if (SecurityBase != null)
                {
                    SecurityBase.RemoveChannel(Channel);
                    SecurityBase.GeneralNotificationEvent -= _eventProcessor.SecurityBase_GeneralNotificationEvent;
                    SecurityBase.DataUpdateNotificationEvent -= _eventProcessor.SecurityBase_DataUpdateNotificationEvent;
                    SecurityBase.Dispose();
                    SecurityBase = null;
                }
            }
        }

        public Task<bool> ProcessReceivedData(byte[] data)
        {
            // Data is fed to the channel under Lock so it never interleaves with ProcessState.
            // After a close has nulled the channel, incoming datagrams are silently dropped.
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

            // The result is true whether or not the channel accepted the data, because failures
            // are only logged.
            return Task.FromResult(true);
        }

        public void SetupChannel()
        {
            if (Channel != null)
                throw new InvalidOperationException("Channel is already setup");

            // Throws rather than returning, so a failed channel aborts Setup before the timer is
            // created.
            Channel = _sdk.CreateChannel(ProtocolType.ITv2);
            if (Channel == null)
                throw new Exception("Failed to create ITV2 channel");

            Channel.ConnectionInfo = "UDP";
            Channel.DataStore = _dataStore;

            var cipher = _sdk.CreateBlockCipher(CipherType.Aes128);
            if (cipher == null)
                throw new Exception("Failed to create block cipher");

            // Setting AES cipher is mandatory for all non-serial channels
            // Not setting AES cipher will result in communication problems
            // with intermediate encryption checking devices
            // (please check BRAVEBEX ITv2 documentation for more information).
            Channel.SetBlockCipher(CipherType.Aes128, cipher);
            // All four retry and timeout values come straight from the server settings, so each
            // channel uses the same values.
            Channel.TxRetryDelay = _settings.TxRetryDelay;
            Channel.TxRetryCount = _settings.TxRetryCount;
            Channel.TxIdleTimeout = _settings.TxIdleTimeout;
            Channel.RxIdleTimeout = _settings.RxIdleTimeout;

            // Id was assigned in Setup just before this method was called, so the tag carries the
            // session id.
            Channel.Tag = Id;
            // Subscribe for the channel events
            // The channel notification events are the only way that allows you as the developer
            // to track the progress of the data transfer.
            Channel.ErrorNotificationEvent += Channel_ErrorNotificationEvent;
            Channel.EventNotificationEvent += Channel_EventNotificationEvent;
            Channel.SendDataPacketEvent += Channel_SendDataPacketEvent;
            // The handler is synchronous despite its name, and it pushes the authorization work
            // onto a Task.Run.
            Channel.StateNotificationEvent += Channel_StateNotificationEventAsync;
            Channel.PacketReceivedEvent += Channel_PacketReceivedEvent;

        }


        /// <summary>
        /// Creation happens under Lock so no tick sees a half-built security base. If the SDK
        /// returns null, the method returns with SecurityBase still null, and the null check at the
        /// next PeerIdentified tries again.
        /// </summary>
        public void SetupSecurityBase(string installerCode)
        {
            _logger.LogTrace("Creating Security Base");
            lock (Lock) {
            SecurityBase = _sdk.CreateSecurityBase(ProtocolType.ITv2);
            if (SecurityBase == null) {
                _logger.LogWarning("Failed to create SecurityBase for {0}", Id);
                return;
            }

            _logger.LogTrace("Adding Channel to SecurityBase");
            SecurityBase.AddChannel(Channel);
            // Installer credentials are attached only for a non-empty code. Otherwise the security
            // base runs without them.
            if (!string.IsNullOrEmpty(installerCode))
            {
                _logger.LogTrace("Adding InstallerCode to SecurityBase");
                SecurityBase.InstallerCredentials = _sdk.CreateAccessCredentials(AccessCredentialsType.UserAccessCode);
                SecurityBase.InstallerCredentials.CredentialsString = installerCode;
            }

            _logger.LogTrace("Subscribing to SecurityBase");
            SecurityBase.GeneralNotificationEvent += _eventProcessor.SecurityBase_GeneralNotificationEvent;
            SecurityBase.DataUpdateNotificationEvent += _eventProcessor.SecurityBase_DataUpdateNotificationEvent;
            }

        }

    

        /// <summary>
        /// Takes no lock. Dispose calls it after the timer has stopped and before the channel
        /// itself is disposed.
        /// </summary>
        public void DisconnectChannelEvents()
        {
            if (Channel != null)
            {
                // Unsubscribe from channel events
                Channel.ErrorNotificationEvent -= Channel_ErrorNotificationEvent;
                Channel.EventNotificationEvent -= Channel_EventNotificationEvent;
                Channel.SendDataPacketEvent -= Channel_SendDataPacketEvent;
                Channel.StateNotificationEvent -= Channel_StateNotificationEventAsync;
                Channel.PacketReceivedEvent -= Channel_PacketReceivedEvent;
            }
        }

       
        /// <summary>
        /// Builds a user access code credential from the SDK. It is returned to the caller and not
        /// attached to the security base.
        /// </summary>
        public IAccessCredentials CreateAccessCredential(string userAccessCode)
        {
            var creds = _sdk.CreateAccessCredentials(AccessCredentialsType.UserAccessCode);
            creds.CredentialsString = userAccessCode;
            return creds;
        }

      
        private void Channel_PacketReceivedEvent(IChannel ptrSender, string strText, ChannelEvent flgNotification, byte[] bufData)
        {
        }

      
        private void Channel_StateNotificationEventAsync(IChannel ptrSender, string strText, ChannelEvent flgNotification, uint flgFlags)
        {
            ChannelState curState;
            // A numeric string parses even when it matches no named member, so this return is
            // taken only when the value does not fit the enum's underlying type.
            if (!Enum.TryParse(flgFlags.ToString(), out curState)) { return; }

            State = curState;
            List<string> stateName = new List<string>();
            // Lists every named flag contained in State, for example both names when two flags are
            // combined. A zero-valued member, if the enum has one, always appears because HasFlag
            // of zero is true.
            foreach (var _state in Enum.GetValues(typeof(ChannelState)))
            {
                if (State.HasFlag((System.Enum)(ChannelState)_state))
                {
                    stateName.Add(Enum.GetName(typeof(ChannelState), _state));
                }
            }
            _logger.LogTrace("RENBELIX Panel {0} UDP Channel State: {1}", Id, string.Join(", ",stateName));

            // Every state notification that carries ServerSideAuthorized starts this sequence
            // again. IsConnected is false while OnAuthorized runs, so a CloseAbort arriving in
            // between takes the not-connected branch.
            if (State.HasFlag(ChannelState.ServerSideAuthorized))
            {
                Task.Run(async () => {
                    try
                    {
                        IsConnected = false;
                        await _director.OnAuthorized();
                        // Online is reported only after OnAuthorized succeeds. AlarmPanel was set
                        // when the panel was identified.
                        IsConnected = true;
                        await _director.PanelNotification("ALARM_PANEL_STATUS", new string[] { "ONLINE" });
                        await _director.TriggerAlarmPanel(AlarmPanel.Id, AlarmPanelTriggers.Online);
                    }
                    catch (Exception ise)
                    {
                        _logger.LogError(ise.Message);
                        IsConnected = false;
                        try
                        {
                             _director.OnDisconnected(IntegrationId);
                            await _director.PanelNotification("ALARM_PANEL_STATUS", new string[] { "OFFLINE" });
                            await _director.TriggerAlarmPanel(AlarmPanel.Id, AlarmPanelTriggers.Offline);
                        }
                        catch (Exception exe) {
                            _logger.LogError(exe.Message);
                        }
                        Dispose();
                    }
                });
            }
        }

        /// <summary>
        /// The channel hands over each outgoing packet, and the packet goes out as one datagram to
        /// the panel's endpoint on the shared client. A short byte count is turned into an
        /// exception so it follows the same disconnect path.
        /// </summary>
        private void Channel_SendDataPacketEvent(IChannel ptrSender, string strText, ChannelEvent flgNotification, byte[] bufData)
        {

            try
            {
                if (_client.Send(bufData, bufData.Length, _endpoint) != bufData.Length)
                    throw new InvalidProgramException($"Failed to send {bufData.Length} bytes to {Id}");
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to send data to {0}, disconnecting.", Id);
                // The caller may hold Lock, so the disposal waits for it on the thread pool.
                _ = Task.Run(() => Dispose());
            }
        }

        /// <summary>
        /// The outer catch keeps exceptions from escaping an async void handler. After the first
        /// await, the rest of a case runs once the SDK callback has already returned.
        /// </summary>
        private async void Channel_EventNotificationEvent(IChannel ptrSender, string strText, ChannelEvent flgNotification)
        {
            try {
            switch (flgNotification)
            {
                case ChannelEvent.CloseGraceful:
                case ChannelEvent.CloseGracefulAck:
                    _logger.LogTrace("RENBELIX Panel {0} closed", Id);
                    // Only the security base and the channel are released here, under Lock off the
                    // callback thread, and the session stays alive. Later ticks and received data
                    // skip the null channel.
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
                // strText carries the integration id, which is used to look up both the tenant and
                // the panel.
                case ChannelEvent.PeerIdentified:
                    _logger.LogTrace("Peer is identified : {0}", Channel.PeerIdentifier);
                    _logger.LogTrace("RENBELIX Panel {0} identified as {1}", Id, strText);
                    var tenant = _multiTenantConfigurationManager.GetTenantConfigByRENBELIXIntegrationId(strText);
                    TenantId = tenant?.Id ?? Guid.Empty;

                    // Any result other than a RENBELIXAlarmPanel is treated as not found.
                    object panelobj =await _director.OnConnected(strText);

                    var panel = panelobj as RENBELIXAlarmPanel;

                    // An unknown panel is reported offline and the session is disposed. The
                    // offline trigger fires only if a panel had been recorded earlier.
                    if(panel == null)
                    {
                        _logger.LogWarning("RENBELIX Panel {0} is not found, disconnecting.", Id);
                        await _director.PanelNotification("ALARM_PANEL_STATUS", new string[] { "OFFLINE" });
                        if (AlarmPanel != null)
                            await _director.TriggerAlarmPanel(AlarmPanel.Id, AlarmPanelTriggers.Offline);
                        Dispose();
                        return;
                    }

                    // These ids become the keys for every later status, partition, zone and event
                    // update.
                    AlarmPanel = panel;
                    IntegrationId = strText;
                    AlarmPanelId = panel.Id;
                    HCPartitionId = panel.Site.PartitionId;
                    CustomerId = panel.Site.CustomerId;

                    // The Connected status and its UTC timestamp are sent only when an RPC link is
                    // available. Otherwise the step is skipped.
                    if (_rpcService.TryGetRPC(out IAlarmToWebLink link))
                        await link.UpdatePanelStatus(TenantId, AlarmPanelId, HCPartitionId, IntegrationId, new Dictionary<string, string>
                    {
                        {"Connection", ConnectionStatus.Connected.ToString() },
                        {"ConnectionTime", DateTime.UtcNow.ToString() }
                    });

                    _logger.LogTrace("Checking Security Base ");
                    // The security base is created once per channel. After a graceful close nulls
                    // it, a later identification builds a new one.
                    if (SecurityBase == null)
                    {
                        SetupSecurityBase(panel.InstallerCode);
                    }
                    

                    break;
                // Both branches dispose the session. Offline notifications go out only if the
                // panel had reached the authorized, connected state.
                case ChannelEvent.CloseAbort:
                    if (IsConnected)
                    {
                        IsConnected = false;
                        try
                        {
                             _director.OnDisconnected(IntegrationId);
                            await _director.PanelNotification("ALARM_PANEL_STATUS", new string[] { "OFFLINE" });
                            await _director.TriggerAlarmPanel(AlarmPanel.Id, AlarmPanelTriggers.Offline);

                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex.Message);
                        }

                        Dispose();
                        break;
                    }
                    else
                    {
                        _logger.LogTrace("RENBELIX Panel {0} Channel Event {1}", Id, flgNotification);
                        Dispose();
                        break;
                    }
                // Other events are logged and need no action here.
                default:
                    _logger.LogTrace("RENBELIX Panel {0} Channel Event {1}", Id, flgNotification);
                    break;
            }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "RENBELIX Panel {0} Channel Event {1} failed", Id, flgNotification);
            }
           
        }

        private void Channel_ErrorNotificationEvent(IChannel ptrSender, string strText, ChannelEvent flgNotification, ChannelError flgError)
        {
            // Channel errors are only logged. Teardown is left to the close and abort events.
            _logger.LogWarning("RENBELIX Panel {0} Event {1}, Channel Error {2}", Id, flgNotification, flgError);
        }

        public bool TryGetWebLink(out IAlarmToWebLink? alarmWebLink) => _rpcService.TryGetRPC(out alarmWebLink);

        public async Task ProcessEventAsync(AlarmEvent alarmEvent)
        {
            // Events are dropped without error when no web link is available.
            if (!TryGetWebLink(out var webLink))
                return;

            await webLink.ProcessNotification(TenantId, HCPartitionId, CustomerId, alarmEvent);
        }
        /// <summary>
        /// Wraps one value in a dictionary via ToString. For example, ("Connection",
        /// ConnectionStatus.Disconnected) sends {"Connection": "Disconnected"}.
        /// </summary>
        public async Task UpdatePanelStateAsync<T>(string stateId, T stateVal)
        {
            await UpdatePanelStatusAsync(new Dictionary<string, string>() { { stateId, stateVal.ToString() } });
        }
        public async Task UpdatePanelStatusAsync(Dictionary<string, string> states)
        {
            if (!TryGetWebLink(out var webLink))
                return;

            await webLink.UpdatePanelStatus(TenantId, AlarmPanelId, HCPartitionId, IntegrationId, states);
        }

        public async Task UpdatePartitionStateAsync<T>(uint partitionIndex, string stateId, T stateVal)
        {
            await UpdatePartitionStatusAsync(partitionIndex, new Dictionary<string, string>() { { stateId, stateVal.ToString() } });
        }

        public async Task UpdatePartitionStatusAsync(uint partitionIndex, Dictionary<string, string> states)
        {
            if (!TryGetWebLink(out var webLink))
                return;

            // The uint index is cast without a check, so a value above int.MaxValue would wrap to
            // a negative number.
            await webLink.UpdatePartitionStatus(TenantId, AlarmPanelId, HCPartitionId, IntegrationId, (int)partitionIndex, states);
        }

        public async Task UpdateZoneStateAsync<T>(uint zoneIndex, string stateId, T stateVal)
        {
            await UpdateZoneStatusAsync(zoneIndex, new Dictionary<string, string>() { { stateId, stateVal.ToString() } });
        }

        /// <summary>
        /// Zones follow the same pattern as partitions: skipped without a link, with the index cast
        /// to int.
        /// </summary>
        public async Task UpdateZoneStatusAsync(uint zoneIndex, Dictionary<string, string> states)
        {
            if (!TryGetWebLink(out var webLink))
                return;

            await webLink.UpdateZoneStatus(TenantId, AlarmPanelId, HCPartitionId, IntegrationId, (int)zoneIndex, states);
        }
    }
}
