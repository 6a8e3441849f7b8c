/*
 * Stands in for the vendor's cloud portal ("Obsidian", the dealer portal) as the web server's cloud link (036) calls it.
 * It issues link keys, links a server that sends one of them (once), issues its refresh and access tokens (HS256 JWTs
 * signed with a key of its own), and keeps what each linked server sent. Routes under /swApi/v1, each but Link with
 * the bearer token it issued (401 otherwise); errors answer {"ErrorCode","Message"}:
 *   POST Link (ServerLinkRequest: {"Id","RefreshToken"}; an unknown or used link key is refused with 400)
 *   POST Auth/Access (refresh token: {"Token"} access token), POST Auth/Refresh (refresh token: a new refresh token)
 *   PUT Link/Multitenant, POST Link/Tenant, GET Link/Tenants (the linked server's tenants)
 *   Kaba/Site/{tenant}[/AccessDevices[/{id}], /AccessDevice/{id}, /AccessDevices/PulseDoor, /Credential/{Rfid|Mobile|Code},
 *   /Credential/{id}, /Credential/Permission]: the tenant's dormakaba site, its locks and what they were granted
 * and the hub /dealerPortalServer (access token as bearer or access_token): Login (the server its token names),
 * and the messages servers send (kept, in order). For whoever stands at the portal:
 *   POST /standin/linkkeys: a new link key; GET /standin/servers: the linked servers, what they sent, connected or not
 *   POST /standin/servers/{id}/invoke/{method} (JSON body: the array of arguments): calls the method on that server's
 *   hub connection (UpdateLicense, SetAccountNumber, ...) and answers what the server returned; .../send/{method} (KabaUpdate,
 *   AllowKaba, ...) sends it without waiting
 *   GET /standin/messages: what the servers sent over the hub; POST /standin/kaba/{tenant}/locks ({"Id","Name"}): a lock
 *   at that tenant's site; GET /standin/kaba/{tenant}/locks: its locks with what the servers set (Linked, Configuration,
 *   Permissions, Pulses).
 * The AI assistant's routes (openai/...) are in StandInPortal.Assistant.cs.
 */
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace ProtectorNet.Stubs.ObsidianPortalStandIn
{
    public sealed partial class StandInPortal : IDisposable
    {
        private readonly WebApplication _app;
        private readonly TextWriter _log;
        private readonly byte[] _signingKey = RandomNumberGenerator.GetBytes(32);
        private readonly ConcurrentDictionary<string, bool> _linkKeys = new();
        private readonly ConcurrentDictionary<int, JsonObject> _servers = new();
        private readonly ConcurrentDictionary<int, string> _connections = new();
        private readonly ConcurrentDictionary<Guid, JsonObject> _kabaSites = new();
        private readonly ConcurrentQueue<JsonObject> _messages = new();
        private int _nextId;

        public string Address { get; }

        public StandInPortal(int port, TextWriter log = null)
        {
            _log = log ?? TextWriter.Null;
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            builder.Logging.ClearProviders();
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
            builder.Services.AddSignalR();
            builder.Services.AddSingleton(this);
            _app = builder.Build();
            _app.Use(async (context, next) =>
            {
                var path = context.Request.Path;
                if (path.StartsWithSegments("/swApi/v1") && path != "/swApi/v1/Link" || path.StartsWithSegments("/dealerPortalServer"))
                {
                    var token = context.Request.Headers.Authorization.ToString() is var h && h.StartsWith("Bearer ") ? h[7..] : context.Request.Query["access_token"].ToString();
                    var wanted = path.StartsWithSegments("/swApi/v1/Auth") ? "refresh" : "access";
                    var serverId = ReadToken(token, wanted);
                    if (serverId == null)
                    {
                        await Error(context, 401, "Unauthorized", $"A valid {wanted} token is required.");
                        return;
                    }
                    context.Items["ServerId"] = serverId.Value;
                }
                await next();
            });
            MapPortal();
            MapKaba();
            MapAssistant();
            MapStandIn();
            _app.MapHub<DealerPortalHub>("/dealerPortalServer");
            _app.StartAsync().GetAwaiter().GetResult();
            Address = _app.Urls.First();
        }

        /// <summary>Returns once the portal is stopped (SIGTERM or Ctrl+C).</summary>
        public void WaitForShutdown() => _app.WaitForShutdownAsync().GetAwaiter().GetResult();

        public void Dispose() => _app.StopAsync().GetAwaiter().GetResult();

        private void MapPortal()
        {
            _app.MapPost("/swApi/v1/Link", async (HttpContext context) =>
            {
                var request = await ReadJson(context);
                var linkKey = request?["LinkKey"]?.GetValue<string>();
                if (linkKey == null || !_linkKeys.TryUpdate(linkKey, true, false))
                {
                    await Error(context, 400, "InvalidLinkKey", "The link key is not valid or was already used.");
                    return;
                }
                var id = Interlocked.Increment(ref _nextId);
                _servers[id] = new JsonObject { ["Id"] = id, ["LinkKey"] = linkKey, ["Request"] = request, ["LoggedIn"] = false };
                _log.WriteLine($"server {id} linked ({request["Tenants"]?.AsArray().Count ?? 0} tenants)");
                await context.Response.WriteAsJsonAsync(new { Id = id, RefreshToken = MakeToken(id, "refresh", TimeSpan.FromDays(365)) });
            });
            _app.MapPost("/swApi/v1/Auth/Access", (HttpContext context) =>
                new { Token = MakeToken((int)context.Items["ServerId"], "access", TimeSpan.FromHours(1)) });
            _app.MapPost("/swApi/v1/Auth/Refresh", (HttpContext context) =>
                new { Token = MakeToken((int)context.Items["ServerId"], "refresh", TimeSpan.FromDays(365)) });
            _app.MapPut("/swApi/v1/Link/Multitenant", (HttpContext context) =>
            {
                var server = _servers[(int)context.Items["ServerId"]];
                server["Request"]!["MultiTenant"] = true;
                return new { Id = (int)server["Id"]!, RefreshToken = (string)null };
            });
            _app.MapPost("/swApi/v1/Link/Tenant", async (HttpContext context) =>
            {
                var server = _servers[(int)context.Items["ServerId"]];
                var tenants = server["Request"]!["Tenants"] as JsonArray ?? new JsonArray();
                server["Request"]!["Tenants"] = tenants;
                tenants.Add(await ReadJson(context));
                await context.Response.WriteAsJsonAsync(new { Id = (int)server["Id"]!, RefreshToken = (string)null });
            });
            _app.MapGet("/swApi/v1/Link/Tenants", (HttpContext context) =>
                (_servers[(int)context.Items["ServerId"]]["Request"]!["Tenants"] as JsonArray ?? new JsonArray())
                    .Select(t => t!["TenantId"]!.GetValue<Guid>()).ToList());
        }

        private void MapKaba()
        {
            const string site = "/swApi/v1/Kaba/Site/{tenant:guid}";
            _app.MapGet(site, (Guid tenant) => Site(tenant).DeepClone());
            _app.MapGet(site + "/AccessDevices", (Guid tenant) => new JsonObject { ["Devices"] = Site(tenant)["Devices"]!.DeepClone() });
            _app.MapGet(site + "/AccessDevice/{id}", async (HttpContext context, Guid tenant, string id) =>
            {
                if (Lock(tenant, id) is { } device)
                    await context.Response.WriteAsJsonAsync(device);
                else
                    await Error(context, 404, "DeviceNotFound", $"No access device {id} at this site.");
            });
            // Adding a lock to the server's doors: 0 added, 1 when the site has no such lock (AddOdysseyDeviceResponseEnum).
            _app.MapPost(site + "/AccessDevices/{id}", (Guid tenant, string id) =>
            {
                if (Lock(tenant, id) is not { } device)
                    return 1;
                device["Linked"] = true;
                return 0;
            });
            _app.MapPut(site + "/AccessDevices/{id}", async (HttpContext context, Guid tenant, string id) =>
            {
                if (Lock(tenant, id) is not { } device)
                {
                    await Error(context, 404, "DeviceNotFound", $"No access device {id} at this site.");
                    return;
                }
                device["Configuration"] = await ReadJson(context);
                await context.Response.WriteAsJsonAsync(true);
            });
            _app.MapDelete(site + "/AccessDevices/{id}", (Guid tenant, string id) => Lock(tenant, id)?.Remove("Linked") ?? false);
            _app.MapPost(site + "/AccessDevices/PulseDoor", async (HttpContext context, Guid tenant) =>
            {
                foreach (var id in (await ReadJson<JsonArray>(context)) ?? new JsonArray())
                    if (Lock(tenant, id!.GetValue<string>()) is { } device)
                        device["Pulses"] = (device["Pulses"]?.GetValue<int>() ?? 0) + 1;
                return true;
            });
            _app.MapPost(site + "/Credential/{type}", async (HttpContext context, Guid tenant, string type) =>
            {
                if (type is not ("Rfid" or "Mobile" or "Code"))
                {
                    await Error(context, 404, "UnknownCredentialType", $"No credential type {type}.");
                    return;
                }
                var credential = await ReadJson(context) ?? new JsonObject();
                var id = Guid.NewGuid().ToString();
                credential["Id"] = id;
                credential["Type"] = type;
                Site(tenant)["Credentials"]!.AsObject()[id] = credential;
                await context.Response.WriteAsJsonAsync(id);
            });
            _app.MapPost(site + "/Credential/Mobile/{customId}", (Guid tenant, string customId) => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)));
            _app.MapDelete(site + "/Credential/{id}", (Guid tenant, string id) => Site(tenant)["Credentials"]!.AsObject().Remove(id));
            // Grants: {"Credentials":[{"DeviceId","CredentialId",...}]}; revocations: {"DeviceId","CredentialIds":[...]}. The answer
            // is the flat array of errors ("credential:::device:::reason", one a pair the site does not know; empty when all were
            // applied), or with ?detailed=true one result a pair with the correlation id of an applied one, whose outcome the hub
            // then sends to the tenant's linked server (KabaPermissionEvent) where it is logged in.
            _app.MapPost(site + "/Credential/Permission", async (HttpContext context, Guid tenant) =>
            {
                var body = await ReadJson(context);
                var results = new List<(string, string, string)>();
                foreach (var grant in body?["Credentials"]?.AsArray() ?? new JsonArray())
                {
                    var (deviceId, credentialId) = (grant!["DeviceId"]?.GetValue<string>(), grant["CredentialId"]?.GetValue<string>());
                    if (Lock(tenant, deviceId) is { } device)
                        (device["Permissions"] as JsonObject ?? (JsonObject)(device["Permissions"] = new JsonObject()))[credentialId] = grant.DeepClone();
                    results.Add((deviceId, credentialId, Lock(tenant, deviceId) == null ? $"{credentialId}:::{deviceId}:::Device not found" : null));
                }
                await PermissionResults(context, tenant, results, "credentialPermissionCreated");
            });
            _app.MapDelete(site + "/Credential/Permission", async (HttpContext context, Guid tenant) =>
            {
                var body = await ReadJson(context);
                var deviceId = body?["DeviceId"]?.GetValue<string>();
                var results = new List<(string, string, string)>();
                foreach (var credentialId in (body?["CredentialIds"]?.AsArray() ?? new JsonArray()).Select(c => c!.GetValue<string>()))
                    results.Add((deviceId, credentialId, Lock(tenant, deviceId)?["Permissions"] is JsonObject permissions && permissions.Remove(credentialId)
                        ? null : $"{credentialId}:::{deviceId}:::Not found"));
                await PermissionResults(context, tenant, results, "credentialPermissionDeleted");
            });
        }

        private async Task PermissionResults(HttpContext context, Guid tenant, List<(string DeviceId, string CredentialId, string Error)> results, string action)
        {
            var detailed = new JsonArray();
            foreach (var (deviceId, credentialId, error) in results)
            {
                var correlationId = error == null ? Guid.NewGuid().ToString() : null;
                detailed.Add(new JsonObject { ["DeviceId"] = deviceId, ["CredentialId"] = credentialId, ["IsSuccess"] = error == null, ["ErrorMessage"] = error, ["CorrelationId"] = correlationId });
                var server = _servers.Values.FirstOrDefault(s => (s["Request"]?["Tenants"] as JsonArray)?.Any(t => t?["TenantId"]?.GetValue<Guid>() == tenant) == true);
                if (correlationId != null && server != null && _connections.TryGetValue((int)server["Id"]!, out var connectionId))
                    await _app.Services.GetRequiredService<IHubContext<DealerPortalHub>>().Clients.Client(connectionId)
                        .SendAsync("KabaPermissionEvent", tenant, new { CorrelationId = correlationId, Action = action });
            }
            if (context.Request.Query["detailed"] == "true")
                await context.Response.WriteAsJsonAsync(detailed);
            else
                await context.Response.WriteAsJsonAsync(results.Where(r => r.Error != null).Select(r => r.Error));
        }

        private void MapStandIn()
        {
            _app.MapPost("/standin/linkkeys", () =>
            {
                var key = Convert.ToHexString(RandomNumberGenerator.GetBytes(8));
                _linkKeys[key] = false;
                return new { LinkKey = key };
            });
            _app.MapGet("/standin/servers", () => _servers.Values.Select(s =>
            {
                var copy = s.DeepClone().AsObject();
                copy["Connected"] = _connections.ContainsKey((int)s["Id"]!);
                return copy;
            }).ToList());
            // The body is the JSON array of the method's arguments; invoke waits for the server's answer, send does not.
            _app.MapPost("/standin/servers/{id:int}/{call}/{method}", async (HttpContext context, int id, string call, string method, IHubContext<DealerPortalHub> hub) =>
            {
                if (call is not ("invoke" or "send") || !_connections.TryGetValue(id, out var connectionId))
                {
                    await Error(context, 404, "NotConnected", $"Server {id} is not connected and logged in (or no invoke or send).");
                    return;
                }
                var args = (await ReadJson<JsonArray>(context) ?? new JsonArray()).Select(a => (object)a).ToArray();
                using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
                if (call == "send")
                {
                    await hub.Clients.Client(connectionId).SendCoreAsync(method, args, timeout.Token);
                    await context.Response.WriteAsJsonAsync(true);
                    return;
                }
                var result = await hub.Clients.Client(connectionId).InvokeCoreAsync<JsonElement>(method, args, timeout.Token);
                _log.WriteLine($"server {id} answered {method} with {result}");
                await context.Response.WriteAsJsonAsync(result);
            });
            _app.MapGet("/standin/messages", () => _messages.ToList());
            _app.MapGet("/standin/kaba/{tenant:guid}/locks", (Guid tenant) => Site(tenant)["Devices"]!.DeepClone());
            _app.MapPost("/standin/kaba/{tenant:guid}/locks", async (HttpContext context, Guid tenant) =>
            {
                var device = await ReadJson(context);
                // A lock posted without a status is connected, with a full battery (volts) and its Wi-Fi level.
                device["Status"] ??= new JsonObject { ["Connected"] = true, ["WifiRssiLevel"] = 3, ["BatteryLevel"] = "5.0" };
                Site(tenant)["Devices"]!.AsArray().Add(device);
                await context.Response.WriteAsJsonAsync(device);
            });
        }

        /// <summary>A hub login: the server its access token names, by the id the link gave it.</summary>
        internal bool Login(int tokenServerId, string connectionId, JsonElement request)
        {
            var id = request.EnumerateObject().FirstOrDefault(p => p.Name.Equals("LinkedServerId", StringComparison.OrdinalIgnoreCase)).Value;
            var ok = id.ValueKind == JsonValueKind.Number && id.GetInt32() == tokenServerId && _servers.ContainsKey(tokenServerId);
            if (ok)
            {
                _connections[tokenServerId] = connectionId;
                _servers[tokenServerId]["LoggedIn"] = true;
                _servers[tokenServerId]["Login"] = JsonNode.Parse(request.GetRawText());
            }
            _log.WriteLine($"server {tokenServerId} login {(ok ? "accepted" : "refused")}");
            return ok;
        }

        internal void Disconnected(string connectionId)
        {
            foreach (var entry in _connections.Where(c => c.Value == connectionId))
                _connections.TryRemove(entry.Key, out _);
        }

        internal void Received(int serverId, string method, JsonElement[] args)
        {
            _messages.Enqueue(new JsonObject { ["ServerId"] = serverId, ["Method"] = method, ["Args"] = new JsonArray(args.Select(a => JsonNode.Parse(a.GetRawText())).ToArray()) });
            _log.WriteLine($"server {serverId} sent {method}");
        }

        private JsonObject Site(Guid tenant) => _kabaSites.GetOrAdd(tenant, t => new JsonObject
        {
            ["Id"] = t.ToString(), ["Name"] = $"Site {t}", ["Devices"] = new JsonArray(), ["Credentials"] = new JsonObject(),
        });

        private JsonObject Lock(Guid tenant, string id) =>
            Site(tenant)["Devices"]!.AsArray().OfType<JsonObject>().FirstOrDefault(d => d["Id"]?.GetValue<string>() == id);

        private string MakeToken(int serverId, string type, TimeSpan life)
        {
            static string Encode(byte[] bytes) => Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            var header = Encode(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}"));
            var payload = Encode(JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, object>
            {
                ["sub"] = serverId.ToString(), ["typ"] = type, ["exp"] = DateTimeOffset.UtcNow.Add(life).ToUnixTimeSeconds(),
            }));
            return $"{header}.{payload}.{Encode(HMACSHA256.HashData(_signingKey, Encoding.ASCII.GetBytes($"{header}.{payload}")))}";
        }

        /// <summary>The server id of a token this portal signed, of that type and not expired; else null.</summary>
        internal int? ReadToken(string token, string type)
        {
            var parts = token?.Split('.');
            if (parts is not { Length: 3 })
                return null;
            static byte[] Decode(string s) => Convert.FromBase64String(s.Replace('-', '+').Replace('_', '/').PadRight(s.Length + (4 - s.Length % 4) % 4, '='));
            try
            {
                var expected = HMACSHA256.HashData(_signingKey, Encoding.ASCII.GetBytes($"{parts[0]}.{parts[1]}"));
                if (!CryptographicOperations.FixedTimeEquals(expected, Decode(parts[2])))
                    return null;
                var payload = JsonNode.Parse(Decode(parts[1]))!;
                if (payload["typ"]?.GetValue<string>() != type || payload["exp"]!.GetValue<long>() < DateTimeOffset.UtcNow.ToUnixTimeSeconds())
                    return null;
                var id = int.Parse(payload["sub"]!.GetValue<string>());
                return _servers.ContainsKey(id) ? id : null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private static async Task<T> ReadJson<T>(HttpContext context) where T : JsonNode =>
            context.Request.ContentLength is null or 0 && !context.Request.Headers.ContentType.Any() ? null : (T)await JsonNode.ParseAsync(context.Request.Body);

        private static Task<JsonObject> ReadJson(HttpContext context) => ReadJson<JsonObject>(context);

        private static Task Error(HttpContext context, int status, string code, string message)
        {
            context.Response.StatusCode = status;
            return context.Response.WriteAsJsonAsync(new { ErrorCode = code, Message = message });
        }
    }

    /// <summary>The portal's hub: the server logs in, then sends its pushes, calls, statistics and Kaba subscriptions.</summary>
    public class DealerPortalHub : Hub
    {
        private readonly StandInPortal _portal;

        public DealerPortalHub(StandInPortal portal) => _portal = portal;

        private int ServerId => (int)Context.GetHttpContext()!.Items["ServerId"]!;

        public bool Login(JsonElement request) => _portal.Login(ServerId, Context.ConnectionId, request);

        public override Task OnDisconnectedAsync(Exception exception)
        {
            _portal.Disconnected(Context.ConnectionId);
            return base.OnDisconnectedAsync(exception);
        }

        public void ServerPushNotification(JsonElement message) => _portal.Received(ServerId, nameof(ServerPushNotification), [message]);
        public void HCKeyPushNotification(JsonElement message) => _portal.Received(ServerId, nameof(HCKeyPushNotification), [message]);
        public void NotifyUserCall(JsonElement call) => _portal.Received(ServerId, nameof(NotifyUserCall), [call]);
        public void NotifyUserCallEnd(JsonElement call) => _portal.Received(ServerId, nameof(NotifyUserCallEnd), [call]);
        public void UpdateDeploymentStats(JsonElement stats) => _portal.Received(ServerId, nameof(UpdateDeploymentStats), [stats]);
        public bool SubscribeKabaPermissionEvents()
        {
            _portal.Received(ServerId, nameof(SubscribeKabaPermissionEvents), []);
            return true;
        }
    }
}
