/*
 * Stands in for a Milestone XProtect mobile server as the web server's Milestone syncronizer (022 MilestoneV1CameraSyncronizer)
 * calls it: every command is an XML <Communication> posted to /XProtectMobile/Communication, carrying the connection id
 * that Connect handed out. It keeps the cameras it was given (the first with PTZ presets) in the all-cameras view and
 * answers the commands
 *   Connect           a new connection id
 *   LogIn             Username/Password -> OK and the connection logged in; Error with InvalidCredentials (15) else
 *   GetViews          ViewId: the root view lists one view, "All cameras"; that view lists the cameras as Camera items
 *   GetCapabilities   CameraId: Live Yes, PTZ and Preset Yes for the first camera only
 *   GetPtzPresets     CameraId: the first camera's presets; NoPresetsAvailable (22) for the others
 * A command other than Connect on a connection that is not logged in gets Error with SecurityError (19); an unknown camera or view WrongID (12).
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;

namespace ProtectorNet.Stubs.MilestoneStandIn
{
    public sealed class StandInMobileServer : IDisposable
    {
        private const string RootView = "00000000-0000-0000-0000-000000000000";
        private const string AllCamerasView = "bb16cc8f-a2c5-44f8-9d20-6e9ac57806f5";
        private readonly HttpListener _listener = new();
        private readonly string _user;
        private readonly string _password;
        private readonly string[] _cameras;
        private readonly string[] _presets = ["Door", "Parking"];
        private readonly ConcurrentDictionary<string, bool> _connections = new();

        public string Address { get; }

        /// <summary>Port 0 takes a free port.</summary>
        public StandInMobileServer(int port, string user, string password, params string[] cameras)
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

        /// <summary>Camera n (1-based) has the id camera-n.</summary>
        private int CameraIndex(string? id) => id != null && id.StartsWith("camera-") && int.TryParse(id[7..], out var n) && n >= 1 && n <= _cameras.Length ? n : 0;

        private void Answer(HttpListenerContext context)
        {
            if (context.Request.Url!.AbsolutePath != "/XProtectMobile/Communication" || context.Request.HttpMethod != "POST")
            {
                context.Response.StatusCode = 404;
                return;
            }
            var sent = XElement.Parse(new StreamReader(context.Request.InputStream).ReadToEnd().Trim());
            var command = sent.Element("Command")!;
            var name = (string?)command.Element("Name");
            var input = command.Element("InputParams")?.Elements("Param").ToDictionary(e => (string)e.Attribute("Name")!, e => (string?)e.Attribute("Value")) ?? [];
            var connection = (string?)sent.Element("ConnectionId");
            var camera = CameraIndex(input.GetValueOrDefault("CameraId"));

            if (name == "Connect")
            {
                var issued = Guid.NewGuid().ToString();
                _connections[issued] = false;
                Respond(context, name, 0, [("ConnectionId", issued), ("Timeout", "30"), ("ProtocolVersion", "1")]);
            }
            else if (connection == null || !_connections.TryGetValue(connection, out var loggedIn))
                Respond(context, name, 12);
            else if (name == "LogIn")
            {
                var ok = input.GetValueOrDefault("Username") == _user && input.GetValueOrDefault("Password") == _password;
                _connections[connection] = ok;
                Respond(context, name, ok ? 0 : 15, ok ? [("ServerDescription", "Stand-in")] : []);
            }
            else if (!loggedIn)
                Respond(context, name, 19);
            else if (name == "GetViews" && input.GetValueOrDefault("ViewId") == RootView)
                Respond(context, name, 0, [], new XElement("SubItems", Item("View", "All cameras", AllCamerasView)));
            else if (name == "GetViews" && input.GetValueOrDefault("ViewId") == AllCamerasView)
                Respond(context, name, 0, [], new XElement("SubItems", _cameras.Select((n, i) => Item("Camera", n, $"camera-{i + 1}"))));
            else if (name == "GetCapabilities" && camera > 0)
                Respond(context, name, 0, [("Live", "Yes"), ("Playback", "Yes"), ("PTZ", camera == 1 ? "Yes" : "No"), ("Preset", camera == 1 ? "Yes" : "No")]);
            else if (name == "GetPtzPresets" && camera == 1)
                Respond(context, name, 0, _presets.Select(p => ("Preset", p)).ToArray());
            else
                Respond(context, name, name == "GetPtzPresets" ? 22 : 12);
        }

        private static XElement Item(string type, string name, string id) => new("Item", new XAttribute("Type", type), new XAttribute("Name", name), new XAttribute("Id", id));

        private static void Respond(HttpListenerContext context, string? name, int error, (string Name, string Value)[]? output = null, XElement? subItems = null)
        {
            var reply = new XElement("Communication", new XElement("Command", new XAttribute("SequenceId", 1),
                new XElement("Name", name), new XElement("Type", "Response"), new XElement("Result", error == 0 ? "OK" : "Error"),
                new XElement("ErrorCode", error),
                new XElement("OutputParams", (output ?? []).Select(p => new XElement("Param", new XAttribute("Name", p.Name), new XAttribute("Value", p.Value)))),
                subItems));
            context.Response.ContentType = "text/xml";
            context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(reply.ToString(SaveOptions.DisableFormatting)));
        }

        public void Dispose() => _listener.Close();
    }
}
