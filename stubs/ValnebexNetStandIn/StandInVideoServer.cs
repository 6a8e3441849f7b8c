/*
 * Stands in for a ValnebexNet video server as the web server's ValnebexNet syncronizer (099 ValnebexV2CameraSyncronizer)
 * calls it: XML over HTTP, a cookie session from the login. It keeps the cameras it was given on one site ("Head office",
 * site-1), all of them in one group ("Cameras", group-1) of one cluster, and answers
 *   POST /session?type=mobile        form username=..&password=.. -> a session cookie and Result 0; Result 1002 (invalid password) else
 *   GET  /sites                      the site list
 *   GET  /sites/{uri}/devices        the site's cameras (the first a PtzCamera, the rest SimpleCameras)
 *   GET  /groups                     the cluster with its group
 *   GET  /groups/{uri}/devices       the group's cameras
 * Every answer is a <Response> with a <Header> whose Result is the server's code; a request without a session
 * cookie it issued gets Result 2002 (client not logged in), an unknown site or group 1006 (site not found).
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web;
using System.Xml.Linq;

namespace ProtectorNet.Stubs.ValnebexNetStandIn
{
    public sealed class StandInVideoServer : IDisposable
    {
        private readonly HttpListener _listener = new();
        private readonly string _user;
        private readonly string _password;
        private readonly string[] _cameras;
        private readonly ConcurrentDictionary<string, bool> _sessions = new();

        public string Address { get; }

        /// <summary>Port 0 takes a free port.</summary>
        public StandInVideoServer(int port, string user, string password, params string[] cameras)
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
            var path = request.Url!.AbsolutePath.TrimEnd('/');
            if (path == "/session" && request.HttpMethod == "POST")
            {
                var form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());
                if (form["username"] != _user || form["password"] != _password)
                {
                    Respond(context, 1002, null);
                    return;
                }
                var session = Guid.NewGuid().ToString("N");
                _sessions[session] = true;
                context.Response.AppendCookie(new Cookie("ValnebexSession", session, "/"));
                Respond(context, 0, new XElement("Data", new XElement("ServerTime", DateTime.UtcNow.ToString("o")), new XElement("ServerVersion", "2.0-standin")));
                return;
            }

            var cookie = request.Cookies["ValnebexSession"];
            if (cookie == null || !_sessions.ContainsKey(cookie.Value))
            {
                Respond(context, 2002, null);
                return;
            }

            var parts = path.Split('/');
            if (path == "/sites")
                Respond(context, 0, new XElement("Data", new XElement("Sites",
                    new XElement("Kollector", new XAttribute("Name", "Head office"), new XAttribute("Uri", "site-1")))));
            else if (path == "/groups")
                Respond(context, 0, new XElement("Data", new XElement("ClusterCollection", new XAttribute("Name", "Cluster"),
                    new XElement("Groups", new XElement("Group", new XAttribute("Name", "Cameras"), new XAttribute("Uri", "group-1"))))));
            else if (parts.Length == 4 && parts[3] == "devices" && (parts[1] == "sites" && parts[2] == "site-1" || parts[1] == "groups" && parts[2] == "group-1"))
                Respond(context, 0, new XElement("Data", new XElement("Devices", _cameras.Select((name, i) =>
                    new XElement(i == 0 ? "PtzCamera" : "SimpleCamera", new XAttribute("Name", name), new XAttribute("Uri", $"camera-{i + 1}"),
                        new XAttribute("ConnectionState", "Connected"), new XAttribute("SiteName", "Head office"))))));
            else
                Respond(context, 1006, null);
        }

        private static void Respond(HttpListenerContext context, int result, XElement? data)
        {
            var response = new XElement("Response", new XElement("Header", new XElement("Result", result),
                new XElement("Description", result == 0 ? "OK" : "Error " + result), new XElement("Context", 0)), data);
            context.Response.ContentType = "text/xml";
            context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(response.ToString(SaveOptions.DisableFormatting)));
        }

        public void Dispose() => _listener.Close();
    }
}
