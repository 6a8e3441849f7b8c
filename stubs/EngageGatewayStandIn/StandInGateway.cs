/*
 * Stand-in for a Schlage ENGAGE IP gateway and its linked locks, written from the Schlage Server's
 * side of the protocol (WebsocketController, GatewaySession, EngageGatewayLink, the database
 * director). It asks for credentials (POST engage/newCredentials, body base64 "serial:serial"),
 * opens the websocket at /engage_wss with Basic serial:password, and answers the server's
 * requests ({"requestId","request":{method,path,messageBody}}) about itself and its locks: device
 * info, link list, lock status, lock control, configuration, the lock database (kept per lock)
 * and its download status, the lock clock. It sends the audits a lock would: database update
 * complete after a database, configuration updated after a configuration, and any audit typed on
 * its console.
 */
using System.Net.Security;
using System.Net.WebSockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using ProtectorNet.Lockset.Schlage.Common.DTO;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses;

namespace ProtectorNet.Stubs.EngageGatewayStandIn;

public sealed class StandInGateway : IDisposable
{
    /// <summary>
    /// One linked lock: its link on this gateway, its serial, its state and what the server sent it.
    /// </summary>
    public sealed class StandInLock
    {
        public string LinkId { get; init; } = "";
        public string DeviceId { get; init; } = "";
        public string Name { get; set; } = "";
        public string LockState { get; set; } = "sec";
        public string? Database { get; set; }
        public string? Config { get; set; }
    }

    private const string AuditDatabaseUpdateComplete = "0601";
    private const string AuditLockConfigUpdated = "0400";

    private readonly Uri _server;
    private readonly TextWriter _log;
    private readonly ClientWebSocket _socket = new();
    private readonly SemaphoreSlim _sendLock = new(1, 1);
    private int _eventId;

    public string SerialNumber { get; }
    public string? Password { get; private set; }
    public List<StandInLock> Locks { get; } = new()
    {
        new StandInLock { LinkId = "1", DeviceId = "A1B2C3D4E5F60001", Name = "Front door" },
        new StandInLock { LinkId = "2", DeviceId = "A1B2C3D4E5F60002", Name = "Back door" },
    };

    public StandInGateway(Uri server, string serialNumber, TextWriter log)
    {
        _server = server;
        SerialNumber = serialNumber;
        _log = log;
    }

    // The server's certificate is its own self-signed one on this machine.
    private static bool AcceptServerCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate? certificate,
        System.Security.Cryptography.X509Certificates.X509Chain? chain, SslPolicyErrors errors) => true;

    /// <summary>
    /// Gets a password from the server, then opens the websocket with it. Throws when the server
    /// gives no password or refuses the socket.
    /// </summary>
    public async Task ConnectAsync(string? password = null)
    {
        if (password == null)
        {
            using var http = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, _, _, _) => true });
            var body = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{SerialNumber}:{SerialNumber}"));
            var response = await http.PostAsync(new Uri(_server, "engage/newCredentials"), new StringContent(body));
            password = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode || string.IsNullOrEmpty(password))
                throw new InvalidOperationException($"no credentials for gateway {SerialNumber} ({(int)response.StatusCode})");
        }
        Password = password;

        var basic = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{SerialNumber}:{Password}"));
        _socket.Options.SetRequestHeader("Authorization", "Basic " + basic);
        _socket.Options.AddSubProtocol("engage");
        _socket.Options.RemoteCertificateValidationCallback = AcceptServerCertificate;
        var wss = new UriBuilder(_server) { Scheme = _server.Scheme == "https" ? "wss" : "ws", Path = "/engage_wss" }.Uri;
        await _socket.ConnectAsync(wss, CancellationToken.None);
        _log.WriteLine($"gateway {SerialNumber} connected to {wss}");
    }

    /// <summary>
    /// Answers the server until it closes the socket.
    /// </summary>
    public async Task RunAsync()
    {
        var buffer = new byte[1 << 20];
        while (_socket.State == WebSocketState.Open)
        {
            using var message = new MemoryStream();
            WebSocketReceiveResult result;
            do
            {
                result = await _socket.ReceiveAsync(buffer, CancellationToken.None);
                message.Write(buffer, 0, result.Count);
            } while (!result.EndOfMessage);

            if (result.MessageType == WebSocketMessageType.Close)
            {
                await _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                break;
            }

            var json = JObject.Parse(Encoding.UTF8.GetString(message.ToArray()));
            if (json["requestId"] != null)
            {
                var request = json.ToObject<EngageJsonRequest>()!;
                var (status, body, audit) = Answer(request.Request.Method, request.Request.Path.Trim(), request.Request.MessageBody);
                _log.WriteLine($"{request.Request.Method} {request.Request.Path} -> {status}");
                // The server tells responses from events by the leading "requestId".
                await SendAsync(JsonConvert.SerializeObject(new { requestId = request.RequestId, response = new { status, messageBody = body } }));
                if (audit != null)
                    await SendAuditAsync(audit.Value.LinkId, audit.Value.Event);
            }
            else
                _log.WriteLine($"subscription {json["subscriptionId"]}");
        }
    }

    private (string Status, string Body, (string LinkId, string Event)? Audit) Answer(string method, string path, string body)
    {
        var parts = path.Trim('/').Split('/');
        if (parts.Length == 2 && parts[0] == "gateway" && parts[1] == "deviceInfo")
            return Ok(new GatewayDeviceInfoResponse
            {
                GatewayDeviceInfo = new GatewayDeviceInfoBody
                {
                    FirmwareVersions = new FirmwareVersionsBody { Main = "01.00.00" },
                    IPInterfaces = new IPInterfacesBody { EthernetInterfaces = new EhternetInterfacesBody { AssignedIPAddress = "127.0.0.1" } },
                }
            });
        if (parts.Length == 2 && parts[0] == "gateway" && parts[1] == "scanList")
            return Ok(new ScanGatewayResponse { GatewayScanList = new List<ScanGatewayResponseBody>() });
        if (parts.Length == 2 && parts[0] == "gateway")
            return ("200", "", null);
        if (parts.Length == 2 && parts[0] == "edgeDevices" && parts[1] == "linkList")
            return Ok(new GatewayLinkListResponse
            {
                LinkList = Locks.Select(e => new GatewayLinkListResponseBody
                {
                    LinkId = e.LinkId, DeviceId = e.DeviceId, DeviceName = e.Name, LinkCommStatus = "connected", ModelType = "nde", DeviceType = "Lockset",
                }).ToList()
            });
        if (parts.Length == 2 && parts[0] == "edgeDevices" && parts[1] == "lockStatus")
            return Ok(new AllEdgeDeviceStatus { EdgeDevice = Locks.Select(Status).ToList() });

        var lockset = parts.Length >= 2 && parts[0] == "edgeDevices" ? Locks.FirstOrDefault(e => e.LinkId == parts[1]) : null;
        if (lockset == null)
            return ("404", JsonConvert.SerializeObject(new { statusMessage = $"no such resource {path}" }), null);

        switch (method, parts.Length == 3 ? parts[2] : "")
        {
            case ("GET", "lockStatus"):
                return Ok(new EdgeDeviceStatus { EdgeDevice = Status(lockset) });
            case ("PUT", "lockControl"):
                var state = JObject.Parse(body).SelectToken("lockControl.lockState.nextLockState")?.Value<string>();
                if (state != null)
                    lockset.LockState = state;
                return ("200", "", null);
            case ("PUT", "database"):
                lockset.Database = body;
                return ("200", "", (lockset.LinkId, AuditDatabaseUpdateComplete + "0000"));
            case ("DELETE", "database"):
                lockset.Database = null;
                return ("200", "", null);
            case ("GET", "dbDownloadStatus"):
                return Ok(new DbDownloadStatusResponse
                {
                    downloadStatus = new DownloadStatusResponseBody { Status = DbDownloadStatus.Completed, DownloadPercentComplete = 100, ProcessPercentComplete = 100 }
                });
            case ("GET", "time"):
                return Ok(new { rtcTime = DateTime.Now.ToString("yyyyMMddHHmmss") });
            case ("PUT", "config"):
                lockset.Config = body;
                return ("200", "{}", (lockset.LinkId, AuditLockConfigUpdated + "0000"));
            case ("GET", "params"):
                return ("200", lockset.Config ?? "{}", null);
            case ("DELETE", ""):
                Locks.Remove(lockset);
                return ("200", "", null);
        }
        return ("404", JsonConvert.SerializeObject(new { statusMessage = $"no such resource {path}" }), null);
    }

    // Enums go on the wire as their names ("completed"), as the gateway writes them.
    private static (string, string, (string, string)?) Ok(object body) => ("200", JsonConvert.SerializeObject(body, new StringEnumConverter()), null);

    private static EdgeDeviceStatusBody Status(StandInLock lockset) => new()
    {
        LinkId = lockset.LinkId,
        LockStatus = new LockStatusBody { CurrentLockState = lockset.LockState },
        SensorStatus = new SensorStatusBody { DoorOpen = "F", TamperOpen = "F" },
    };

    /// <summary>
    /// Sends one lock audit: four hex digits of type and up to four of data, as a lock reports it.
    /// </summary>
    public async Task SendAuditAsync(string linkId, string eventHex)
    {
        var lockset = Locks.First(e => e.LinkId == linkId);
        var audit = new EdgeDeviceAudit
        {
            EdgeDevice = new _edgeDevice
            {
                LinkId = linkId,
                Audits = new List<Audit> { new() { Event = eventHex, Time = DateTime.UtcNow.ToString("yyyyMMddHHmmss") } }
            }
        };
        var message = new EngageEventMessage
        {
            EventId = Interlocked.Increment(ref _eventId),
            Event = new EngageEvent { EventType = "audit", Source = "edgeDevice", DeviceId = lockset.DeviceId, EventBody = JsonConvert.SerializeObject(audit) }
        };
        await SendAsync(JsonConvert.SerializeObject(message));
        _log.WriteLine($"audit {eventHex} from lock {linkId}");
    }

    /// <summary>
    /// audit LINKID HEXEVENT sends an audit; locks lists the locks with their state and database.
    /// </summary>
    public async Task HandleConsoleAsync(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 3 && words[0] == "audit")
            await SendAuditAsync(words[1], words[2]);
        else if (words.Length == 1 && words[0] == "locks")
            foreach (var e in Locks)
                _log.WriteLine($"{e.LinkId} {e.DeviceId} {e.Name} {e.LockState} database:{e.Database?.Length ?? 0} bytes");
        else
            _log.WriteLine("commands: audit LINKID HEXEVENT | locks | quit");
    }

    private async Task SendAsync(string text)
    {
        await _sendLock.WaitAsync();
        try { await _socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None); }
        finally { _sendLock.Release(); }
    }

    public void Dispose()
    {
        _socket.Dispose();
        _sendLock.Dispose();
    }
}
