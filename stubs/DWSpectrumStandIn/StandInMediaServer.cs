/*
 * Stands in for a DW Spectrum media server as the web server's DW Spectrum syncronizer (008 DWSpectrumV1CameraSyncronizer)
 * and actions (008 DWSpectrumActions through DWSpectrumAPI) call it: JSON over HTTP with a bearer token from the login.
 * It keeps the cameras it was given as devices cam-1..n of one media server (server-1), the first with PTZ, the PTZ
 * presets it is sent, and answers
 *   POST   /rest/v1/login/sessions                      {username, password} -> {token}; 401 else
 *   POST   /rest/v1/login/tickets                       a stream ticket {token, expiresInS}
 *   GET    /rest/v1/servers                             the media server
 *   GET    /rest/v1/devices?serverId=server-1           the cameras (the first with its presets)
 *   GET    /rest/v1/devices/{id}/image                  a PNG of the camera (a solid colour of its own)
 *   GET    /ec2/recordedTimePeriods?cameraId={id}       one period, from the server's start and still recording
 *   POST   /rest/v1/devices/{id}/ptz/presets            {name} -> {id} of the new preset
 *   POST   /rest/v1/devices/{id}/ptz/presets/{p}/activate, DELETE /rest/v1/devices/{id}/ptz/presets/{p}
 * and, for the older interface's digest login (the automation's DW login),
 *   GET    /api/gettime                                 the realm and the server time in seconds
 *   GET    /ec2/getMediaServersEx?auth=TOKEN            the media server when TOKEN is Base64 of "user:time:digest" with
 *          digest = MD5(MD5("user:realm:password") + ":" + time + ":" + MD5("GET:")) (counted in LegacyLogins); 401 else
 * A request without a token it issued gets 401; an unknown camera or preset 404.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using ProtectorNet.Stubs.HikvisionStandIn;

namespace ProtectorNet.Stubs.DWSpectrumStandIn
{
    public sealed class StandInMediaServer : IDisposable
    {
        private readonly HttpListener _listener = new();
        private readonly string _user;
        private readonly string _password;
        private readonly string[] _cameras;
        private readonly DateTimeOffset _started = DateTimeOffset.UtcNow;
        private readonly ConcurrentDictionary<string, bool> _tokens = new();
        private readonly ConcurrentDictionary<string, string> _presets = new(new Dictionary<string, string> { ["preset-1"] = "Door" });

        public string Address { get; }

        /// <summary>Port 0 takes a free port.</summary>
        public StandInMediaServer(int port, string user, string password, params string[] cameras)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            _user = user;
            _password = password;
            _cameras = cameras;
            Address = $"http://127.0.0.1:{port}";
            _listener.Prefixes.Add(Address + "/");
            _listener.Start();
            _ = Task.Run(Serve);
        }

        /// <summary>The picture of camera n, 1-based.</summary>
        public static byte[] Snapshot(int n) => StandInRecorder.Png(16, 16, 30, (byte)(n * 70), 200);

        /// <summary>The PTZ presets of the first camera, id to name.</summary>
        public IReadOnlyDictionary<string, string> Presets => _presets;

        /// <summary>How many requests came with a valid digest token of the older interface.</summary>
        public int LegacyLogins => _legacyLogins;
        private int _legacyLogins;
        private const string Realm = "DWStandIn";

        private static string Md5(string text) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();

        private bool ValidDigest(string? token)
        {
            try
            {
                var parts = Encoding.UTF8.GetString(Convert.FromBase64String((token ?? "").Replace(' ', '+'))).Split(':');
                return parts.Length == 3 && parts[0] == _user.ToLowerInvariant() &&
                       parts[2] == Md5(Md5($"{parts[0]}:{Realm}:{_password}") + ":" + parts[1] + ":" + Md5("GET:"));
            }
            catch (FormatException) { return false; }
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                try { Answer(context); }
                catch (Exception) { context.Response.StatusCode = 500; }
                context.Response.Close();
            }
        }

        private int Camera(string? id) => id != null && id.StartsWith("cam-") && int.TryParse(id[4..], out var n) && n >= 1 && n <= _cameras.Length ? n : 0;

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url!.AbsolutePath.TrimEnd('/');
            var body = new StreamReader(request.InputStream).ReadToEnd();
            if (path == "/rest/v1/login/sessions" && request.HttpMethod == "POST")
            {
                var login = JsonNode.Parse(body);
                if ((string?)login?["username"] != _user || (string?)login?["password"] != _password)
                {
                    Json(context, 401, new { error = "401", errorString = "Wrong user name or password" });
                    return;
                }
                var issued = Guid.NewGuid().ToString("N");
                _tokens[issued] = true;
                Json(context, 200, new { token = issued, username = _user });
                return;
            }

            if (path == "/api/gettime")
            {
                Json(context, 200, new { error = "0", errorString = "", reply = new { realm = Realm, timeZoneOffset = "0", timezoneId = "UTC",
                    utcTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString() } });
                return;
            }
            if (path == "/ec2/getMediaServersEx")
            {
                if (!ValidDigest(request.QueryString["auth"]))
                    Json(context, 401, new { error = "401", errorString = "Unauthorized" });
                else
                {
                    Interlocked.Increment(ref _legacyLogins);
                    Json(context, 200, new[] { new { id = "server-1", name = "Recorder", status = "Online" } });
                }
                return;
            }

            var header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Bearer ") || !_tokens.ContainsKey(header[7..]))
            {
                Json(context, 401, new { error = "401", errorString = "Unauthorized" });
                return;
            }

            var parts = path.Split('/');
            var camera = parts.Length > 4 && parts[3] == "devices" ? Camera(parts[4]) : 0;
            if (path == "/rest/v1/login/tickets" && request.HttpMethod == "POST")
                Json(context, 200, new { token = "ticket-" + Guid.NewGuid().ToString("N"), expiresInS = 60 });
            else if (path == "/rest/v1/servers")
                Json(context, 200, new[] { new { id = "server-1", name = "Recorder", status = "Online" } });
            else if (path == "/rest/v1/devices" && request.QueryString["serverId"] == "server-1")
                Json(context, 200, _cameras.Select((name, i) => new
                {
                    id = $"cam-{i + 1}", physicalId = $"00-11-22-00-00-0{i + 1}", url = $"rtsp://127.0.0.1/{i + 1}", typeId = "camera", name,
                    mac = $"00-11-22-00-00-0{i + 1}", serverId = "server-1", isManuallyAdded = false, vendor = "Stand-in", model = "DW-STANDIN",
                    status = "Online",
                    parameters = new { firmware = "1.0", ptzCapabilities = i == 0 ? 7 : 0,
                        ptzPresets = i == 0 ? _presets.ToDictionary(e => e.Key, e => new { preset = new { id = e.Key, name = e.Value } }) : null },
                }));
            else if (path == "/ec2/recordedTimePeriods" && Camera(request.QueryString["cameraId"]) > 0)
                Json(context, 200, new { error = "0", reply = new[] { new { guid = "server-1", periods = new[] { new { startTimeMs = _started.ToUnixTimeMilliseconds(), durationMs = -1 } } } } });
            else if (camera > 0 && parts.Length == 6 && parts[5] == "image" && request.HttpMethod == "GET")
            {
                context.Response.ContentType = "image/png";
                context.Response.OutputStream.Write(Snapshot(camera));
            }
            else if (camera == 1 && parts.Length == 7 && parts[6] == "presets" && request.HttpMethod == "POST")
            {
                var created = $"preset-{_presets.Count + 1}";
                _presets[created] = (string?)JsonNode.Parse(body)?["name"] ?? created;
                Json(context, 200, new { id = created });
            }
            else if (camera == 1 && parts.Length == 9 && parts[8] == "activate" && request.HttpMethod == "POST" && _presets.ContainsKey(parts[7]))
                Json(context, 200, new { });
            else if (camera == 1 && parts.Length == 8 && request.HttpMethod == "DELETE" && _presets.TryRemove(parts[7], out _))
                Json(context, 200, new { });
            else
                Json(context, 404, new { error = "404", errorString = "Not found" });
        }

        private static void Json(HttpListenerContext context, int status, object body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(JsonSerializer.SerializeToUtf8Bytes(body));
        }

        public void Dispose() => _listener.Close();
    }
}
