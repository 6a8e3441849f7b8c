/*
 * Stands in for the SMS gateways the linking engine's SMS actions (079) call, and keeps what they send:
 *   POST /2010-04-01/Accounts/SID/Messages   Twilio's REST API: Basic authentication as the account SID
 *                                            (a request without it gets 401 and a Basic challenge), form
 *                                            fields To, From and Body; answers 201 with the message as JSON
 *   GET  /http/sendmsg?user=&password=&api_id=&to=&text=
 *                                            Clickatell's HTTP API; answers "ID: n", or "ERR: 001, ..."
 *                                            when a credential is missing
 *   GET  /messages                           the messages received, as JSON
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Web;

namespace ProtectorNet.Stubs.SmsGatewayStandIn
{
    public sealed class StandInSmsGateway : IDisposable
    {
        public sealed record Sms(string Gateway, string Account, string From, string To, string Body);

        private readonly HttpListener _listener = new();
        private readonly ConcurrentQueue<Sms> _received = new();
        private readonly TextWriter _log;

        public string Address { get; }
        public IReadOnlyCollection<Sms> Received => _received.ToArray();

        /// <summary>Port 0 takes a free port.</summary>
        public StandInSmsGateway(int port, TextWriter log = null)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            _log = log ?? TextWriter.Null;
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
                try { await Answer(context); }
                catch (Exception e)
                {
                    _log.WriteLine($"! {e.Message}");
                    context.Response.StatusCode = 400;
                }
                context.Response.Close();
            }
        }

        private async Task Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url!.AbsolutePath.Trim('/').Split('/');
            if (request.HttpMethod == "GET" && path is ["messages"])
                await Write(context, "application/json", JsonSerializer.Serialize(Received));
            else if (request.HttpMethod == "GET" && path is ["http", "sendmsg"])
            {
                var query = request.QueryString;
                // Clickatell itself checks user, password and api_id against a real account, but
                // this stub accepts any non-empty values.
                if (new[] { "user", "password", "api_id", "to", "text" }.Any(k => string.IsNullOrEmpty(query[k])))
                {
                    await Write(context, "text/plain", "ERR: 001, Authentication failed");
                    return;
                }
                Keep(new Sms("Clickatell", query["user"], null, query["to"], query["text"]));
                await Write(context, "text/plain", $"ID: {_received.Count}");
            }
            else if (request.HttpMethod == "POST" && path is ["2010-04-01", "Accounts", var sid, "Messages" or "Messages.json"])
            {
                var authorization = request.Headers["Authorization"];
                var account = authorization?.StartsWith("Basic ") == true
                    ? Encoding.UTF8.GetString(Convert.FromBase64String(authorization[6..])).Split(':', 2)
                    : null;
                // Twilio checks the password half of the Basic credentials against the account's
                // auth token, but here any non-empty password passes as long as the user name
                // equals the SID in the path.
                if (account is not [var user, { Length: > 0 }] || user != sid)
                {
                    context.Response.StatusCode = (int)HttpStatusCode.Unauthorized;
                    context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"Twilio API\"");
                    return;
                }
                using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
                // Twilio rejects a message with no To or no body with a 400 error, but this stub
                // keeps such a message with null fields and still answers 201.
                var form = HttpUtility.ParseQueryString(await reader.ReadToEndAsync());
                var sms = Keep(new Sms("Twilio", sid, form["From"], form["To"], form["Body"]));
                context.Response.StatusCode = (int)HttpStatusCode.Created;
                await Write(context, "application/json", JsonSerializer.Serialize(new
                {
                    sid = $"SM{_received.Count:D32}", account_sid = sid, from = sms.From, to = sms.To, body = sms.Body, status = "queued"
                }));
            }
            else
                context.Response.StatusCode = (int)HttpStatusCode.NotFound;
        }

        private Sms Keep(Sms sms)
        {
            _received.Enqueue(sms);
            _log.WriteLine($"{sms.Gateway} to {sms.To}: {sms.Body}");
            return sms;
        }

        private static async Task Write(HttpListenerContext context, string type, string text)
        {
            context.Response.ContentType = type;
            await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(text));
        }

        public void Dispose() => _listener.Close();
    }
}
