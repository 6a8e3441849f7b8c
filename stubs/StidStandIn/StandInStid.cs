/*
 * Stands in for the STid Mobile ID portal that 077's TenantSTidServer calls, and keeps the virtual cards it is sent.
 * A request carries an API key (?accessToken=KEY) or a bearer token from POST /token (client_credentials grant, Basic
 * id:secret); an unknown key or token gets 401, an unknown client 400 {"error":"invalid_client"}. Under /api:
 *   GET    GetSiteListV1                       the sites (one: 1 "Main site")
 *   GET    GetReaderConfigurationListV1?siteId  the site's reader configurations (one: 1 "Default configuration")
 *   GET    GetReservedCreditsV2                the credits left (10 at the start; each card added takes one)
 *   GET    GetVirtualCardListV2/?siteId         the site's virtual cards
 *   GET    GetVirtualCardDetailV2/?siteId&vcardId   one card (404 when unknown)
 *   POST   AddVirtualCardV2                    adds a card: its id in VirtualCardId; 409 when the site has its private id,
 *                                              402 when no credit is left
 *   PUT    EditVirtualCardV2                   changes a card's names, e-mail, configuration, times
 *   POST   SendVirtualCardV1, RevokeVirtualCardV1; DELETE DeleteVirtualCardV1   {SiteId, Ids}: the cards' status
 *                                              becomes Sent or Revoked, or they are removed
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ProtectorNet.Stubs.StidStandIn
{
    public sealed class StandInStid : IDisposable
    {
        public sealed class Card
        {
            public long VirtualCardId { get; set; }
            public long SiteId { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string Email { get; set; }
            public string PhoneNumber { get; set; }
            public string PrivateorStidId { get; set; }
            public long? ConfigurationId { get; set; }
            public string Status { get; set; }
            public string Transferable { get; set; }
            public string StartDateTime { get; set; }
            public string EndDateTime { get; set; }
            public string VisitorTimeZone { get; set; }
            public string CreationDate { get; set; }
        }

        public sealed record Access(long SiteId, long[] Ids);

        private static readonly JsonSerializerOptions Json = new() { PropertyNameCaseInsensitive = true };
        private readonly HttpListener _listener = new();
        private readonly HashSet<string> _keys;
        private readonly ConcurrentDictionary<string, DateTime> _tokens = new();
        private readonly ConcurrentDictionary<long, Card> _cards = new();
        private readonly TextWriter _log;
        private long _nextId = 1000;
        private long _credits = 10;

        public string Address { get; }
        public IReadOnlyCollection<Card> Cards => _cards.Values.ToArray();

        /// <summary>Port 0 takes a free port.</summary>
        public StandInStid(int port, IEnumerable<string> keys, TextWriter log = null)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            _keys = keys.ToHashSet();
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
            var body = await new StreamReader(request.InputStream, Encoding.UTF8).ReadToEndAsync();
            var route = request.Url.AbsolutePath.Trim('/');
            _log.WriteLine($"< {request.HttpMethod} {request.Url.PathAndQuery} {body}");
            if (route == "token")
            {
                Token(context);
                return;
            }
            if (!Authorized(request))
            {
                Reply(context, 401, new { Message = "Authentication denied" });
                return;
            }
            long Query(string name) => long.Parse(request.QueryString[name] ?? "0");
            switch (request.HttpMethod + " " + route)
            {
                case "GET api/GetSiteListV1":
                    Reply(context, 200, new[] { new { SiteId = 1L, SiteName = "Main site" } });
                    break;
                case "GET api/GetReaderConfigurationListV1":
                    Reply(context, 200, Query("siteId") == 1 ? new[] { new { ConfigurationId = 1L, ConfigurationName = "Default configuration" } } : Array.Empty<object>());
                    break;
                case "GET api/GetReservedCreditsV2":
                    Reply(context, 200, new { Credits = Interlocked.Read(ref _credits) });
                    break;
                case "GET api/GetVirtualCardListV2":
                    Reply(context, 200, _cards.Values.Where(c => c.SiteId == Query("siteId")).OrderBy(c => c.VirtualCardId).ToArray());
                    break;
                case "GET api/GetVirtualCardDetailV2":
                    if (_cards.TryGetValue(Query("vcardId"), out var found) && found.SiteId == Query("siteId")) Reply(context, 200, found);
                    else Reply(context, 404, new { Message = "Virtual card does not exist" });
                    break;
                case "POST api/AddVirtualCardV2":
                    AddCard(context, JsonSerializer.Deserialize<Card>(body, Json));
                    break;
                case "PUT api/EditVirtualCardV2":
                    EditCard(context, JsonSerializer.Deserialize<Card>(body, Json));
                    break;
                case "POST api/SendVirtualCardV1":
                case "POST api/RevokeVirtualCardV1":
                case "DELETE api/DeleteVirtualCardV1":
                    ChangeCards(context, route, JsonSerializer.Deserialize<Access>(body, Json));
                    break;
                default:
                    Reply(context, 404, new { Message = "Unknown route" });
                    break;
            }
        }

        private bool Authorized(HttpListenerRequest request)
        {
            var key = request.QueryString["accessToken"];
            if (key != null) return !key.Contains("::") && _keys.Contains(key);
            var auth = request.Headers["Authorization"];
            return auth != null && auth.StartsWith("Bearer ") && _tokens.TryGetValue(auth[7..], out var expiry) && expiry > DateTime.UtcNow;
        }

        /// <summary>The client_credentials grant: Basic id:secret of a client given as id::secret at the start.</summary>
        private void Token(HttpListenerContext context)
        {
            var auth = context.Request.Headers["Authorization"];
            string client = null;
            if (auth != null && auth.StartsWith("Basic "))
                client = Encoding.ASCII.GetString(Convert.FromBase64String(auth[6..])).Replace(":", "::");
            if (client == null || !client.Contains("::") || !_keys.Contains(client))
            {
                Reply(context, 400, new JsonObject { ["error"] = "invalid_client", ["error_description"] = "Client authentication failed" });
                return;
            }
            var token = Convert.ToHexString(Guid.NewGuid().ToByteArray());
            _tokens[token] = DateTime.UtcNow.AddHours(1);
            Reply(context, 200, new JsonObject { ["access_token"] = token, ["token_type"] = "bearer", ["expires_in"] = 3600, ["scope"] = "global" });
        }

        private void AddCard(HttpListenerContext context, Card card)
        {
            if (card.PrivateorStidId != null && _cards.Values.Any(c => c.SiteId == card.SiteId && c.PrivateorStidId == card.PrivateorStidId))
            {
                Reply(context, 409, new { Message = "Private ID is not unique" });
                return;
            }
            if (Interlocked.Decrement(ref _credits) < 0)
            {
                Interlocked.Increment(ref _credits);
                Reply(context, 402, new { Message = "Credits insufficient" });
                return;
            }
            card.VirtualCardId = Interlocked.Increment(ref _nextId);
            card.Status = "Created";
            card.CreationDate = DateTime.UtcNow.ToString("dd-MM-yyyy HH:mm");
            _cards[card.VirtualCardId] = card;
            _log.WriteLine($"virtual card {card.VirtualCardId} added: {card.FirstName} {card.LastName} <{card.Email}>, private id {card.PrivateorStidId}, site {card.SiteId}");
            Reply(context, 200, new { VirtualCardId = card.VirtualCardId, StatusCode = 200L, Message = "Virtual card created" });
        }

        private void EditCard(HttpListenerContext context, Card change)
        {
            if (change.VirtualCardId == 0 || !_cards.TryGetValue(change.VirtualCardId, out var card))
            {
                Reply(context, 404, new { Message = "Virtual card does not exist" });
                return;
            }
            card.FirstName = change.FirstName ?? card.FirstName;
            card.LastName = change.LastName ?? card.LastName;
            card.Email = change.Email ?? card.Email;
            card.PhoneNumber = change.PhoneNumber ?? card.PhoneNumber;
            card.ConfigurationId = change.ConfigurationId ?? card.ConfigurationId;
            card.StartDateTime = change.StartDateTime ?? card.StartDateTime;
            card.EndDateTime = change.EndDateTime ?? card.EndDateTime;
            Reply(context, 200, new { VirtualCardId = card.VirtualCardId, StatusCode = 200L, Message = "Virtual card updated" });
        }

        /// <summary>Send, revoke or delete the cards of {SiteId, Ids}; one response message for each id.</summary>
        private void ChangeCards(HttpListenerContext context, string route, Access access)
        {
            var messages = new List<object>();
            foreach (var id in access.Ids ?? Array.Empty<long>())
            {
                if (!_cards.TryGetValue(id, out var card) || card.SiteId != access.SiteId)
                {
                    messages.Add(new { VirtualCardId = id, StatusCode = 404L, Message = "Virtual card does not exist" });
                    continue;
                }
                // Send and revoke change only the card's stored Status here, and nothing reaches
                // the holder, unlike the STid portal, which delivers the virtual card to its
                // holder's phone.
                if (route.EndsWith("DeleteVirtualCardV1")) _cards.TryRemove(id, out _);
                else card.Status = route.EndsWith("SendVirtualCardV1") ? "Sent" : "Revoked";
                var done = route.EndsWith("DeleteVirtualCardV1") ? "deleted" : card.Status.ToLowerInvariant();
                _log.WriteLine($"virtual card {id} {done}");
                messages.Add(new { VirtualCardId = id, StatusCode = 200L, Message = $"Virtual card {done}" });
            }
            Reply(context, 200, new { StatusCode = 200L, ResponseMessage = messages });
        }

        private static void Reply(HttpListenerContext context, int status, object value)
        {
            var bytes = JsonSerializer.SerializeToUtf8Bytes(value);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes);
        }

        public void Dispose() => _listener.Close();
    }
}
