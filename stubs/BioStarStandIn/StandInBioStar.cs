/*
 * Stands in for a Suprema BioStar 2 server as the web server's Suprema module (048) calls it: HTTPS JSON
 * with a session header, and its WebSocket event feed. It keeps the users, cards and templates it is sent
 * and the two devices it is given:
 *   POST /api/login                         {"User":{"login_id","password"}}: 200 and a bs-session-id header, or 401
 *   every other route                       needs a live bs-session-id header (401 without)
 *   GET  /api/device_types, /api/devices    the device types and the devices with their status
 *   GET/PUT /api/devices/{id}               a device's configuration {"Device":{...}}, merged on PUT
 *   POST /api/devices/{id}/disconnect|connect, /api/devices/factory_reset
 *   GET  /api/devices/{id}/credentials/face, POST /api/devices/{id}/scan_fingerprint
 *                                           the template of what was presented at the device (Present), or 400
 *   POST /api/cards, DELETE /api/cards/unassigned?id=   cards made and removed
 *   GET  /api/users/next_user_id, POST /api/users, GET/PUT /api/users/{id}, DELETE /api/users?id=
 *                                           users made, merged (cards, visual faces, fingerprints), read, removed
 *   PUT  /api/users/check/upload_picture    a photo's face templates
 *   wss  /wsapi                             first frame "bs-session-id=...", then {"Device":{"id","status"}} for
 *                                           each device and for each later status change
 * and, for whoever stands at the devices, POST /standin/devices/{id}/face|finger (the body is the sample presented),
 * POST /standin/devices/{id}/online|offline, GET /standin/users (the users it keeps).
 * Templates are the SHA-256 of the presented sample, so a test can tell which sample a template came from.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace ProtectorNet.Stubs.BioStarStandIn
{
    public sealed class StandInBioStar : IAsyncDisposable
    {
        private readonly WebApplication _app;
        private readonly string _login, _password;
        private readonly TextWriter _log;
        private readonly ConcurrentDictionary<string, bool> _sessions = new();
        private readonly ConcurrentDictionary<string, JsonObject> _devices = new();
        private readonly ConcurrentDictionary<string, JsonObject> _users = new();
        private readonly ConcurrentDictionary<string, JsonObject> _cards = new();
        private readonly ConcurrentDictionary<(string Device, string Kind), byte[]> _presented = new();
        private readonly ConcurrentDictionary<WebSocket, SemaphoreSlim> _feeds = new();
        private int _nextUserId = 1, _nextCardId = 1;

        public X509Certificate2 Certificate { get; }
        public string Address { get; }
        public string[] DeviceIds => _devices.Keys.Order().ToArray();

        private StandInBioStar(int port, string login, string password, TextWriter log)
        {
            (_login, _password, _log) = (login, password, log ?? TextWriter.Null);
            Certificate = MakeCertificate();
            // The device list is fixed to these two devices, which are built here on every start.
            // A real BioStar 2 server lists whichever devices are registered with it.
            AddDevice("541530001", "BioStation 3 Lobby", 1, "BioStation 3");
            AddDevice("544130002", "BioEntry W3 Yard", 2, "BioEntry W3");
            var builder = WebApplication.CreateSlimBuilder();
            // Its one endpoint is the port below, whatever Kestrel settings the environment holds for the web server.
            builder.Configuration.Sources.Clear();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port, l => l.UseHttps(Certificate)));
            _app = builder.Build();
            _app.UseWebSockets();
            _app.Run(Answer);
            Address = $"https://127.0.0.1:{port}";
        }

        /// <summary>Port 0 takes a free port.</summary>
        public static async Task<StandInBioStar> Start(int port, string login, string password, TextWriter log = null)
        {
            if (port == 0)
            {
                var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            var server = new StandInBioStar(port, login, password, log);
            await server._app.StartAsync();
            return server;
        }

        /// <summary>
        /// Trusts the certificate for this user (the CurrentUser root store, which .NET consults when it builds a
        /// chain) until the result is disposed.
        /// </summary>
        public IDisposable Trust()
        {
            using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(X509CertificateLoader.LoadCertificate(Certificate.RawData));
            }
            return new Untrust(Certificate.RawData);
        }

        private sealed class Untrust(byte[] raw) : IDisposable
        {
            public void Dispose()
            {
                using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadWrite);
                store.Remove(X509CertificateLoader.LoadCertificate(raw));
            }
        }

        /// <summary>A face or a finger presented at a device; the next scan there reads it.</summary>
        public void Present(string deviceId, string kind, byte[] sample) => _presented[(deviceId, kind)] = sample;

        /// <summary>The template the stand-in makes of a sample.</summary>
        public static string TemplateOf(byte[] sample) => Convert.ToBase64String(SHA256.HashData(sample));

        public JsonObject User(string userId) => _users.TryGetValue(userId, out var u) ? u : null;
        public JsonObject Device(string deviceId) => _devices[deviceId];
        public int UserCount => _users.Count;
        public int CardCount => _cards.Count;
        public string UsersJson() => new JsonArray(_users.Values.Select(u => (JsonNode)u.DeepClone()).ToArray()).ToJsonString();

        /// <summary>Changes a device's status and tells every open event feed.</summary>
        public async Task SetStatus(string deviceId, string status)
        {
            _devices[deviceId]["status"] = status;
            foreach (var (socket, gate) in _feeds)
                await Send(socket, gate, StatusEvent(deviceId));
        }

        private void AddDevice(string id, string name, int typeId, string typeName) => _devices[id] = new JsonObject
        {
            ["id"] = id, ["name"] = name, ["status"] = "Online",
            ["device_type_id"] = new JsonObject { ["id"] = typeId, ["name"] = typeName },
            ["version"] = new JsonObject { ["product_name"] = typeName, ["firmware"] = "1.2.0" },
        };

        private async Task Answer(HttpContext http)
        {
            var path = http.Request.Path.Value!.TrimEnd('/');
            var method = http.Request.Method;
            if (path == "/wsapi" && http.WebSockets.IsWebSocketRequest)
            {
                await Feed(await http.WebSockets.AcceptWebSocketAsync());
                return;
            }
            if (path.StartsWith("/standin/devices/") && method == "POST")
            {
                var sample = new MemoryStream();
                await http.Request.Body.CopyToAsync(sample);
                http.Items["sample"] = sample.ToArray();
            }
            var body = !path.StartsWith("/standin/") && http.Request.ContentLength > 0 || http.Request.Headers.ContainsKey("Transfer-Encoding")
                ? JsonNode.Parse(await new StreamReader(http.Request.Body).ReadToEndAsync()) as JsonObject : null;
            _log.WriteLine($"{method} {path}{http.Request.QueryString}");
            if (path.StartsWith("/standin/"))
            {
                await Control(http, path.Split('/', StringSplitOptions.RemoveEmptyEntries));
                return;
            }
            if (path == "/api/login" && method == "POST")
            {
                var user = body?["User"];
                if ((string)user?["login_id"] != _login || (string)user?["password"] != _password)
                {
                    await Reply(http, 401, Status("20", "Login failed: invalid login id or password"));
                    return;
                }
                var session = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
                _sessions[session] = true;
                http.Response.Headers["bs-session-id"] = session;
                await Reply(http, 200, Status("0", "Success"));
                return;
            }
            if (!_sessions.ContainsKey(http.Request.Headers["bs-session-id"].ToString()))
            {
                await Reply(http, 401, Status("1", "Login required"));
                return;
            }
            var parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            var id = http.Request.Query["id"].ToString();
            var (code, reply) = (method, parts.Length > 1 ? parts[1] : "", parts.Length) switch
            {
                ("GET", "device_types", 2) => (200, new JsonObject { ["DeviceTypeCollection"] = new JsonObject { ["rows"] = new JsonArray(
                    new JsonObject { ["id"] = "1", ["name"] = "BioStation 3", ["description"] = "Face, fingerprint and card terminal", ["face"] = true, ["fingerprint"] = true, ["card"] = true, ["keypad"] = true },
                    new JsonObject { ["id"] = "2", ["name"] = "BioEntry W3", ["description"] = "Face and card reader", ["face"] = true, ["card"] = true }) } }),
                ("GET", "devices", 2) => (200, new JsonObject { ["DeviceCollection"] = new JsonObject {
                    ["total"] = _devices.Count, ["rows"] = new JsonArray(DeviceIds.Select(d => (JsonNode)_devices[d].DeepClone()).ToArray()) } }),
                (_, "devices", 3) when _devices.ContainsKey(parts[2]) => DeviceConfig(method, parts[2], body),
                ("POST", "devices", 3) when parts[2] == "factory_reset" => FactoryReset(body),
                ("POST", "devices", 4) when _devices.ContainsKey(parts[2]) && parts[3] is "connect" or "disconnect" => Connect(parts[2], parts[3]),
                ("GET", "devices", 5) when parts[3] == "credentials" && parts[4] == "face" => Scan(parts[2], "face"),
                ("POST", "devices", 4) when parts[3] == "scan_fingerprint" => Scan(parts[2], "finger"),
                ("POST", "cards", 2) => AddCards(body),
                ("DELETE", "cards", 3) when parts[2] == "unassigned" => _cards.TryRemove(id, out _) ? (200, Status("0", "Success")) : (404, Status("404", $"Card can not be found with id {id}")),
                ("GET", "users", 3) when parts[2] == "next_user_id" => (200, new JsonObject { ["User"] = new JsonObject { ["user_id"] = _nextUserId.ToString() } }),
                ("POST", "users", 2) => AddUser(body),
                ("PUT", "users", 4) when parts[2] == "check" && parts[3] == "upload_picture" => CheckPicture(body),
                ("GET", "users", 3) => _users.TryGetValue(parts[2], out var u) ? (200, new JsonObject { ["User"] = u.DeepClone() }) : (404, Status("404", $"User can not be found with id {parts[2]}")),
                ("PUT", "users", 3) => UpdateUser(parts[2], body),
                ("DELETE", "users", 2) => _users.TryRemove(id, out _) ? (200, Status("0", "Success")) : (404, Status("404", $"User can not be found with id {id}")),
                _ => (404, Status("404", $"No route {method} {path}")),
            };
            await Reply(http, code, reply);
        }

        private async Task Control(HttpContext http, string[] parts)
        {
            if (parts is ["standin", "users"])
            {
                http.Response.ContentType = "application/json";
                await http.Response.WriteAsync(UsersJson());
                return;
            }
            if (parts is not ["standin", "devices", var deviceId, var what] || !_devices.ContainsKey(deviceId))
            {
                http.Response.StatusCode = 404;
                return;
            }
            if (what is "face" or "finger")
                Present(deviceId, what, (byte[])http.Items["sample"]);
            else if (what is "online" or "offline")
                await SetStatus(deviceId, what == "online" ? "Online" : "Offline");
            else
                http.Response.StatusCode = 404;
        }

        private (int, JsonObject) DeviceConfig(string method, string deviceId, JsonObject body)
        {
            if (method == "PUT" && body?["Device"] is JsonObject changes)
                foreach (var (key, value) in changes.ToList())
                    if (key != "id")
                        _devices[deviceId][key] = value?.DeepClone();
            return (200, method == "GET" ? new JsonObject { ["Device"] = _devices[deviceId].DeepClone() } : Status("0", "Success"));
        }

        private (int, JsonObject) FactoryReset(JsonObject body)
        {
            // Here a factory reset only drops the stored configuration keys of the listed devices
            // and leaves their status as it was. A real factory reset acts on the terminal itself.
            foreach (var row in body?["DeviceCollection"]?["rows"]?.AsArray() ?? [])
                if (_devices.TryGetValue((string)row["id"], out var device))
                    foreach (var key in device.Select(p => p.Key).Where(k => k is not ("id" or "name" or "status" or "device_type_id" or "version")).ToList())
                        device.Remove(key);
            return (200, Status("0", "Success"));
        }

        private (int, JsonObject) Connect(string deviceId, string what)
        {
            _ = SetStatus(deviceId, what == "connect" ? "Online" : "Offline");
            return (200, Status("0", "Success"));
        }

        private (int, JsonObject) Scan(string deviceId, string kind)
        {
            if (!_presented.TryRemove((deviceId, kind), out var sample))
                return (400, Status("502", kind == "face" ? "Face scan timed out" : "Fingerprint scan timed out"));
            var template = TemplateOf(sample);
            return kind == "face"
                ? (200, new JsonObject { ["credentials"] = new JsonObject { ["faces"] = new JsonArray(new JsonObject {
                    ["template_ex_normalized_image"] = Convert.ToBase64String(sample), ["flag"] = "0",
                    ["templates"] = new JsonArray(new JsonObject { ["template_ex"] = template, ["credential_bin_type"] = 5 },
                                                  new JsonObject { ["template_ex"] = template, ["credential_bin_type"] = 9 }) }) },
                    ["Response"] = Status("0", "Success")["Response"]!.DeepClone() })
                : (200, new JsonObject { ["FingerprintTemplate"] = new JsonObject { ["enroll_quality"] = "80", ["template0"] = template,
                    ["template_image0"] = Convert.ToBase64String(sample) }, ["Response"] = Status("0", "Success")["Response"]!.DeepClone() });
        }

        private (int, JsonObject) AddCards(JsonObject body)
        {
            var rows = new JsonArray();
            foreach (var row in body?["CardCollection"]?["rows"]?.AsArray() ?? [])
            {
                if (_cards.Values.Any(c => (string)c["card_id"] == (string)row["card_id"]))
                    return (400, Status("202", $"Card {(string)row["card_id"]} already exists"));
                var card = new JsonObject { ["id"] = Interlocked.Increment(ref _nextCardId) - 1 + "", ["card_id"] = (string)row["card_id"],
                    ["display_card_id"] = (string)row["display_card_id"], ["card_type"] = new JsonObject { ["id"] = "0", ["name"] = "CSN" } };
                _cards[(string)card["id"]] = card;
                rows.Add(card.DeepClone());
            }
            return (200, new JsonObject { ["CardCollection"] = new JsonObject { ["total"] = rows.Count.ToString(), ["rows"] = rows }, ["Response"] = Status("0", "Success")["Response"]!.DeepClone() });
        }

        private (int, JsonObject) AddUser(JsonObject body)
        {
            var user = body?["User"]?.DeepClone() as JsonObject;
            var userId = (string)user?["user_id"];
            if (string.IsNullOrEmpty(userId) || _users.ContainsKey(userId))
                return (400, Status("201", $"User id {userId} is missing or taken"));
            _users[userId] = user;
            _nextUserId = Math.Max(_nextUserId, int.Parse(userId) + 1);
            return (200, new JsonObject { ["UserCollection"] = new JsonObject { ["rows"] = new JsonArray(new JsonObject { ["user_id"] = userId }) }, ["Response"] = Status("0", "Success")["Response"]!.DeepClone() });
        }

        /// <summary>Merges the sent user's fields (cards, credentials.visualFaces, fingerprint_templates) into the stored one.</summary>
        private (int, JsonObject) UpdateUser(string userId, JsonObject body)
        {
            if (!_users.TryGetValue(userId, out var user))
                return (404, Status("404", $"User can not be found with id {userId}"));
            foreach (var (key, value) in (body?["User"] as JsonObject)?.ToList() ?? [])
            {
                if (key == "cards" && value!.AsArray().Any(c => !_cards.ContainsKey((string)c["id"])))
                    return (400, Status("203", "Card can not be found"));
                user[key] = value?.DeepClone();
            }
            return (200, Status("0", "Success"));
        }

        private (int, JsonObject) CheckPicture(JsonObject body)
        {
            byte[] picture;
            try { picture = Convert.FromBase64String((string)body?["template_ex_picture"] ?? ""); }
            catch (FormatException) { picture = []; }
            // Any non-empty Base64 picture is accepted here, and its hash becomes both image
            // templates. A real BioStar 2 server runs face detection on the photo and rejects a
            // picture in which it finds no face.
            if (picture.Length == 0)
                return (400, Status("601", "No face could be found in the picture"));
            var template = TemplateOf(picture);
            return (200, new JsonObject { ["image"] = Convert.ToBase64String(picture), ["image_template"] = template, ["image_template_2"] = template,
                ["response"] = new JsonObject { ["code"] = "0", ["message"] = "Success" } });
        }

        private async Task Feed(WebSocket socket)
        {
            var buffer = new byte[4096];
            var first = await socket.ReceiveAsync(buffer, CancellationToken.None);
            var text = Encoding.UTF8.GetString(buffer, 0, first.Count);
            if (!text.StartsWith("bs-session-id=") || !_sessions.ContainsKey(text["bs-session-id=".Length..]))
            {
                await socket.CloseAsync(WebSocketCloseStatus.PolicyViolation, "Login required", CancellationToken.None);
                return;
            }
            var gate = new SemaphoreSlim(1);
            _feeds[socket] = gate;
            foreach (var deviceId in DeviceIds)
                await Send(socket, gate, StatusEvent(deviceId));
            try
            {
                while (socket.State == WebSocketState.Open && (await socket.ReceiveAsync(buffer, CancellationToken.None)).MessageType != WebSocketMessageType.Close) { }
            }
            catch (WebSocketException) { }
            _feeds.TryRemove(socket, out _);
        }

        private string StatusEvent(string deviceId) =>
            new JsonObject { ["Device"] = new JsonObject { ["id"] = deviceId, ["status"] = (string)_devices[deviceId]["status"] } }.ToJsonString();

        private static async Task Send(WebSocket socket, SemaphoreSlim gate, string text)
        {
            await gate.WaitAsync();
            try { await socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None); }
            catch (Exception) { }
            finally { gate.Release(); }
        }

        private static JsonObject Status(string code, string message) =>
            new() { ["Response"] = new JsonObject { ["code"] = code, ["link"] = "https://support.supremainc.com/en/support/home", ["message"] = message } };

        private static Task Reply(HttpContext http, int code, JsonObject body)
        {
            http.Response.StatusCode = code;
            http.Response.ContentType = "application/json";
            return http.Response.WriteAsync(body.ToJsonString());
        }

        private static X509Certificate2 MakeCertificate()
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=BioStar 2 stand-in", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddIpAddress(IPAddress.Loopback);
            names.AddDnsName("localhost");
            request.CertificateExtensions.Add(names.Build());
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            using var made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            return X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
        }

        public async ValueTask DisposeAsync()
        {
            foreach (var socket in _feeds.Keys)
                socket.Abort();
            await _app.StopAsync();
            await _app.DisposeAsync();
        }
    }
}
