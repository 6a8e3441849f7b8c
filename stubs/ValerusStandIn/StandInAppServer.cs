/*
 * Stands in for a Valerus application server and its recorder as the web server's Valerus syncronizer and
 * actions (060) call them: JSON over HTTP, a session token from the login carried in the VII-Authorization
 * header. It keeps the cameras it was given as video resources 1..n, each on a device of its own with one
 * stream, all recorded by one NVR, and the PTZ presets it is sent, and answers
 *   POST /AppServer/api/v1/login                  {Username, Password: "Basic base64(user:password)"} -> Status, Token; 401 else
 *   POST /AppServer/api/v1/logout, /sessions/keep-alive
 *   GET  /AppServer/api/v1/devices, /nvrs, /resources, /streams
 *   GET  /AppServer/api/v1/resource-groups/tree   the root with one group, "Cameras" (group-1), holding every camera
 *   GET/POST/PUT/DELETE /AppServer/api/v1/videos/{id}/ptz/presets(/goto)
 *   GET  /AppServer/api/v1/videos/{id}/playbacks  one recording, from the server's start until now
 *   GET  /nvr/api/v1/videos/{id}/snapshot         a PNG of camera id (a solid colour of its own)
 * A request without a token it issued gets 401.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using ProtectorNet.Stubs.HikvisionStandIn;

namespace ProtectorNet.Stubs.ValerusStandIn
{
    public sealed class StandInAppServer : IDisposable
    {
        private readonly HttpListener _listener = new();
        private readonly string _user;
        private readonly string _password;
        private readonly string[] _cameras;
        private readonly int _port;
        private readonly DateTime _started = DateTime.UtcNow;
        private readonly ConcurrentDictionary<string, bool> _tokens = new();
        private readonly ConcurrentDictionary<string, ConcurrentDictionary<string, string>> _presets = new();

        public string Address { get; }

        /// <summary>Port 0 takes a free port.</summary>
        public StandInAppServer(int port, string user, string password, params string[] cameras)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            _port = port;
            _user = user;
            _password = password;
            _cameras = cameras;
            Address = $"http://127.0.0.1:{port}";
            _listener.Prefixes.Add(Address + "/");
            _listener.Start();
            _ = Task.Run(Serve);
        }

        /// <summary>The snapshot of camera (resource) n, 1-based.</summary>
        public static byte[] Snapshot(int n) => StandInRecorder.Png(16, 16, (byte)(n * 60), 90, (byte)(255 - n * 40));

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

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url!.AbsolutePath.TrimEnd('/');
            var body = new StreamReader(request.InputStream).ReadToEnd();
            const string api = "/AppServer/api/v1";

            if (path == api + "/login" && request.HttpMethod == "POST")
            {
                var login = JsonNode.Parse(body);
                var expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(_user + ":" + _password));
                if ((string?)login?["Username"] != _user || (string?)login?["Password"] != expected)
                {
                    Json(context, 401, new { Status = "Unauthorized" });
                    return;
                }
                var issued = Guid.NewGuid().ToString("N");
                _tokens[issued] = true;
                Json(context, 200, new { Status = "Authorized", Token = issued });
                return;
            }

            var header = request.Headers["VII-Authorization"];
            var token = header != null && header.StartsWith("Bearer ") ? header[7..] : null;
            if (token == null || !_tokens.ContainsKey(token))
            {
                Json(context, 401, new { Status = "Unauthorized" });
                return;
            }

            var ids = Enumerable.Range(1, _cameras.Length).ToList();
            var parts = path.Split('/');
            if (path == api + "/logout")
            {
                _tokens.TryRemove(token, out _);
                Json(context, 200, new { });
            }
            else if (path == api + "/sessions/keep-alive")
                Json(context, 200, new { Status = "Authorized", Token = token });
            else if (path == api + "/devices")
                Json(context, 200, ids.Select(n => new
                {
                    Id = $"device-{n}", Model = "VA-STANDIN", Vendor = "Stand-in", Version = "1.0." + n,
                    Credentials = new { Username = "camera", Password = "camera" },
                }));
            else if (path == api + "/nvrs")
                Json(context, 200, new[] { new { Id = "nvr-1", EndPoint = new { Host = "127.0.0.1", Port = _port, Secured = false }, Credentials = new { Username = "nvr", Password = "nvr" } } });
            else if (path == api + "/resources")
                Json(context, 200, ids.Select(n => new
                {
                    Id = $"{n}", Name = _cameras[n - 1], ResourceType = "VideoSource", NvrId = "nvr-1", StreamIds = new[] { $"stream-{n}" },
                    HasPTZ = true, DeviceId = $"device-{n}", PtzSettings = new { ZoomSpeed = 1.0 },
                }));
            else if (path == api + "/streams")
                Json(context, 200, ids.Select(n => new
                {
                    Id = $"stream-{n}", Enabled = true, Name = "Primary", Encoding = "H264", FPS = 15.0, ResolutionX = 1280, ResolutionY = 720,
                    DeviceStreamingInfo = new { ServerId = $"device-{n}", RtspUri = $"rtsp://127.0.0.1:{_port}/device/{n}", HttpUri = "", UdpUri = "" },
                    NvrStreamingInfo = new { ServerId = "nvr-1", RtspUri = $"rtsp://127.0.0.1:{_port}/nvr/{n}", HttpUri = "", UdpUri = "" },
                }));
            else if (path == api + "/resource-groups/tree")
                Json(context, 200, new
                {
                    Id = "root", Name = "Resource Tree Root", Type = "ResourceGroup", Order = 0,
                    Children = new[] { new
                    {
                        Id = "group-1", Name = "Cameras", Type = "ResourceGroup", Order = 1,
                        Children = ids.Select(n => new { Id = $"{n}", Name = _cameras[n - 1], Type = "VideoSource", Order = n, Children = Array.Empty<object>() }),
                    } },
                });
            else if (parts.Length >= 7 && path.StartsWith(api + "/videos/") && int.TryParse(parts[5], out var video) && ids.Contains(video))
                Video(context, request.HttpMethod, $"{video}", string.Join('/', parts.Skip(6)), body);
            else if (parts.Length == 7 && path.StartsWith("/nvr/api/v1/videos/") && parts[6] == "snapshot"
                     && int.TryParse(parts[5], out var camera) && ids.Contains(camera))
            {
                context.Response.ContentType = "image/png";
                context.Response.OutputStream.Write(Snapshot(camera));
            }
            else
                Json(context, 404, new { Status = "NotFound" });
        }

        /// <summary>The PTZ presets (kept per camera, token to name) and recordings of one video resource.</summary>
        private void Video(HttpListenerContext context, string method, string video, string rest, string body)
        {
            var presets = _presets.GetOrAdd(video, _ => new ConcurrentDictionary<string, string>());
            var sent = body.Length > 0 ? JsonNode.Parse(body) : null;
            if (rest == "playbacks")
                Json(context, 200, new[] { new { StartTime = _started, EndTime = DateTime.MaxValue, Uri = $"rtsp://127.0.0.1:{_port}/playback/{video}", Credentials = new { Username = "nvr", Password = "nvr" } } });
            else if (rest == "ptz/presets" && method == "GET")
                Json(context, 200, presets.Select(e => new { PresetToken = e.Key, PresetName = e.Value }));
            else if (rest == "ptz/presets" && method == "POST")
            {
                var created = $"preset-{presets.Count + 1}";
                presets[created] = (string?)sent?["PresetName"] ?? created;
                Json(context, 200, new { PresetToken = created });
            }
            else if (rest == "ptz/presets" && method == "PUT" && presets.ContainsKey((string?)sent?["PresetToken"] ?? ""))
            {
                presets[(string)sent!["PresetToken"]!] = (string?)sent["PresetName"] ?? "";
                Json(context, 200, new { PresetToken = (string?)sent["PresetToken"] });
            }
            else if (rest == "ptz/presets" && method == "DELETE" && presets.TryRemove(context.Request.QueryString["presetToken"] ?? "", out _))
                Json(context, 200, new { });
            else if (rest == "ptz/presets/goto" && method == "POST" && presets.ContainsKey((string?)sent?["PresetToken"] ?? ""))
                Json(context, 200, new { });
            else
                Json(context, 404, new { Status = "NotFound" });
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
