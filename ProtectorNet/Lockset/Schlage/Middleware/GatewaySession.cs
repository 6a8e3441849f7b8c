/*
 * Runs one live websocket session with a door-lock gateway for one tenant. Start sends an event
 * subscription, launches the ReceiveData loop, records the gateway in the database, then arms two
 * ten-second timers that poll lock states and link connections. ReceiveData routes each frame to
 * one of two places: the waiter that SendRequest registered under the frame's request id, or
 * AuditProcessing, which decodes audits, assembles card reads and forwards them to the web server
 * link. In-memory dictionaries keyed by lockset serial or link id hold status, connection,
 * override and held-audit state between these paths. CloseSocket, TimeoutGateway and ReceiveData's
 * close and error handling stop the timers and deregister the session from the manager.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.Lockset.Schlage.Common.DTO;
using ProtectorNet.Lockset.Schlage.Common.DTO.Enums;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses;
using ProtectorNet.MultiTenant.Database;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Microsoft.EntityFrameworkCore;

namespace ProtectorNet.Lockset.Schlage.Middleware
{
    /// <summary>
    /// There is one instance per connected gateway. Its identity properties can change while it is
    /// connected, when a newer panel record with the same serial is adopted.
    /// </summary>
    public class GatewaySession
    {
        /// <summary>
        /// GatewayId, PartitionId and CustomerId start from the gateway record given to the
        /// constructor. FollowReplacedGatewayPanelAsync overwrites them when a newer record with
        /// the same serial appears.
        /// </summary>
        public int GatewayId { get; protected set; }
        public int PartitionId { get; protected set; }
        public int CustomerId { get; protected set; }

        /// <summary>
        /// Matched against SerialNumberLong when the gateway record is looked up by serial, and
        /// passed as the gateway key in every web server notification.
        /// </summary>
        public string SerialNumber { get; protected set; }

        public string PanelMacAddress { get; protected set; }

        /// <summary>
        /// Raised by AuditProcessing for every audit that is not held back in _queuedAudits, before
        /// the device status is updated.
        /// </summary>
        public event EventHandler<OnAuditEventArgs> OnAudit;

        /// <summary>
        /// Incremented with Interlocked before each request, so the first request id sent is 2 and
        /// concurrent callers never share an id.
        /// </summary>
        private int _requestId = 1;
        /// <summary>
        /// Incremented on every Start, so each reconnect on this session sends a new subscription
        /// id.
        /// </summary>
        private int _subscriptionId = 1;

        private readonly IWebsocketManager _manager;

        private readonly ILogger<GatewaySession> _logger;
        private readonly ISchlageGatewayServer _schlageGatewayServer;
        private readonly ICredentialConverter _stringConverter;

        /// <summary>
        /// A scope created in the constructor and owned by this session. GetDb and the database
        /// director resolve their services from it.
        /// </summary>
        private readonly IServiceScope _serviceProvider;

        private readonly Guid _tenantId;

        private WebSocket _webSocket;

        private string _password;

        /// <summary>
        /// Set once InitialUpdateGatewayDB has updated the gateway record and cleared by
        /// CloseSocket. It is read through isCommisioned.
        /// </summary>
        private bool _commisoned;

        /// <summary>
        /// Set by TimeoutGateway and cleared by the first poll that gets a response. While it is
        /// set, a close frame from the gateway only disposes the socket and leaves the session
        /// registered with the manager.
        /// </summary>
        public bool _timeout;
        /// <summary>
        /// The start time and length of the current timeout window, checked by
        /// CheckIfTimeoutIsDone. Start resets both on reconnect.
        /// </summary>
        private DateTime? _timeoutStart;
        private int _timeoutMinutes = 0;

        public SchlageDatabaseDirector DbDirector { get; protected set; }

        /// <summary>
        /// Event waiters keyed by audit type name. AuditProcessing removes and completes the
        /// matching entry when an audit of that type arrives.
        /// </summary>
        private readonly ConcurrentDictionary<string, TaskCompletionSource<EngageEventMessage>> _eventWaiters;

        /// <summary>
        /// Pending SendRequest calls keyed by request id. ReceiveData removes and completes the
        /// entry whose id a response carries; otherwise the timeout continuation removes it.
        /// </summary>
        private readonly ConcurrentDictionary<int, TaskCompletionSource<EngageGatewayResponse>> _waiters;
        /// <summary>
        /// Override flag per link id. It is read for every status update and audit and written
        /// through SetLockOverrideStatus.
        /// </summary>
        private readonly ConcurrentDictionary<string, bool> _overrideStatus = new();

        /// <summary>
        /// The lockset id that the link list poll last reported for each link id. It is used to
        /// check which lockset currently holds a link.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _edgeDeviceIds = new();

        /// <summary>
        /// Link, lockset and serial combinations already warned about, so each mismatch is logged
        /// once rather than on every check.
        /// </summary>
        private readonly ConcurrentDictionary<string, bool> _reportedLinkMismatches = new();

        /// <summary>
        /// Holds at most one audit per device id until a later card or id audit completes it. A
        /// newly held audit replaces the earlier one.
        /// </summary>
        private ConcurrentDictionary<string, EngageAuditWrapper> _queuedAudits = new();

        /// <summary>
        /// Decremented, with a floor of zero, for each DBCommandProcessed audit. While it is
        /// nonzero, waitingForDBChangeResponse reports true.
        /// </summary>
        private int _waitingForDBChangeResponse;

        /// <summary>
        /// Display status per lockset serial, such as Secure or Frozen Passage. It is seeded by
        /// InitialUpdateGatewayDB and changed by the status poll and by override audits.
        /// </summary>
        private ConcurrentDictionary<string, string> _edgeDeviceStatus;

        /// <summary>
        /// Connected flag per link id, as last reported by the link list poll.
        /// </summary>
        private ConcurrentDictionary<string, bool> _edgeDeviceConnection;


        /// <summary>
        /// Once Start arms them, both timers fire every ten seconds. Each stops itself when the
        /// socket is no longer open.
        /// </summary>
        private System.Timers.Timer _lockStatusTimer;
        private System.Timers.Timer _lockConnectionTimer;

        /// <summary>
        /// Null whenever the gateway server is null. The notification calls below each check the
        /// server's WebServer for null before use.
        /// </summary>
        public IEngageWebServerLink WebServer
        {
            get
            {
                if (_schlageGatewayServer == null)
                    return null;
                return _schlageGatewayServer.WebServer;
            }
        }

        public DeviceLimitations Limitations { get; } = new DeviceLimitations();

        /// <summary>
        /// Builds the per-session state and copies the identity fields from the given gateway
        /// record. The database director is created last, from the session's own scope, with this
        /// session passed in. The socket is still null at that point; Start sets it.
        /// </summary>
        public GatewaySession(Guid tenantId, ICredentialConverter stringConverter, IEngageGatewayLink gatewayLink, 
            IServiceScopeFactory serviceProvider, ILogger<GatewaySession> logger, IWebsocketManager manager, 
            ISchlageGatewayServer schlageGatewayServer, string SerialNumber, string Password, SchlageGateway gateway)
        {
            _waiters = new ConcurrentDictionary<int, TaskCompletionSource<EngageGatewayResponse>>();
            _manager = manager;
            this.SerialNumber = SerialNumber;
            _eventWaiters = new ConcurrentDictionary<string, TaskCompletionSource<EngageEventMessage>>();
            _password = Password;
            _commisoned = false;            
            _schlageGatewayServer = schlageGatewayServer;
            _logger = logger;
            _serviceProvider = serviceProvider.CreateScope();
            _waitingForDBChangeResponse = 0;

            _tenantId = tenantId;

            _edgeDeviceStatus = new ConcurrentDictionary<string, string>();

            _edgeDeviceConnection = new ConcurrentDictionary<string, bool>();

            _timeout = false;

            _stringConverter = stringConverter;

            _lockStatusTimer = new System.Timers.Timer();
            _lockConnectionTimer = new System.Timers.Timer();

            PartitionId = gateway.PartitionId;
            GatewayId = gateway.Id;
            CustomerId = gateway.CustomerId;
            PanelMacAddress = gateway.PanelMacAddress;

            DbDirector = ActivatorUtilities.CreateInstance<SchlageDatabaseDirector>(_serviceProvider.ServiceProvider, this);
        }

        /// <summary>
        /// Returns null until Start has set a socket.
        /// </summary>
        public WebSocket GetWebSocket()
        {
            return _webSocket;
        }

        public string AddEdgeDevice(string deviceSerialNumber)
        {
            // Seeds a lockset as Secure. TryAdd keeps any status the lockset already has, so
            // reseeding on reconnect does not reset a known state.
            _edgeDeviceStatus.TryAdd(deviceSerialNumber, "Secure");
            return deviceSerialNumber;
        }

        public void AddEdgeDevice(string linkId, bool connected)
        {
            // Registers a link's connection flag only if the link is new; GetAllLockConnection
            // uses TryUpdate for later changes.
            _edgeDeviceConnection.TryAdd(linkId, connected);
        }

        public string RemoveEdgeDevice(string deviceSerialNumber, string linkId)
        {
            // Clears the lockset's status and the link's connection flag and lockset mapping. Any
            // of these keys may already be absent.
            _edgeDeviceStatus.TryRemove(deviceSerialNumber, out _);
            _edgeDeviceConnection.TryRemove(linkId, out _);
            _edgeDeviceIds.TryRemove(linkId, out _);
            return deviceSerialNumber;
        }

        public string UpdateEdgeDeviceStatus(string deviceSerialNumber, string currentStatus)
        {
            // Only changes locksets that are already tracked. For an unknown serial oldVal is
            // null, TryUpdate fails and the method returns null. For a seeded lockset, moving from
            // Secure to Passage returns Passage.
            var oldVal = _edgeDeviceStatus.FirstOrDefault(s => s.Key == deviceSerialNumber).Value;
            _edgeDeviceStatus.TryUpdate(deviceSerialNumber, currentStatus, oldVal);
            return (_edgeDeviceStatus.FirstOrDefault(s => s.Key == deviceSerialNumber).Value);
        }

        public string GetEdgeDeviceStatus(string deviceSerialNumber)
        {
            // Null for a lockset that was never seeded.
            return _edgeDeviceStatus.FirstOrDefault(s => s.Key == deviceSerialNumber).Value;
        }

        public bool GetEdgeDeviceConnection(string linkId)
        {
            // False for a link that was never reported, the same as for a disconnected one.
            return _edgeDeviceConnection.FirstOrDefault(s => s.Key == linkId).Value;
        }

        // A panel can be replaced by adding it again in the Engage app, which creates a new
        // panel record for the same serial number. The connection then belongs to the new
        // panel, so follow it.
        private async Task FollowReplacedGatewayPanelAsync()
        {
            // Takes the non-deleted gateway record with this serial that has the highest Id as the
            // current panel.
            using var db = await this.GetDb();
            var currentPanel = await db.SchlageGateways.FilterSoftDeleted()
                .Where(e => e.SerialNumberLong == this.SerialNumber)
                .OrderByDescending(e => e.Id)
                .FirstOrDefaultAsync();

            // When that record differs from the panel in use, the identity fields switch over.
            // InitialUpdateGatewayDB then runs again, so the new record gets the connection data
            // and a connected notification.
            if (currentPanel != null && currentPanel.Id != this.GatewayId)
            {
                this._logger.LogWarning("Gateway {Gateway} panel {OldPanelId} was replaced by panel {NewPanelId} (added again in the Engage app); the connection now belongs to the new panel", this.SerialNumber, this.GatewayId, currentPanel.Id);
                this.GatewayId = currentPanel.Id;
                this.PartitionId = currentPanel.PartitionId;
                this.CustomerId = currentPanel.CustomerId;
                this.PanelMacAddress = currentPanel.PanelMacAddress;
                await this.InitialUpdateGatewayDB();
            }
        }

        // Keeps doors and devices in step with the links the panel reports for their locksets
        private async Task ReconcileDoorLinksAsync(List<GatewayLinkListResponseBody> linkList)
        {
            // Maps each reported lockset id, trimmed and upper-cased, to its link id, skipping
            // entries that lack either id. If a lockset appears on several links, the first in the
            // list wins: ' ab12 ' on L1 followed by 'AB12' on L2 maps AB12 to L1.
            var linkIdsByDevice = linkList
                .Where(e => !string.IsNullOrWhiteSpace(e.DeviceId) && !string.IsNullOrEmpty(e.LinkId))
                .GroupBy(e => e.DeviceId.Trim().ToUpperInvariant())
                .ToDictionary(e => e.Key, e => e.First().LinkId);

            using var db = await this.GetDb();
            // Doors on this panel that have no short serial are never relinked.
            var doors = await db.SchlageLocks.FilterSoftDeleted()
                .Where(e => e.ParentPanelId == this.GatewayId && e.SerialNumberShort != null)
                .ToListAsync();

            var changed = false;
            foreach (var door in doors)
            {
                // A lockset missing from the list gives a null link. Null and empty links compare
                // equal here, so a door with no link whose lockset is absent is skipped.
                linkIdsByDevice.TryGetValue(door.SerialNumberShort.Trim().ToUpperInvariant(), out var newLinkId);
                if (string.Equals(door.LinkId ?? "", newLinkId ?? "", StringComparison.Ordinal))
                    continue;

                if (newLinkId == null)
                    this._logger.LogWarning("Door {Door} lost link {LinkId} on gateway {Gateway}: its lockset was unlinked outside this system", door.Name, door.LinkId, this.SerialNumber);
                else
                    this._logger.LogWarning("Door {Door} moved from link {OldLinkId} to {NewLinkId} on gateway {Gateway}: its lockset was linked outside this system", door.Name, door.LinkId, newLinkId, this.SerialNumber);

                // The door row and the director both get the new link, which is null when the
                // lockset is no longer linked.
                door.LinkId = newLinkId;
                this.DbDirector.ChangeLink(door.Id, newLinkId);
                changed = true;
            }

            // The gateway name and site reference are needed to find and label device rows of the
            // same site.
            var gateway = await db.SchlageGateways
                .Where(e => e.Id == this.GatewayId)
                .Select(e => new { e.Name, e.SiteReference })
                .FirstOrDefaultAsync();

            if (gateway != null)
            {
                // Gateway-type devices are excluded, so only locksets are relinked.
                var devices = await db.SchlageDevices.FilterSoftDeleted()
                    .Where(e => e.SiteReference == gateway.SiteReference && e.DeviceType != "gwe" && e.DeviceType != "gwe2" && e.SerialNumberShort != null)
                    .ToListAsync();

                foreach (var device in devices)
                {
                    linkIdsByDevice.TryGetValue(device.SerialNumberShort.Trim().ToUpperInvariant(), out var newLinkId);
                    var onThisGateway = string.Equals(device.GatewaySerialNumber?.Trim(), this.SerialNumber, StringComparison.OrdinalIgnoreCase);

                    // A lockset that is no longer linked is detached only if it was recorded on
                    // this gateway. One recorded on another gateway is left as it is.
                    if (newLinkId == null && onThisGateway)
                    {
                        device.GatewayName = "";
                        device.GatewaySerialNumber = "";
                        device.LinkId = "";
                        changed = true;
                    }
                    else if (newLinkId != null && (!onThisGateway || device.LinkId != newLinkId || device.GatewayName != gateway.Name))
                    {
                        // A lockset found in this list is claimed by this gateway when it was
                        // recorded elsewhere, or when its link or gateway name is out of date.
                        device.GatewayName = gateway.Name;
                        device.GatewaySerialNumber = this.SerialNumber;
                        device.LinkId = newLinkId;
                        changed = true;
                    }
                }
            }

            // Doors and devices are saved together in one call, and only when something changed.
            if (changed)
                await db.SaveChangesAsync();
        }

        // Returns true if a link is connected on this gateway, optionally matching the lockset
        // that currently holds it. A link can move between devices, so check the mapping before
        // trusting the connection.
        public bool GetEdgeDeviceConnection(string linkId, string serialNumber)
        {
            // An unknown or disconnected link is never reported as connected.
            if (!this.GetEdgeDeviceConnection(linkId))
                return false;
            // The connection flag alone decides in two cases: when there is no serial to compare,
            // and before the link poll has recorded a lockset for the link.
            if (string.IsNullOrEmpty(serialNumber) || !this._edgeDeviceIds.TryGetValue(linkId, out var deviceId) || string.IsNullOrEmpty(deviceId))
                return true;
            // The serial is trimmed, then compared case-insensitively, so link L1 holding ab12
            // matches ' AB12 '.
            if (string.Equals(deviceId, serialNumber.Trim(), StringComparison.OrdinalIgnoreCase))
                return true;

            // The key combines the link, the recorded lockset and the requested serial, so each
            // distinct mismatch is logged once. A mismatch always returns false.
            if (this._reportedLinkMismatches.TryAdd($"{linkId}:{deviceId}:{serialNumber}", true))
                this._logger.LogWarning("Link {LinkId} on gateway {Gateway} now belongs to lockset {DeviceId}, not {SerialNumber}", linkId, this.SerialNumber, deviceId, serialNumber);
            return false;
        }

        public ConcurrentDictionary<string, string> GetAllEdgeDeviceStatus()
        {
            // Returns the live dictionary rather than a copy, so callers both see and can change
            // the session's state.
            return _edgeDeviceStatus;
        }

        public Guid GetTenantId()
        {
            return _tenantId;
        }

        public string GetPassword()
        {
            return _password;
        }

        public bool isCommisioned()
        {
            return _commisoned;
        }

        public bool waitingForDBChangeResponse()
        {
            // Nonzero means DBCommandProcessed audits are still expected.
            return _waitingForDBChangeResponse != 0;
        }

        /// <summary>
        /// True only while a socket is set and open; SendRequest and both polls check the same
        /// condition.
        /// </summary>
        public bool isWebSocketOpen => this._webSocket != null && this._webSocket.State == WebSocketState.Open;

        /// <summary>
        /// Must be given an open socket. The order matters: ReceiveData has to be running before
        /// InitialUpdateGatewayDB, because that method's SendRequest only completes when the
        /// receive loop dispatches the response. The returned task completes only when the receive
        /// loop ends.
        /// </summary>
        public async Task Start(WebSocket webSocket)
        {
            // Clears any earlier timeout window when the gateway reconnects.
            _timeoutMinutes = 0;
            _timeoutStart = null;
            _webSocket = webSocket;

            _logger.LogInformation("New Gateway Sessions Created for " + SerialNumber);

            // Request Gateway Events
            List<SubscriptionRequest.subscriptionReqBody> subscriptions = new();

            // Subscribes to events from the gateway itself and from its edge devices.
            // AuditProcessing forwards every source other than edgeDevice without decoding it.
            subscriptions.Add(new SubscriptionRequest.subscriptionReqBody()
            {
                Source = "gateway",
                EventingEnabled = true
            });
            subscriptions.Add(new SubscriptionRequest.subscriptionReqBody()
            {
                Source = "edgeDevice",
                EventingEnabled = true
            });

            SubscriptionRequest sReq = new SubscriptionRequest();
            sReq.SubscriptionId = this._subscriptionId;
            this._subscriptionId++;
            sReq.Subscription = subscriptions;
            string JsonSub = Newtonsoft.Json.JsonConvert.SerializeObject(sReq);
            byte[] buffer = System.Text.Encoding.UTF8.GetBytes(JsonSub);

            await webSocket.SendAsync(new ArraySegment<byte>(buffer), WebSocketMessageType.Text, true, System.Threading.CancellationToken.None);

            // StartNew with an async method yields a Task<Task>. Awaiting it once returns the
            // loop's own task, which is awaited at the end.
            var t = await Task.Factory.StartNew(ReceiveData);

            await InitialUpdateGatewayDB();

            SetLockStatusTimer();
            SetLockConnectionTimer();

            DbDirector.Start();

            await t;
        }

        /// <summary>
        /// Polls GetAllLockStatus every 10 seconds. The handler discards the returned task, so
        /// errors surface only through that method's own logging.
        /// </summary>
        public void SetLockStatusTimer()
        {
            this._logger.LogInformation("Setting Lock Status Timer For Gateway " + SerialNumber);
            _lockStatusTimer.Interval = 10000; //10 sec
            _lockStatusTimer.Elapsed += (sender, e) => GetAllLockStatus();
            _lockStatusTimer.AutoReset = true;
            _lockStatusTimer.Enabled = true;
        }

        /// <summary>
        /// Polls GetAllLockConnection every 10 seconds. As with the status timer, errors are only
        /// logged inside the polled method.
        /// </summary>
        public void SetLockConnectionTimer()
        {
            this._logger.LogInformation("Setting Lock Status Connection For Gateway " + SerialNumber);
            _lockConnectionTimer.Interval = 10000; //10 sec
            _lockConnectionTimer.Elapsed += (sender, e) => GetAllLockConnection();
            _lockConnectionTimer.AutoReset = true;
            _lockConnectionTimer.Enabled = true;
        }

        /// <summary>
        /// Each call returns a new context for this session's tenant, with UseChangeTracker set to
        /// false. The caller disposes the context.
        /// </summary>
        public async Task<MainDatabaseContext> GetDb()
        {
            var factory = this._serviceProvider.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            var db = await factory.LocateDatabase(this._tenantId);
            db.UseChangeTracker = false;
            return db;
        }

        /// <summary>
        /// Sends a request over the socket and waits up to 30 seconds for the response with the
        /// same request id. A string body is sent as is, any other object as compact JSON, and null
        /// as an empty body. A timeout returns default(T), and a status not starting with 2 throws
        /// HttpRequestException. Otherwise the body is returned raw when T is string, or
        /// deserialized into T.
        /// </summary>
        public async Task<T> SendRequest<T>(HttpMethod method, string route, object body = null)
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            var strBody = "";
            if (body != null)
            {
                if (body.GetType() == typeof(string))
                    strBody = body.ToString();
                else
                    strBody = Newtonsoft.Json.JsonConvert.SerializeObject(body, Newtonsoft.Json.Formatting.None);
            }

            EngageJsonRequest request = new EngageJsonRequest()
            {
                RequestId = Interlocked.Increment(ref _requestId),
                Request = new EngageJsonRequest.JSON_METHOD()
                {
                    Method = method.ToString().ToUpper(),
                    Path = route,
                    MessageBody = strBody
                }
            };

            // This is checked before the waiter is added, so a closed socket throws without
            // leaving a waiter behind.
            if (_webSocket == null || _webSocket.State != WebSocketState.Open)
                throw new Exception("Websocket connection to the gateway is not open");

            // Registered before sending, so a fast response always finds a waiter to complete.
            var tcs = new TaskCompletionSource<EngageGatewayResponse>();
            if (!_waiters.TryAdd(request.RequestId, tcs))
                throw new Exception("Failed to add TaskCompletionSource to ConcurrentDictionary");
            byte[] data = System.Text.Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(request, Newtonsoft.Json.Formatting.None));
            await _webSocket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Text, true, System.Threading.CancellationToken.None);

            CancellationTokenSource timerToken = new CancellationTokenSource();
            TimeSpan timeout = TimeSpan.FromSeconds(30);

            // This continuation runs both when the delay expires and after it is cancelled. It
            // warns only on real expiry; in the other case ReceiveData has already removed the
            // waiter, so the removal does nothing.
            var timer = Task.Delay(timeout, timerToken.Token).ContinueWith(_ =>
            {
                if (!timerToken.IsCancellationRequested)
                    _logger.LogWarning("Waiter for {route} expired after {timeout}ms", route, timeout);
                _waiters.TryRemove(request.RequestId, out var _);
                timerToken.Dispose();
                return default(T);
            });

            // Whichever task finishes first decides. The timer task never completes tcs, so a
            // response that arrives after the deadline finds no waiter and is dropped.
            var result = await Task.WhenAny(tcs.Task, timer);
            if (result == tcs.Task)
            {
                timerToken.Cancel();
                timerToken.Dispose();
                sw.Stop();
                _logger.LogDebug("HTTP Request {0} to {1} returned {2} after {3}ms", route, SerialNumber.TrimStart('0'), tcs.Task.Result?.Response.Status, sw.ElapsedMilliseconds);
                if (!string.IsNullOrEmpty(strBody))
                    _logger.LogDebug("Request: {0}", strBody);
                _logger.LogTrace("Response: {0}", tcs.Task.Result?.Response?.MessageBody);
                if (tcs.Task.Result?.Response.Status.StartsWith("2") != true)
                {
                    // Numeric status text such as 404 parses to the matching HttpStatusCode;
                    // unparsable status text leaves it at 0.
                    _ = System.Enum.TryParse(tcs.Task.Result.Response.Status, out System.Net.HttpStatusCode statusCode);
                    // The HttpRequestException carrying the gateway's status message passes the
                    // filter and escapes. If the error body cannot be deserialized, that failure
                    // is swallowed and the generic exception below, with an empty message, is
                    // thrown instead.
                    try
                    {
                        var decodeError = Newtonsoft.Json.JsonConvert.DeserializeObject<ErrorResponse>(tcs.Task.Result?.Response?.MessageBody);
                        _logger.LogError("HTTP Request {0} to {1} returned a {2} with error {3}", route, SerialNumber.TrimStart('0'), statusCode, decodeError?.StatusMessage);
                        throw new HttpRequestException(
                            decodeError?.StatusMessage,
                            null,
                            statusCode
                        );
                    }
                    catch (Exception e) when (e is not HttpRequestException) { }

                    throw new HttpRequestException(
                        "",
                        null,
                        statusCode
                    );
                }

                // String callers get the raw message body through Convert.ChangeType.
                if (typeof(T) == typeof(string))
                    return (T)Convert.ChangeType(tcs.Task.Result?.Response?.MessageBody, typeof(T));
                return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(tcs.Task.Result?.Response?.MessageBody ?? "");
            }

            // Timeout
            return default;
        }

        /// <summary>
        /// Polls the link list and updates the connection map. The web server is told about each
        /// link that appears, changes state or disappears; the method then follows a replaced panel
        /// and reconciles door links. Any response clears _timeout, even one without a link list.
        /// Exceptions are logged, so a timer tick never throws.
        /// </summary>
        public async Task GetAllLockConnection()
        {
            try
            {
                // Stops polling once the socket is gone; Start arms the timer again on reconnect.
                if (_webSocket == null || _webSocket.State != WebSocketState.Open)
                {
                    _lockConnectionTimer.Stop();
                    return;
                }
                var result = await SendRequest<GatewayLinkListResponse>(HttpMethod.Get, "/edgeDevices/linkList");
                // A null result means the 30-second wait timed out, and nothing changes.
                if (result != null)
                {
                    _timeout = false;
                    if (result.LinkList == null)
                        return;

                    foreach (var item in result.LinkList)
                    {
                        // The lockset is recorded for every listed link, new or known, so
                        // GetEdgeDeviceConnection can detect a link that has moved.
                        _edgeDeviceIds[item.LinkId] = item.DeviceId?.Trim();
                        // A new link is reported as commissioned only if it is connected; a new
                        // link that is disconnected is recorded silently.
                        if (!_edgeDeviceConnection.ContainsKey(item.LinkId))
                        {
                            AddEdgeDevice(item.LinkId, item.LinkCommStatus == "connected");
                            if (item.LinkCommStatus == "connected")
                            {
                                if (_schlageGatewayServer.WebServer != null)
                                {
                                    await _schlageGatewayServer.WebServer.EngageLockComissioned(_tenantId, item.LinkId, SerialNumber);
                                }
                            }

                        }
                        else
                        {
                            var currentValue = (_edgeDeviceConnection.FirstOrDefault(e => e.Key == item.LinkId).Value);
                            // Notifications go out only on a change: becoming connected sends
                            // commissioned, becoming disconnected sends lost connection.
                            if (currentValue != (item.LinkCommStatus == "connected"))
                            {
                                _edgeDeviceConnection.TryUpdate(item.LinkId, item.LinkCommStatus == "connected", currentValue);
                                if (item.LinkCommStatus == "connected")
                                {
                                    if (_schlageGatewayServer.WebServer != null)
                                        await _schlageGatewayServer.WebServer.EngageLockComissioned(_tenantId, item.LinkId, SerialNumber);
                                }
                                else
                                {
                                    if (_schlageGatewayServer.WebServer != null)
                                        await _schlageGatewayServer.WebServer.EngageLockLostConnection(_tenantId, item.LinkId, SerialNumber);
                                }
                            }
                        }
                    }

                    // Drop tracked links the panel no longer reports so they aren't reused as stale data
                    var currentLinkIds = result.LinkList.Select(e => e.LinkId).ToHashSet();
                    // ToList copies the keys first, so entries can be removed while iterating.
                    foreach (var removedLinkId in _edgeDeviceConnection.Keys.Where(e => !currentLinkIds.Contains(e)).ToList())
                    {
                        // Only report a lost connection if the link was connected
                        _edgeDeviceConnection.TryRemove(removedLinkId, out var wasConnected);
                        _edgeDeviceIds.TryRemove(removedLinkId, out _);
                        _logger.LogWarning("Link {LinkId} is no longer on gateway {Gateway}; it was removed outside this system", removedLinkId, this.SerialNumber);
                        if (wasConnected && _schlageGatewayServer.WebServer != null)
                            await _schlageGatewayServer.WebServer.EngageLockLostConnection(_tenantId, removedLinkId, SerialNumber);
                    }

                    // If the panel was replaced in the Engage app, a new panel now owns this connection
                    await FollowReplacedGatewayPanelAsync();

                    // A lockset can move between links in the Engage app; keep matching doors on the new link
                    await ReconcileDoorLinksAsync(result.LinkList);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "GetAllLockConnection threw an exception: " + e.Message);
            }
            
        }

        /// <summary>
        /// Fetches the gateway's device info and updates its record with address, firmware, model
        /// and connect time. It then seeds a Secure status for each lock on the panel, marks the
        /// session commissioned, saves and sends the connected notification. It needs the receive
        /// loop running to get the device info. Failures are logged, and a failure before the flag
        /// is set leaves the session uncommissioned.
        /// </summary>
        public async Task InitialUpdateGatewayDB()
        {
            try
            {
                // An empty string body goes out as an empty message body, the same as no body.
                GatewayDeviceInfoResponse deviceInfo = await SendRequest<GatewayDeviceInfoResponse>(HttpMethod.Get, "/gateway/deviceInfo", "");
                SchlageGateway? gatewayRecord;
                using (var db = await this.GetDb())
                {
                    gatewayRecord = await db.SchlageGateways.FilterSoftDeleted().Where(e => e.Id == GatewayId)
                        .FirstOrDefaultAsync();
                    // Only the Ethernet interface address is recorded; it becomes null when that
                    // interface is not reported.
                    gatewayRecord.LastKnownIPAddress = deviceInfo.GatewayDeviceInfo.IPInterfaces?.EthernetInterfaces?.AssignedIPAddress;
                    gatewayRecord.Installed = true;
                    gatewayRecord.PanelModel = "Engage-Gateway";
                    gatewayRecord.LastConnectDate = System.DateTime.Now;
                    gatewayRecord.LastFirmwareVersion = deviceInfo.GatewayDeviceInfo.FirmwareVersions.Main;
                    var schlageLocks = await db.SchlageLocks.FilterSoftDeleted().Where(e => e.ParentPanelId == gatewayRecord.Id).ToListAsync();
                    foreach (var schlageLock in schlageLocks)
                    {
                        // Seeding uses TryAdd, so locks already tracked keep their current status.
                        AddEdgeDevice(schlageLock.SerialNumberShort);
                    }
                    _commisoned = true;
                    await db.SaveChangesAsync();

                    if (_schlageGatewayServer.WebServer != null)
                        await _schlageGatewayServer.WebServer.EngageGatewayConnectedNotification(
                        this._tenantId, 
                        gatewayRecord.SerialNumberShort, 
                        gatewayRecord.PartitionId, 
                        gatewayRecord.CustomerId, 
                        true, 
                        gatewayRecord);                    
                }   
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "InitialUpdateGatewayDB threw an exception: " + ex.Message);
            }
        }
        /// <summary>
        /// Fetches lock and sensor state for all links and sends each matched lock's status and
        /// tamper state to the web server. It returns early, without a request, when the gateway
        /// has no locks. It stops its own timer when the socket is closed or when no gateway record
        /// has this serial.
        /// </summary>
        public async Task GetAllLockStatus()
        {
            try
            {
                if (_webSocket == null || _webSocket.State != WebSocketState.Open)
                {
                    _lockStatusTimer.Stop();
                    return;
                }
                SchlageGateway? gatewayRecord;

                using (var db = await this.GetDb())
                {
                    gatewayRecord = await db.SchlageGateways.FilterSoftDeleted().Where(e => e.SerialNumberLong == this.SerialNumber).FirstOrDefaultAsync();
                    if (gatewayRecord == null)
                    {
                        _lockStatusTimer.Stop();
                        return;
                    }

                    // Locks are matched to status entries by link id.
                    var schlageLocks = await db.SchlageLocks.FilterSoftDeleted().Where(e => e.ParentPanelId == gatewayRecord.Id).ToListAsync();
                    if (schlageLocks.Count == 0)
                        return;

                    var deviceStatus = await SendRequest<AllEdgeDeviceStatus>(HttpMethod.Get, "/edgeDevices/lockStatus");
                    if (deviceStatus == null || deviceStatus.EdgeDevice == null)
                        return;

                    _timeout = false;

                    foreach (var item in deviceStatus.EdgeDevice)
                    {

                        // Entries lacking lock or sensor status are skipped, and a link with no
                        // matching lock is logged as an error.
                        if (item.LockStatus != null && item.SensorStatus != null)
                        {
                            var schlageLock = schlageLocks.Where(e => e.LinkId == item.LinkId).FirstOrDefault();
                            if (schlageLock == null)
                            {
                                _logger.LogError("Failed to find schlage lock with LinkId {0}", item.LinkId);
                            }
                            else
                            {
                                // remember the current state for later use in the sender
                                var currentOverrideStatus = GetLockOverrideStatus(item.LinkId);

                                // Each lock state code maps to a status label, a locked flag and a
                                // time zone mode. sec gives Secure, locked, Card. pass,
                                // momUnlck and frznPass give unlocked with Unlock. frznSec
                                // gives locked with Unknown. An unlisted code sends no status update,
                                // but the tamper update below still goes out.
                                switch (item.LockStatus.CurrentLockState)
                                {
                                    case "sec":
                                        UpdateEdgeDeviceStatus(schlageLock.SerialNumberShort, "Secure");
                                        if (_schlageGatewayServer.WebServer != null)
                                            await _schlageGatewayServer.WebServer.LockStatusUpdate(this._tenantId, gatewayRecord, schlageLock, true, currentOverrideStatus ? OverrideType.OverriddenUntilResume : OverrideType.NoOverride, DoorTimeZoneMode.Card, item.SensorStatus.DoorOpen == "T");
                                        break;
                                    case "pass":
                                        UpdateEdgeDeviceStatus(schlageLock.SerialNumberShort, "Passage");
                                        if (_schlageGatewayServer.WebServer != null)
                                            await _schlageGatewayServer.WebServer.LockStatusUpdate(this._tenantId, gatewayRecord, schlageLock, false, currentOverrideStatus ? OverrideType.OverriddenUntilResume : OverrideType.NoOverride, DoorTimeZoneMode.Unlock, item.SensorStatus.DoorOpen == "T");
                                        break;
                                    case "momUnlck":
                                        UpdateEdgeDeviceStatus(schlageLock.SerialNumberShort, "Momentary Unlock");
                                        if (_schlageGatewayServer.WebServer != null)
                                            await _schlageGatewayServer.WebServer.LockStatusUpdate(this._tenantId, gatewayRecord, schlageLock, false, currentOverrideStatus ? OverrideType.OverriddenUntilResume : OverrideType.NoOverride, DoorTimeZoneMode.Unlock, item.SensorStatus.DoorOpen == "T");
                                        break;
                                    case "frznSec":
                                        UpdateEdgeDeviceStatus(schlageLock.SerialNumberShort, "Frozen Secure");
                                        if (_schlageGatewayServer.WebServer != null)
                                            await _schlageGatewayServer.WebServer.LockStatusUpdate(this._tenantId, gatewayRecord, schlageLock, true, currentOverrideStatus ? OverrideType.OverriddenUntilResume : OverrideType.NoOverride, DoorTimeZoneMode.Unknown, item.SensorStatus.DoorOpen == "T");
                                        break;
                                    case "frznPass":
                                        UpdateEdgeDeviceStatus(schlageLock.SerialNumberShort, "Frozen Passage");
                                        if (_schlageGatewayServer.WebServer != null)
                                            await _schlageGatewayServer.WebServer.LockStatusUpdate(this._tenantId, gatewayRecord, schlageLock, false, currentOverrideStatus ? OverrideType.OverriddenUntilResume : OverrideType.NoOverride, DoorTimeZoneMode.Unlock, item.SensorStatus.DoorOpen == "T");
                                        break;
                                }
                                // Tamper state is sent for every matched lock on each tick,
                                // whatever the lock state.
                                if (_schlageGatewayServer.WebServer != null)
                                    await _schlageGatewayServer.WebServer.EngageLockTamperStatus(_tenantId, item.LinkId, SerialNumber, item.SensorStatus.TamperOpen == "T");
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "GetAllLockStatus threw an exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Local shutdown. Finds this session's key in the manager by reference and removes it. It
        /// clears the commissioned flag and stops both timers and the director. It then closes the
        /// output side and reports a local disconnect.
        /// </summary>
        public async Task CloseSocket()
        {
            //Get Id
            var id = _manager.GetAllSockets().FirstOrDefault(s => s.Value == this).Key;

            _logger.LogInformation("Recieve Close Message: " + id);

            _manager.GetAllSockets().TryRemove(id, out _);

            _commisoned = false;
            _lockStatusTimer.Stop();
            _lockConnectionTimer.Stop();

            DbDirector.Stop();

            // If no socket was ever set, only the bookkeeping above happens and no disconnect
            // notification is sent.
            if (_webSocket != null)
            {
                await _webSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", System.Threading.CancellationToken.None);
                if (_schlageGatewayServer.WebServer != null)
                    await _schlageGatewayServer.WebServer.EngageGatewayDisconnectedNotification(
                    this._tenantId,
                    SerialNumber,
                    PanelDisconnectionReason.AdminRequestedDisconnection);
            }
        }

        /// <summary>
        /// Starts a timeout window of Minutes for this gateway. With Reset false, the socket's
        /// output side is also closed and a local disconnect is reported. Because _timeout is now
        /// set, the receive loop keeps the session registered when the close arrives. With Reset
        /// true, only the window restarts.
        /// </summary>
        public async Task TimeoutGateway(int Minutes, bool Reset)
        {
            _logger.LogInformation("Recieved Timeout Message: " + SerialNumber);
            _timeout = true;
            _timeoutMinutes = Minutes;
            _timeoutStart = DateTime.Now;

            if (Reset == false)
            {
                await _webSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", System.Threading.CancellationToken.None);
                if (_schlageGatewayServer.WebServer != null)
                    await _schlageGatewayServer.WebServer.EngageGatewayDisconnectedNotification(
                    this._tenantId,
                    SerialNumber,
                    PanelDisconnectionReason.AdminRequestedDisconnection);
            }
        }

        /// <summary>
        /// Needs TimeoutGateway to have set the start time. Compares elapsed minutes, including
        /// fractions, against the window: with 5 minutes started at 12:00, 12:04:59 gives false and
        /// 12:05:00 gives true. A 0-minute window is done at once. There are no awaits, so the
        /// method completes synchronously.
        /// </summary>
        public async Task<bool> CheckIfTimeoutIsDone()
        {
            DateTime currentTime = DateTime.Now;
            var timeoutTime = (currentTime - _timeoutStart)!.Value;

            if (timeoutTime.TotalMinutes >= _timeoutMinutes)
                return true;

            return false;
        }

        /// <summary>
        /// Waits, with no time limit, for the next audit whose type name equals body, then returns
        /// the raw Event text. Callers waiting on the same name share one waiter and all resume on
        /// the same event.
        /// </summary>
        public async Task<string> WaitForEvent(string body)
        {
            var tcs = new TaskCompletionSource<EngageEventMessage>();
            var result = _eventWaiters.TryAdd(body, tcs);
            if (!result)
                tcs = _eventWaiters.FirstOrDefault(s => s.Key == body).Value;
            var response = await tcs.Task;

            EdgeDeviceAudit eventAudit = Newtonsoft.Json.JsonConvert.DeserializeObject<EdgeDeviceAudit>(response.Event.EventBody);
            var audits = eventAudit.EdgeDevice.Audits;
            // The result is the first audit in the message that completed the waiter, whatever
            // position the matching audit had in that message.
            var eventID = audits[0].Event;

            return eventID;
        }

        /// <summary>
        /// Registers like WaitForEvent but takes an optional time limit. On timeout it throws
        /// TimeoutException and the waiter stays registered, so a later event of that type still
        /// completes it for other callers. A missing or empty audit list and any decoding error
        /// both reach the caller as InvalidOperationException.
        /// </summary>
        public async Task<string> WaitForEventNew(
    string body,
    TimeSpan? timeout = null)
        {
            var tcs = new TaskCompletionSource<EngageEventMessage>();

            var added = _eventWaiters.TryAdd(body, tcs);
            if (!added)
                tcs = _eventWaiters[body];

            Task completed;
            if (timeout != null)
                completed = await Task.WhenAny(
                    tcs.Task,
                    Task.Delay(timeout.Value)
                );
            else completed = await Task.WhenAny(
                    tcs.Task);

            if (completed != tcs.Task)
                throw new TimeoutException(
                    $"Event waiting for '{body}' timed out."
                );

            var response = await tcs.Task;

            try
            {
                var eventAudit = Newtonsoft.Json.JsonConvert.DeserializeObject<EdgeDeviceAudit>(
                    response.Event.EventBody
                );

                if (eventAudit?.EdgeDevice?.Audits?.Any() != true)
                    throw new InvalidOperationException("No audits found in event body.");

                return eventAudit.EdgeDevice.Audits[0].Event;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(
                    "Error processing the event response.", ex);
            }
        }

        /// <summary>
        /// Handles one event message; sources other than edgeDevice are forwarded whole. For each
        /// edge audit, the type and data are decoded and any waiter for that type is completed.
        /// Card, id and command audits are combined before being raised through OnAudit and sent to
        /// the web server. An exception stops the rest of the message's audits and is logged.
        /// </summary>
        public async Task AuditProcessing(EngageEventMessage jsonResponse, string rawMessage)
        {
            try
            {
                if (jsonResponse.Event.Source != "edgeDevice")
                {
                    // Capture these events for debugging
                    _logger.LogWarning("Received non-edgeDevice audit: {0} {1}", jsonResponse.Event.Source, jsonResponse.Event.EventBody);
                    if (_schlageGatewayServer.WebServer != null)
                        await _schlageGatewayServer.WebServer.GatewayAuditProcess(SerialNumber, jsonResponse);
                    return;
                }
                EdgeDeviceAudit eventAudit = Newtonsoft.Json.JsonConvert.DeserializeObject<EdgeDeviceAudit>(jsonResponse.Event.EventBody);
                var deviceId = jsonResponse.Event.DeviceId;
                foreach (var audit in eventAudit.EdgeDevice.Audits)
                {
                    EngageAuditType type = EngageAuditType.Unknown;
                    int Data = 0;
                    // An event starting with 000 keeps the Unknown type and takes every hex digit
                    // after those three as data: 00012 gives 0x12, which is 18. Otherwise the
                    // first four hex digits give the type, matched to the enum through their
                    // decimal text, and the remaining digits give the data.
                    if (!audit.Event.StartsWith("000"))
                    {
                        var type_hex = ushort.Parse(audit.Event.Substring(0, 4), System.Globalization.NumberStyles.HexNumber);
                        if (!Enum.TryParse<EngageAuditType>(type_hex.ToString(), out type))
                        {
                            _logger.LogWarning("Unknown Audit {0} from Device {1}", audit.Event, deviceId);
                            continue;
                        }

                        // Data after a typed prefix is parsed as ushort, so more than four hex
                        // digits of data throw and end processing of the message.
                        Data = ushort.Parse(audit.Event.Substring(4), System.Globalization.NumberStyles.HexNumber);
                    }
                    else Data = int.Parse(audit.Event.Substring(3), System.Globalization.NumberStyles.HexNumber);

                    EngageAuditWrapper auditWrapper = null;

                    _logger.LogDebug("Received event {0}({1}) from {2} with data {3}", type, ((int)type).ToString("X"), eventAudit.EdgeDevice.LinkId, Data);

                    // Waiters are completed before the switch, so they fire even for audits that
                    // are later skipped or held back.
                    if (_eventWaiters.Remove(type.ToString(), out var tcs))
                        tcs.SetResult(jsonResponse);

                    switch (type)
                    {
                        // CardIDDetected and the granted signals finish the held audit for this
                        // device. The held wrapper, with the card id or the secondary type added,
                        // is raised instead of a new one. When nothing is held, the audit is
                        // dropped.
                        case EngageAuditType.CardIDDetected:
                            if (!this._queuedAudits.TryRemove(deviceId, out auditWrapper))
                                continue;
                            auditWrapper.CardId = Data;
                            break;
                        case EngageAuditType.CardGrantedGoSignal:
                        case EngageAuditType.CardGrantedGoSignalOutsideSchedule:
                            if (!this._queuedAudits.TryRemove(deviceId, out auditWrapper))
                                continue;
                            auditWrapper.SecondaryAuditType = type;
                            break;
                        // Card length only updates the held audit and is never raised; when
                        // nothing is held, it is dropped.
                        case EngageAuditType.CardDataLength:
                            if (!this._queuedAudits.TryGetValue(deviceId, out auditWrapper))
                                continue;
                            auditWrapper.CardLength = Data;
                            continue;
                        // Each data audit carries 16 bits, stored high byte first on little-endian
                        // hosts and inserted in front of earlier bytes, so the last audit received
                        // ends up first. Once the bytes hold at least CardLength bits, the card is
                        // decoded and the held audit is removed and raised. A 26-bit card needs
                        // two audits, since 16 bits is short and 32 is enough.
                        case EngageAuditType.CardDataDetcted0:
                        case EngageAuditType.CardDataDetected1:
                        case EngageAuditType.CardDataDetected2:
                        case EngageAuditType.CardDataDetected3:
                            if (!this._queuedAudits.TryGetValue(deviceId, out auditWrapper))
                                continue;
                            if (auditWrapper.CardData == null)
                                auditWrapper.CardData = new List<byte>();
                            auditWrapper.CardData.InsertRange(0,
                                BitConverter.GetBytes((short)Data).Reverse());
                            if (auditWrapper.CardData.Count * 8 < auditWrapper.CardLength)
                                continue;

                            await InvalidCard(auditWrapper);
                        
                            this._queuedAudits.TryRemove(deviceId, out auditWrapper);
                            break;
                        // Each processed database command lowers the pending count, never below
                        // zero.
                        case EngageAuditType.DBCommandProcessed:
                            this._waitingForDBChangeResponse--;
                            if (this._waitingForDBChangeResponse < 0)
                                this._waitingForDBChangeResponse = 0;
                            this._logger.LogInformation($"DB Update Processed: Waiting For {this._waitingForDBChangeResponse} responses");
                            break;
                    }
                    // Audits not tied to a held one get a new wrapper. The time is parsed exactly
                    // as yyyyMMddHHmmss in the invariant culture, and the data is cut to 16 bits.
                    if (auditWrapper == null)
                        auditWrapper = new()
                        {
                            GatewayId = this.SerialNumber,
                            DeviceId = deviceId,
                            LinkId = eventAudit.EdgeDevice.LinkId,
                            OccurredOnUTC = DateTime.ParseExact(audit.Time, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture),
                            AuditType = type,
                            AuditTypeS = type.ToString(),
                            Data = (ushort)Data,                         
                            IsOverriden = this.GetLockOverrideStatus(eventAudit.EdgeDevice.LinkId)
                        };
                    // Mechanical key reads and the _auditUserIds types are held per device,
                    // replacing any audit held earlier, until a following card or id audit
                    // completes them. Everything else is raised now.
                    if (type == EngageAuditType.ReadMechanicalKey || type == EngageAuditType.ReadMechanicalKeyOverride || _auditUserIds.Contains(type))
                    {
                        this._queuedAudits.AddOrUpdate(deviceId, auditWrapper, (e,f) => auditWrapper);
                    }
                    else
                    {
                        // Handlers run before UpdateStatus, so they still see the status from
                        // before this audit; PreviouslyOverriden is set afterwards.
                        this.OnAudit?.Invoke(this, new OnAuditEventArgs()
                        {
                            Audit = auditWrapper
                        });
                        auditWrapper.PreviouslyOverriden = this.UpdateStatus(auditWrapper.AuditType, auditWrapper.DeviceId.ToUpper());
                        if (_schlageGatewayServer.WebServer != null)
                            await _schlageGatewayServer.WebServer.EngageAuditProcessing(_tenantId, auditWrapper);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to process Audit: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Decodes an assembled card read in place. It picks the credential type from the bit
        /// length and the gateway's or site's card format settings, then builds the raw hex and the
        /// card number. The data is padded to a multiple of 16 bits. startIndex drops a leading
        /// byte when that gives a closer fit, and bitShift removes the trailing padding bits.
        /// </summary>
        public async Task InvalidCard(EngageAuditWrapper auditWrapper)
        {
            var startIndex = 0;
            var bitShift = 0;
            // calc bit shift
            if (auditWrapper.CardLength <= 32)
                bitShift = 32 - auditWrapper.CardLength;
            else if (auditWrapper.CardLength <= 40)
            {
                startIndex = 1;
                bitShift = 40 - auditWrapper.CardLength;
            }
            else if (auditWrapper.CardLength <= 48)
                bitShift = 48 - auditWrapper.CardLength;
            else if (auditWrapper.CardLength <= 56)
            {
                startIndex = 1;
                bitShift = 56 - auditWrapper.CardLength;
            }
            else bitShift = 64 - auditWrapper.CardLength;

            // Get PID / Type
            using var db = await this.GetDb();
            var gateway = await db.SchlageGateways.FilterSoftDeleted().Include(e => e.Site).Where(e => e.SerialNumberLong == this.SerialNumber).FirstOrDefaultAsync();

            // Card format settings come from the gateway when it overrides its site's formats, and
            // from the site otherwise.
            CardFormat32Bit _32bit = gateway.OverrideSitesCardFormats ? gateway.CardFormat32Bit : gateway.Site.CardFormat32Bit;
            CardFormat34Bit _34bit = gateway.OverrideSitesCardFormats ? gateway.CardFormat34Bit : gateway.Site.CardFormat34Bit;
            CardFormat35Bit _35bit = gateway.OverrideSitesCardFormats ? gateway.CardFormat35Bit : gateway.Site.CardFormat35Bit;
            CardFormat36Bit _36bit = gateway.OverrideSitesCardFormats ? gateway.CardFormat36Bit : gateway.Site.CardFormat36Bit;
            CardFormat37Bit _37bit = gateway.OverrideSitesCardFormats ? gateway.CardFormat37Bit : gateway.Site.CardFormat37Bit;

            // Lengths with no matching branch, and 35-bit cards whose format is not the one
            // checked, leave CredentialType unchanged.
            if (auditWrapper.CardLength == 26)
                auditWrapper.CredentialType = CardType.HIDStandard;
            else if (auditWrapper.CardLength == 32)
            {
                if (_32bit == CardFormat32Bit.Kantech)
                    auditWrapper.CredentialType = CardType.Kantech;
                else if (_32bit == CardFormat32Bit.CSN)
                    auditWrapper.CredentialType = CardType.CSN;
                else auditWrapper.CredentialType = CardType.CSNType2;
            }
            else if (auditWrapper.CardLength == 34)
            {
                if (_34bit == CardFormat34Bit.HIDC10001)
                    auditWrapper.CredentialType = CardType.HIDC10001;
                else auditWrapper.CredentialType = CardType.HID;
            }
            else if (auditWrapper.CardLength == 35)
            {
                if (_35bit == CardFormat35Bit.XceedID)
                    auditWrapper.CredentialType = CardType.XceedID35;
            }
            else if (auditWrapper.CardLength == 36)
            {
                if (_36bit == CardFormat36Bit.Continental)
                    auditWrapper.CredentialType = CardType.Continental;
                else auditWrapper.CredentialType = CardType.KeyscanIndala;
            }
            else if (auditWrapper.CardLength == 37)
            {
                if (_37bit == CardFormat37Bit.Interlogix)
                    auditWrapper.CredentialType = CardType.Interlogix;
                else auditWrapper.CredentialType = CardType.XceedID37;
            }
            else if (auditWrapper.CardLength == 40)
            {
                // A 40-bit card is typed Standard only when the 37-bit setting is H10302_FS001
                // and the second data byte is 0xFF.
                if (_37bit == CardFormat37Bit.H10302_FS001 && auditWrapper.CardData[1] == 0xFF)
                    auditWrapper.CredentialType = CardType.Standard;
                else auditWrapper.CredentialType = CardType.Valnebex;
            } else if (auditWrapper.CardLength == 42)
                auditWrapper.CredentialType = CardType.Valnebex;
            else if (auditWrapper.CardLength == 50)
                auditWrapper.CredentialType = CardType.NORLETO;

            // For example, the bytes 01 23 45 C0 of a 26-bit card give the raw text 012345C0,
            // which shifted right by 6 becomes 48D17 in uppercase hex.
            auditWrapper.RawCardDataString = this._stringConverter.ByteArrayToHexString(auditWrapper.CardData.ToArray()[startIndex..]);
            auditWrapper.ActualCardDataString =
                (long.Parse(auditWrapper.RawCardDataString,
                                System.Globalization.NumberStyles.HexNumber) >> bitShift).ToString("X");
        }

        /// <summary>
        /// Applies the display status implied by an override, freeze or prop audit. It returns
        /// whether the lockset was frozen, meaning Frozen Secure or Frozen Passage, before the
        /// change. Other audit types change nothing, and only locksets already tracked can change.
        /// </summary>
        public bool UpdateStatus(EngageAuditType eventType, string DeviceId)
        {
            var currentStatus = GetEdgeDeviceStatus(DeviceId);
            bool currentlyOverriden = currentStatus == "Frozen Secure" || currentStatus == "Frozen Passage" ? true : false;
            switch (eventType)
            {
                case EngageAuditType.UnlockOverride:
                    UpdateEdgeDeviceStatus(DeviceId, "Passage");
                    break;
                case EngageAuditType.LockOverride:
                    UpdateEdgeDeviceStatus(DeviceId, "Secure");
                    break;
                case EngageAuditType.FreezeUnlock:
                    UpdateEdgeDeviceStatus(DeviceId, "Frozen Passage");
                    break;
                case EngageAuditType.FreezeMomentaryUnlock:
                    UpdateEdgeDeviceStatus(DeviceId, "Momentary Unlock");
                    break;
                case EngageAuditType.UnfreezeUnlock:
                    UpdateEdgeDeviceStatus(DeviceId, "Passage");
                    break;
                case EngageAuditType.UnfreezeLock:
                    UpdateEdgeDeviceStatus(DeviceId, "Secure");
                    break;
                case EngageAuditType.FreezeLock:
                    UpdateEdgeDeviceStatus(DeviceId, "Frozen Secure");
                    break;
                case EngageAuditType.FreezeOverride:
                    UpdateEdgeDeviceStatus(DeviceId, "Frozen Passage");
                    break;
                case EngageAuditType.PropThresholdDetected:
                    UpdateEdgeDeviceStatus(DeviceId, "Propped Door");
                    break;
                default: break;
            }

            return currentlyOverriden;
        }

        /// <summary>
        /// Reads frames while the socket is open. A text frame starting with a requestId property
        /// completes the matching SendRequest waiter; any other text frame goes to AuditProcessing
        /// as an event. Events are awaited inline, so no response is dispatched while an event is
        /// being processed. Code reached from AuditProcessing therefore must not wait on
        /// SendRequest. A close frame or any exception ends the loop.
        /// </summary>
        private async Task ReceiveData()
        {
            this._logger.LogInformation("Starting Listener For Gateway " + SerialNumber);

            // One buffer is reused for every frame, and only result.Count bytes of it are decoded
            // each time.
            var buffer = new byte[2000000];
            while (_webSocket.State == WebSocketState.Open)
            {
                try
                {
                    var result = await _webSocket.ReceiveAsync(new ArraySegment<byte>(buffer), System.Threading.CancellationToken.None);

                    if (result.MessageType == WebSocketMessageType.Text)
                    {
                        string rawMessage = System.Text.Encoding.UTF8.GetString(buffer, 0, result.Count);

                        // The match is on the exact leading text, so a response must begin with
                        // the requestId property.
                        if (rawMessage.StartsWith("{\"requestId\""))
                        {

                            EngageGatewayResponse jsonResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<EngageGatewayResponse>(System.Text.Encoding.UTF8.GetString(buffer, 0, result.Count));
                            // A response whose waiter is already gone, after a timeout, is
                            // dropped.
                            if (_waiters.Remove(jsonResponse.RequestId, out var tcs))
                                tcs.SetResult(jsonResponse);
                        }
                        else
                        {
                            var jsonResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<EngageEventMessage>(System.Text.Encoding.UTF8.GetString(buffer, 0, result.Count));
                            await this.AuditProcessing(jsonResponse, rawMessage);
                        }
                    }
                    else if (result.MessageType == System.Net.WebSockets.WebSocketMessageType.Close)
                    {
                        // Get Id
                        var id = _manager.GetAllSockets().FirstOrDefault(s => s.Value == this).Key;
                        this._logger.LogWarning("Recieved Close Message");

                        // A close from a registered session outside a timeout deregisters it,
                        // stops the timers, completes the close handshake and reports a remote
                        // disconnect. If the session is already deregistered or inside a timeout
                        // window, the socket is only disposed.
                        if (id != null && _timeout == false)
                        {
                            _manager.GetAllSockets().TryRemove(id, out var gwSession);
                            _lockStatusTimer.Stop();
                            _lockConnectionTimer.Stop();

                            await _webSocket.CloseAsync(result.CloseStatus.Value, result.CloseStatusDescription, System.Threading.CancellationToken.None);

                            if (_schlageGatewayServer.WebServer != null)
                                await _schlageGatewayServer.WebServer.EngageGatewayDisconnectedNotification(
                                this._tenantId,
                                SerialNumber,
                                PanelDisconnectionReason.PanelClosedConnection);
                                                        
                        }
                        else _webSocket.Dispose();
                        break;
                    }
                    else
                    {
                        _logger.LogError("Received unknown message type from gateway: {0}", Newtonsoft.Json.JsonConvert.SerializeObject(result));
                    }
                }
                catch (Exception ex)
                {
                    // Any error deregisters the session and stops the timers and the director. If
                    // the socket then closes cleanly, a timeout is reported; if the close fails,
                    // the socket is disposed and a remote disconnect is reported.
                    _logger.LogError(ex, "ReceiveData threw an exception: " + ex.Message);
                    // Get Id
                    var id = _manager.GetAllSockets().FirstOrDefault(s => s.Value == this).Key;
                    _manager.GetAllSockets().TryRemove(id, out var gwSession);
                    _lockStatusTimer.Stop();
                    _lockConnectionTimer.Stop();

                    DbDirector.Stop();

                    try
                    {
                        await _webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "Closed", System.Threading.CancellationToken.None);
                        _webSocket.Dispose();
                        this._logger.LogInformation("Gateway " + id + " - WebSocket Connection Closed");
                        if (_schlageGatewayServer.WebServer != null)
                            await _schlageGatewayServer.WebServer.EngageGatewayDisconnectedNotification(
                            this._tenantId,
                            SerialNumber,
                            PanelDisconnectionReason.TimedOut);
                    }
                    catch (Exception)
                    {
                        _webSocket.Dispose();
                        this._logger.LogInformation("Gateway " + id + " - WebSocket Connection Aborted");
                        if (_schlageGatewayServer.WebServer != null)
                            await _schlageGatewayServer.WebServer.EngageGatewayDisconnectedNotification(
                            this._tenantId,
                            SerialNumber,
                            PanelDisconnectionReason.PanelClosedConnection);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Signs a lock configuration body when the route names a link of a lock on the given
        /// gateway, and returns the body unchanged otherwise. The body must be a JSON object, since
        /// its closing brace is cut off and the HMAC fields are appended after a comma. The
        /// HMAC-SHA1 is computed with the site key over the body with the HMAC data set to {}. It
        /// is sent as lowercase hex in the final body.
        /// </summary>
        public async Task<string> HmacValidation(string body, string SerialNumber, string route)
        {
            string actualbody = "";

            using var db = await this.GetDb();
            // On Add of Schlage Lock start HMAC 
            var gateway = await db.SchlageGateways.FilterSoftDeleted().Where(e => e.SerialNumberLong == SerialNumber).FirstOrDefaultAsync();
            var schlalgeSite = await db.SchlageEngageSites.FilterSoftDeleted().Where(e => gateway.SiteReference == e.SerialNumber).FirstOrDefaultAsync();
            // The lock is found by substring. Any lock on this gateway whose LinkId appears
            // anywhere in the route qualifies, and the first match is used.
            var schlageLock = await db.SchlageLocks.FilterSoftDeleted().Where(e => e.GatewaySerialNumber == SerialNumber && route.Contains(e.LinkId)).FirstOrDefaultAsync();

            if (schlageLock != null)
            {
                EngageHMACBody hmacReq = new EngageHMACBody();
                hmacReq.Parameters = new EngageHMACBody.GEN_Parameters();
                hmacReq.Parameters.MainSerialNumber = schlageLock.SerialNumberShort.ToLower();
                // The timestamp is the hex of DateTime.Now's binary form, prefixed with 0x.
                hmacReq.Parameters.MessageTimeStamp = "0x" + System.DateTime.Now.ToBinary().ToString("x");
                hmacReq.Parameters.HMACEnable = "T";

                string hmacMessage = Newtonsoft.Json.JsonConvert.SerializeObject(hmacReq);
                // Dropping the leading brace and turning null into {} leaves the parameters and an
                // empty HMAC data object. A body of {"x":1} thus becomes {"x":1, the parameters,
                // then HMAC data {}} before signing.
                string unsignedHmacFields = hmacMessage.Substring(1, hmacMessage.Length - 1).Replace("null", "{}");
                actualbody = body.Remove(body.Length - 1) + "," + unsignedHmacFields;
                System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
                Byte[] keyBytes = encoding.GetBytes(schlalgeSite.SiteKey); //Site Key
                Byte[] messageBytes = encoding.GetBytes(actualbody);
                HMACSHA1 hmacsha1 = new HMACSHA1(keyBytes);
                Byte[] hashMessage = hmacsha1.ComputeHash(messageBytes);

                System.Text.StringBuilder hex = new System.Text.StringBuilder(hashMessage.Length * 2);
                foreach (byte b in hashMessage)
                    hex.AppendFormat("{0:x2}", b);
                var hmacData = hex.ToString();

                hmacReq.HMACData = new EngageHMACBody.HMACDataObject()
                { HMAC = hmacData, HMACType = "sha1" };

                string signedHmacMessage = Newtonsoft.Json.JsonConvert.SerializeObject(hmacReq);
                // The final body is built the same way from the original body, so it differs from
                // the signed text only in the HMAC data.
                actualbody = body.Remove(body.Length - 1) + "," + signedHmacMessage.Substring(1, signedHmacMessage.Length - 1);
                body = actualbody;

                this._logger.LogInformation("Sending to Lock HMAC Config " + SerialNumber + ": " + body);
            }
            return body;
        }

        /// <summary>
        /// Reading an unknown link records it as not overridden.
        /// </summary>
        public bool GetLockOverrideStatus(string linkId)
        {           
            return _overrideStatus.GetOrAdd(linkId, false); 
        }
        public void SetLockOverrideStatus(string linkId, bool isOverridden)
        {            
            // The last write wins; later status updates and audits for the link read this flag.
            _overrideStatus.AddOrUpdate(linkId, isOverridden, (_, _) => isOverridden); 
        }
        
        /// <summary>
        /// Audit types that, together with ReadMechanicalKey, are held in _queuedAudits until a
        /// following card or id audit completes them.
        /// </summary>
        private static List<EngageAuditType> _auditUserIds = new List<EngageAuditType> 
        { 
            EngageAuditType.UnlockOverride, 
            EngageAuditType.DisableThumbturnEvaluate, 
            EngageAuditType.EnableThumbturnEvaluate, 
            EngageAuditType.EnableMasterOverride, 
            EngageAuditType.DisableMasterOverride, 
            EngageAuditType.LowBatteryScheduleOverride,
            EngageAuditType.LowBatteryScheduleResume, 
            EngageAuditType.ReadMechanicalKeyOverride 
        };
    }
}
