/*
 * Stands in for an exacqVision web service as the web server's exacqVision syncronizer (044 ExacqV1CameraSyncronizer)
 * calls it: JSON over HTTP, a session id from the login passed as ?s=. It keeps the cameras it was given as cameras 1..n
 * of one recording server (server-1), the first with PTZ and the presets it was given, all in one group ("Cameras",
 * group-1), and answers
 *   GET  /login.web?output=json        the server list
 *   POST /login.web                    form l=1&s=server&u=..&p=.. -> success and a session id; success false else
 *   GET  /config.web?s=..              the cameras
 *   GET  /groups.web?s=..              the groups with their camera items (type 1)
 *   GET  /camera.web?s=..&camera=N     one camera's settings
 *   GET  /ptz.web?s=..&camera=N        the camera's presets (none for a camera without PTZ)
 * A request with a session id it did not issue gets success false (the list routes: 401).
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Web;

namespace ProtectorNet.Stubs.ExacqStandIn
{
    public sealed class StandInWebService : IDisposable
    {
        private readonly HttpListener _listener = new();
        private readonly string _user;
        private readonly string _password;
        private readonly string[] _cameras;
        private readonly string[] _presets = ["Door", "Parking"];
        private readonly ConcurrentDictionary<string, bool> _sessions = new();

        public string Address { get; }

        /// <summary>Port 0 takes a free port.</summary>
        public StandInWebService(int port, string user, string password, params string[] cameras)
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
            var path = request.Url!.AbsolutePath;
            if (path == "/login.web" && request.HttpMethod == "GET")
            {
                Json(context, 200, new { list = new[] { new { model = "exacqVision Stand-in", name = "Recorder", address = "127.0.0.1", restricted = false,
                    login = true, id = "server-1", serial = "STANDIN0001", port = "22609" } } });
                return;
            }
            if (path == "/login.web" && request.HttpMethod == "POST")
            {
                var form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());
                if (form["s"] != "server-1" || form["u"] != _user || form["p"] != _password)
                {
                    Json(context, 200, new { success = false, errorText = "Invalid username or password" });
                    return;
                }
                var session = Guid.NewGuid().ToString("N");
                _sessions[session] = true;
                Json(context, 200, new { success = true, errorText = "", sessionId = session, token = session });
                return;
            }

            if (!_sessions.ContainsKey(request.QueryString["s"] ?? ""))
            {
                Json(context, 401, new { success = false, errorText = "Session expired" });
                return;
            }
            int.TryParse(request.QueryString["camera"], out var camera);
            var known = camera >= 1 && camera <= _cameras.Length;
            if (path == "/config.web")
                Json(context, 200, new { timezone = 0, name = "Recorder", restricted = false, Cameras = _cameras.Select((name, i) => new
                {
                    id = $"{i + 1}", name, state = 1, ptz = i == 0 ? 1 : 0, digitalPtz = Array.Empty<int>(), formats = new[] { 1 },
                    resolution = new { width = 1280, height = 720 }, quality = 80, frameRate = 15, disabled = false,
                }) });
            else if (path == "/groups.web")
                Json(context, 200, new { success = true, errorText = "", groups = new[] { new
                {
                    id = "group-1", rootServer = "server-1", name = "Cameras", description = "All cameras", parent = "", icon = 0,
                    items = _cameras.Select((_, i) => new { id = $"{i + 1}", server = "server-1", type = 1 }),
                } } });
            else if (path == "/camera.web" && known)
                Json(context, 200, new { success = true, camera = new { cameraId = camera, name = _cameras[camera - 1], format = 1, framerate = 15, quality = 80,
                    resolution = new { width = 1280, height = 720 } } });
            else if (path == "/ptz.web" && known)
                Json(context, 200, new { Presets = _presets.Where(_ => camera == 1).Select((name, i) => new { id = i + 1, name }) });
            else
                Json(context, 404, new { success = false, errorText = "Not found" });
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
