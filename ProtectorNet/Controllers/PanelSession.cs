/*
 * Holds the per-connection state of one panel: socket event args, identity, model and firmware
 * details, encryption key, tenant, and the timers and queue acting for it. Outgoing commands go
 * into a queue owned by the session. Responses reported through ReceivedPacket are passed to that
 * queue, and completions from the queue are raised again as CommandCompleted. MarkAsActive needs a
 * nonzero session id and starts the activity timer, which raises ActivityTimeout when no contact
 * has been recorded for longer than the configured limit.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Controllers.LiveFirmwareUpdate;
using ProtectorNet.Database;
using System.Net.Sockets;

namespace ProtectorNet.Controllers
{
    public class PanelSession : IGen1PanelSession, ICloneable
    {
        private readonly TCPServerConfiguration _config;
        /// <summary>
        /// Threshold for ShouldSyncTime: once KeepAliveCount reaches 500, a time sync is due.
        /// </summary>
        private const int NumberOfKeepAlivesBeforeTimeSync = 500;


        /// <summary>
        /// A single-slot semaphore that lets only one holder send at a time; ReleaseSendLock frees
        /// it only while it is held.
        /// </summary>
        public SemaphoreSlim SendLock { get; } = new SemaphoreSlim(1, 1);
        public Dictionary<int, uint> TableVersions { get; set; } = new Dictionary<int, uint>();






        #region Configuration

        public int CustomerId { get; set; }
        public int PartitionId { get; set; }
        public int SiteId { get; set; }
        public string? PanelModel { get; set; }
        public FirmwareDeviceType FirmwareDeviceType { get; set; }

        public FirmwareVersion Version { get; set; }
        public bool IsEncypted { get; set; }
        public byte[] EncryptionKey { get; set; }
        public string? NewKey { get; set; }
 
        public bool IsNewFormat { get; set; }

        public string IpAddress { get; set; }

        public int KeepAliveCount { get; set; }

        public TimeZoneInfo TimeZoneInfo { get; set; }

        public IHexUpdateManager FirmwareUpdateManager { get; set; }
        public bool MRamInstalled { get; set; }
        public bool CanSendAPBPositions { get; set; }
        public bool? DoorsSupportAPB { get; set; }
        public bool Invalid { get; private set; }
        public PanelRunMode RunningMode { get; set; }
        public DateTime BootloaderVersion { get; set; }

        public bool UsesDoorGlobalIndexes
        {
            get
            {
                // Throws because the model checks below need PanelModel.
                if (PanelModel == null)
                    throw new Exception("Panel Model Not Set in Session");

                // True only for new-format sessions on ELEV64 or IO64 panels, or on PRS panels
                // that are not doors.
                return (IsNewFormat && (this.Is().ELEV64() || this.Is().IO64() || (this.Is().PRS() && this.IsNot().Door())));
            }
        }

        public bool FirmwareCurrent
        {
            get
            {
                // Only firmware dates are compared against the minimum for this device type, and
                // an equal date counts as current.
                FirmwareVersion minVersion = SystemLimitations.FirmwareLimitations.MinFirmwareVersionFor(FirmwareDeviceType);
                return Version.FirmwareDate >= minVersion.FirmwareDate;
            }

        }

        public bool ShouldSyncTime => KeepAliveCount >= NumberOfKeepAlivesBeforeTimeSync;

        public bool Active { get; private set; }
        public bool Disconnecting { get; set; }


        public SocketAsyncEventArgs ReceiveArgs { get; set; } //Data Receive
        public SocketAsyncEventArgs? SendArgs { get; set; } //Data Send

        public uint PanelId { get; set; }
        public string? MacAddress { get; set; }

        public ushort SessionId { get; private set; } //Uniquie to each TCP-IP Session, not diff calls

        public CommunicationServer Server { get; set; }

        /// <summary>
        /// Sessions are identified globally by MAC address, so this is null until the MAC is known
        /// or after MarkAsInactive.
        /// </summary>
        public string GlobalIdentifier => MacAddress;


        public void ReleaseSendLock()
        {
            // Checking CurrentCount first keeps the count from rising above its maximum of one,
            // which would throw SemaphoreFullException.
            if (SendLock.CurrentCount == 0)
                SendLock.Release();
        }

        #endregion

        #region MultiTenant Properties

        public Guid TenantId { get; set; }

        #endregion

        public PanelStatusEntity Status { get; set; }
        public PanelStatusTimer StatusTimer { get; private set; }
        public ExpanderStatusDebouncer ExpanderDebouncer { get; private set; }

        internal event EventHandler<EventArgs>? ConnectionInvalid;

        internal event EventHandler<EventArgs> ActivityTimeout;
        internal event EventHandler<CommandCompletedEventArgs> CommandCompleted;

        private readonly OutgoingMessageQueue outgoingMessageQueue;
        private readonly Timer activityTimer;

        private DateTime? lastContact;

        public PanelSession(IServiceProvider serviceProvider, TCPServerConfiguration config, CommunicationServer server, SocketAsyncEventArgs receiveArgs, SocketAsyncEventArgs sendArgs)
        {
            _config = config;
            Server = server;

            ReceiveArgs = receiveArgs;
            SendArgs = sendArgs;
            SessionId = 0;
            // The queue is built through dependency injection, with this session as an extra
            // constructor argument.
            outgoingMessageQueue = ActivatorUtilities.CreateInstance<OutgoingMessageQueue>(serviceProvider, this);

            // Created stopped; MarkAsActive starts it.
            activityTimer = new Timer(ActivityTimerElapsed, this, Timeout.Infinite, Timeout.Infinite);

            // Starts with a NullHexUpdateManager until another manager is assigned.
            FirmwareUpdateManager = new NullHexUpdateManager(this);

            StatusTimer = new PanelStatusTimer(this);
            ExpanderDebouncer = ActivatorUtilities.CreateInstance<ExpanderStatusDebouncer>(serviceProvider, this, _config);
        }

        public void Dispose()
        {
            // Each disposal is wrapped separately so that one failure does not skip the rest.
            try { ReceiveArgs.Dispose(); } catch { }
            try { SendArgs?.Dispose(); } catch { }
            try { outgoingMessageQueue.Dispose(); } catch { }
            try { activityTimer.Dispose(); } catch { }
            try { ExpanderDebouncer?.Dispose(); } catch { }
        }

        /// <summary>
        /// This is a shallow copy, so the clone shares the queue, timers, socket args and key array
        /// with this session.
        /// </summary>
        public object Clone() => MemberwiseClone();


        Task IPanelSession.Send(ICommand command) => Send(command as IGen1Command);
        /// <summary>
        /// OfType drops commands that are not IGen1Command, and the chained send is always
        /// non-priority.
        /// </summary>
        Task IPanelSession.ChainedSend(params ICommand[] commands) => ChainedSend(false, commands.OfType<IGen1Command>().ToArray());

        public bool SupportsAPB()
        {
            if(this == null || this.MRamInstalled == false || (this.DoorsSupportAPB.HasValue && this.DoorsSupportAPB.Value == false))
            {
                return false; 
            }
            // With memory installed and door support not ruled out (null counts as possible), the
            // result depends only on whether the panel is a door model.
            return this.Is().Door();
        }

        public void UpdateLastContact() => lastContact = DateTime.UtcNow;

        public void MarkAsActive(ushort sessionId)
        {
            // Zero is what GetNextSessionId returns when every id is taken.
            if (sessionId == 0)
                throw new InvalidOperationException("Invalid Session ID Received for Panel");

            Active = true;
            UpdateLastContact();
            SessionId = sessionId;
            // The timer fires every TimeToLiveInterval milliseconds, the first time after one
            // interval.
            activityTimer.Change(_config.TimeToLiveInterval, _config.TimeToLiveInterval);
            // The subscription is added on every call, so calling MarkAsActive twice forwards each
            // completion twice.
            outgoingMessageQueue.CommandCompleted += OutgoingQue_CommandCompleted;
        }

        public void MarkAsInactive()
        {
            Active = false;
            lastContact = null;
            MacAddress = null;
            PanelId = 0;
        }

        protected void OutgoingQue_CommandCompleted(object sender, CommandCompletedEventArgs e) => CommandCompleted?.Invoke(this, e);

        public async Task ReceivedPacket(PanelPacketType packetType)
        {
            // Lets the outgoing queue match a received packet type against what it is waiting for.
            await outgoingMessageQueue.ReceivedResponseFor(packetType);
        }

        public Task Send(IGen1Command command, bool isPriority = false)
        {
            // Queuing returns at once, so the returned task completes before the command is
            // actually sent.
            outgoingMessageQueue.QueCommand(command, isPriority);
            return Task.CompletedTask;
        }

        public async Task ChainedSend(bool isPriority, params IGen1Command[] commands)
        {
            // Commands are queued in array order, all with the same priority.
            foreach (var command in commands)
                await Send(command, isPriority);
        }

        private void ActivityTimerElapsed(object stateInfo)
        {
            // An inactive session stops its own timer here.
            if (!Active)
            {
                try
                {
                    activityTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    return;
                }
                catch (ObjectDisposedException) { }
            }

            var lastContactTicked = lastContact;
            if (!lastContactTicked.HasValue)
                return;
            // Example: with TimeBeforeAutoDisconnect at 90000 and the last contact 95 seconds ago,
            // the panel is timed out.
            if (((DateTime.UtcNow - lastContactTicked.Value).TotalMilliseconds) > _config.TimeBeforeAutoDisconnect)
                ClientTimedOut();
        }

        public void MarkSessionAsInvalid()
        {
            // Invalid is never reset once set.
            Invalid = true;
            ConnectionInvalid?.Invoke(this, new EventArgs());
        }

        private void ClientTimedOut()
        {
            // The timer is stopped first so it does not raise the timeout again while handlers
            // run.
            activityTimer.Change(Timeout.Infinite, Timeout.Infinite);
            ActivityTimeout?.Invoke(this, new EventArgs());
        }

    }
}
