/*
 * Stands in for the dormakaba E-Plex cloud as the web server's E-Plex module (064) calls it: REST JSON under api/v1,
 * every request with the client id and secret as HTTP Basic credentials (401 otherwise). It keeps the sites, gateways,
 * locks and what each lock is sent (settings, schedules, holidays, credentials), and publishes the locks' events to
 * the MQTT broker (MosquittoBroker) as E-Plex does:
 *   POST/DELETE api/v1/Sites[/{id}], GET api/v1/Sites/{id}/Gateways (404 for a site it does not keep)
 *   GET/DELETE api/v1/Gateways/{id}, GET .../Locks, .../Routers, .../FirmwareStoreStatus, api/v1/ProcRouters, api/v1/Enums/TimeZones
 *   POST api/v1/Gateways/{id}/Status|Identification|Topology|JoinOn|JoinOff|SetDateTime|UpdateFirmware ({"firmwareId"}, kept)
 *   GET/POST api/v1/Firmware (multipart "file": kept, its version the file's name), DELETE api/v1/Firmware/{id}
 *   PUT api/v1/Locks/{id}/Accept, DELETE api/v1/Locks/{id}, POST api/v1/Locks/{id}/Status (the lock's status)
 *   POST api/v1/Locks/{id}/Configure|UpdateLockSettings|UpdateLockSchedules|UpdateLockHolidays|AddLockCredentials|
 *        RemoveLockCredentials|SetDateTime|Pulse|Lock|Unlock|Lockdown|CancelLockdown|EmergencyPassage: kept, answered
 *        with a command result, and a data transfer reported done (Event/TransferStatus, PercentDone 100, its CommandID)
 *   POST api/v1/Certificates (a JSON string: a PEM certificate request): {"Certificate","Chain"} signed by the broker's CA
 *   Gateway/{gw}/Status {"Online":true} is published when a gateway is added or asked for its status.
 * and, for whoever installs gateways and stands at the locks: GET /standin/sites, POST /standin/sites/{id}/gateways
 * ({"Mac"}), POST /standin/gateways/{id}/locks, GET /standin/locks/{id}, POST /standin/locks/{id}/audit (the event body,
 * e.g. {"Event":25,"CredentialID":7}, published to Gateway/{gw}/Lock/{lock}/Event/Audit).
 */
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using MQTTnet;

namespace ProtectorNet.Stubs.EplexCloudStandIn
{
    public sealed class StandInEplexCloud : IAsyncDisposable
    {
        private static readonly string[] LockCommands = ["Configure", "UpdateLockSettings", "UpdateLockSchedules", "UpdateLockHolidays",
            "AddLockCredentials", "RemoveLockCredentials", "SetDateTime", "Pulse", "Lock", "Unlock", "Lockdown", "CancelLockdown", "EmergencyPassage"];
        private static readonly string[] ConfigCommands = ["Configure", "UpdateLockSettings", "UpdateLockSchedules", "UpdateLockHolidays",
            "AddLockCredentials", "RemoveLockCredentials"];

        private readonly WebApplication _app;
        private readonly string _authorization;
        private readonly MosquittoBroker _broker;
        private readonly TextWriter _log;
        private readonly IMqttClient _mqtt;
        private readonly ConcurrentDictionary<Guid, JsonObject> _sites = new(), _gateways = new(), _locks = new(), _firmware = new();
        private int _nextNumber;

        public string Address { get; }
        /// <summary>Each site with its gateways, and each gateway with its locks and what they keep.</summary>
        public JsonArray Sites => new(_sites.Values.Select(s => (JsonNode)new JsonObject
        {
            ["Id"] = s["Id"]!.DeepClone(),
            ["Gateways"] = new JsonArray(GatewaysOf((Guid)s["Id"]!).Select(g => (JsonNode)g.DeepClone()).ToArray()),
        }).ToArray());

        private StandInEplexCloud(int port, string clientId, string clientSecret, MosquittoBroker broker, TextWriter log)
        {
            (_broker, _log) = (broker, log ?? TextWriter.Null);
            _authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{clientId}:{clientSecret}"));
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            builder.Logging.ClearProviders();
            _app = builder.Build();
            _app.Use(async (context, next) =>
            {
                if (!context.Request.Path.StartsWithSegments("/standin") && context.Request.Headers.Authorization != _authorization)
                {
                    context.Response.StatusCode = 401;
                    await context.Response.WriteAsJsonAsync(new JsonObject { ["Message"] = "Invalid client credentials." });
                    return;
                }
                await next();
            });
            MapCloud();
            MapStandIn();
            _mqtt = new MqttClientFactory().CreateMqttClient();
            _app.StartAsync().GetAwaiter().GetResult();
            Address = _app.Urls.First();
        }

        public static async Task<StandInEplexCloud> Start(int port, string clientId, string clientSecret, MosquittoBroker broker, TextWriter log = null)
        {
            var cloud = new StandInEplexCloud(port, clientId, clientSecret, broker, log);
            await cloud.ConnectBrokerAsync();
            return cloud;
        }

        private async Task ConnectBrokerAsync()
        {
            using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            var pem = _broker.Sign(new CertificateRequest("CN=E-Plex stand-in cloud", key, HashAlgorithmName.SHA256).CreateSigningRequestPem());
            using var cert = X509Certificate2.CreateFromPem(pem).CopyWithPrivateKey(key);
            // The key goes through PKCS#12 so that TLS on Linux can use it.
            var client = X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pkcs12), null);
            var options = new MqttClientOptionsBuilder()
                .WithTcpServer("127.0.0.1", _broker.Port)
                .WithClientId("eplex-standin-" + Guid.NewGuid().ToString("N")[..8])
                .WithTlsOptions(tls => tls.UseTls().WithClientCertificates(new X509Certificate2Collection(client))
                    .WithCertificateValidationHandler(_ => true))
                .Build();
            await _mqtt.ConnectAsync(options);
        }

        private IEnumerable<JsonObject> GatewaysOf(Guid siteId) => _gateways.Values.Where(g => (Guid)g["Site_ID"]! == siteId).OrderBy(g => (int)g["Number"]!);
        private IEnumerable<JsonObject> LocksOf(Guid gatewayId) => _locks.Values.Where(l => (Guid)l["Gateway_ID"]! == gatewayId).OrderBy(l => (int)l["Number"]!);

        public async Task PublishAsync(string topic, JsonNode body)
        {
            _log.WriteLine($"publish {topic} {body.ToJsonString()}");
            await _mqtt.PublishAsync(new MqttApplicationMessageBuilder().WithTopic(topic).WithPayload(body.ToJsonString())
                .WithQualityOfServiceLevel(MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce).Build());
        }

        private static JsonObject Result(int commandId) => new() { ["CommandID"] = commandId, ["Status"] = 1, ["ErrorCode"] = 0, ["ErrorString"] = "" };

        private static async Task<JsonNode> BodyAsync(HttpRequest request)
        {
            using var reader = new StreamReader(request.Body);
            var text = await reader.ReadToEndAsync();
            return string.IsNullOrWhiteSpace(text) ? new JsonObject() : JsonNode.Parse(text);
        }

        private static int CommandIdOf(JsonNode body) =>
            body is JsonObject o && o.TryGetPropertyValue("CommandID", out var id) && id is not null ? (int)id : 0;

        private void MapCloud()
        {
            _app.MapPost("/api/v1/Sites", () =>
            {
                var site = new JsonObject { ["Id"] = Guid.NewGuid() };
                _sites[(Guid)site["Id"]!] = site;
                _log.WriteLine($"site {site["Id"]} made");
                return Results.Json(site);
            });
            _app.MapDelete("/api/v1/Sites/{id:guid}", (Guid id) => _sites.TryRemove(id, out _) ? Results.Ok() : Results.NotFound());
            _app.MapGet("/api/v1/Sites/{id:guid}/Gateways", (Guid id) =>
                _sites.ContainsKey(id) ? Results.Json(new JsonArray(GatewaysOf(id).Select(g => (JsonNode)g.DeepClone()).ToArray())) : Results.NotFound());
            _app.MapGet("/api/v1/Gateways/{id:guid}", (Guid id) => _gateways.TryGetValue(id, out var g) ? Results.Json(g) : Results.NotFound());
            _app.MapDelete("/api/v1/Gateways/{id:guid}", (Guid id) =>
            {
                foreach (var l in LocksOf(id).ToList()) _locks.TryRemove((Guid)l["Id"]!, out _);
                return _gateways.TryRemove(id, out _) ? Results.Ok() : Results.NotFound();
            });
            _app.MapGet("/api/v1/Gateways/{id:guid}/Locks", (Guid id) =>
                _gateways.ContainsKey(id) ? Results.Json(new JsonArray(LocksOf(id).Select(l => (JsonNode)Summary(l)).ToArray())) : Results.NotFound());
            _app.MapGet("/api/v1/Gateways/{id:guid}/Routers", () => Results.Json(new JsonArray()));
            _app.MapGet("/api/v1/ProcRouters", () => Results.Json(new JsonArray()));
            _app.MapGet("/api/v1/Firmware", () => Results.Json(new JsonArray(_firmware.Values.Select(f => (JsonNode)f.DeepClone()).ToArray())));
            _app.MapPost("/api/v1/Firmware", async (HttpRequest request) =>
            {
                var file = (await request.ReadFormAsync()).Files["file"];
                if (file is null) return Results.BadRequest();
                var f = new JsonObject { ["Id"] = Guid.NewGuid(), ["Version"] = Path.GetFileNameWithoutExtension(file.FileName), ["Type"] = "Gateway", ["Size"] = file.Length };
                _firmware[(Guid)f["Id"]!] = f;
                return Results.Json(f);
            });
            _app.MapDelete("/api/v1/Firmware/{id:guid}", (Guid id) => _firmware.TryRemove(id, out _) ? Results.Ok() : Results.NotFound());
            _app.MapGet("/api/v1/Gateways/{id:guid}/FirmwareStoreStatus", (Guid id) => _gateways.TryGetValue(id, out var g)
                ? Results.Json(new JsonObject { ["Status"] = g["FirmwareId"] is null ? "Idle" : "Stored", ["Percent"] = g["FirmwareId"] is null ? 0 : 100 })
                : Results.NotFound());
            _app.MapGet("/api/v1/Enums/TimeZones", () => Results.Json(new JsonArray(
                TimeZoneInfo.GetSystemTimeZones().Take(50).Select(t => (JsonNode)new JsonObject { ["Id"] = t.Id, ["DisplayName"] = t.DisplayName }).ToArray())));
            _app.MapPost("/api/v1/Gateways/{id:guid}/{command}", async (Guid id, string command, HttpRequest request) =>
            {
                if (!_gateways.TryGetValue(id, out var g)) return Results.NotFound();
                var body = await BodyAsync(request);
                switch (command)
                {
                    case "Status":
                        await PublishAsync($"Gateway/{id}/Status", new JsonObject { ["Online"] = true });
                        return Results.Json(Result(CommandIdOf(body)));
                    case "Identification":
                        return Results.Json(new JsonObject { ["Id"] = id, ["MacAddress"] = g["Mac"]!.DeepClone(), ["Node"] = 0, ["FirmwareVersion"] = "1.0.0",
                            ["FirmwareBootVersion"] = "1.0.0", ["AvrVersion"] = "1.0", ["IpAddress"] = "127.0.0.1", ["BuildDate"] = "2026-01-01T00:00:00" });
                    // Every lock is reported directly under the gateway (ParentNode 0) with the
                    // same fixed signal strength and decibels, whereas real locks report the
                    // signal values measured on their own links.
                    case "Topology":
                        return Results.Json(new JsonArray(LocksOf(id).Select(l => (JsonNode)new JsonObject { ["Id"] = l["Id"]!.DeepClone(), ["ParentId"] = id,
                            ["DeviceType"] = 2, ["Node"] = l["Number"]!.DeepClone(), ["ParentNode"] = 0, ["SignalStrength"] = 3, ["Decibels"] = "-60" }).ToArray()));
                    case "UpdateFirmware":
                        if (body["firmwareId"] is not JsonNode firmwareId || !_firmware.ContainsKey(Guid.Parse((string)firmwareId!))) return Results.NotFound();
                        g["FirmwareId"] = firmwareId.DeepClone();
                        return Results.Json(Result(CommandIdOf(body)));
                    case "JoinOn": g["JoinOn"] = true; return Results.Json(Result(CommandIdOf(body)));
                    case "JoinOff": g["JoinOn"] = false; return Results.Json(Result(CommandIdOf(body)));
                    case "SetDateTime":
                        if (body is JsonObject o && o["TimeZoneInformation_ID"] is JsonNode tz) g["TimeZoneInformation_ID"] = tz.DeepClone();
                        return Results.Json(Result(CommandIdOf(body)));
                    default: return Results.NotFound();
                }
            });
            _app.MapPut("/api/v1/Locks/{id:guid}/Accept", (Guid id) =>
            {
                if (!_locks.TryGetValue(id, out var l)) return Results.NotFound();
                l["Accepted"] = true;
                return Results.Ok();
            });
            _app.MapDelete("/api/v1/Locks/{id:guid}", (Guid id) => _locks.TryRemove(id, out _) ? Results.Ok() : Results.NotFound());
            // Battery status and voltage are fixed here for every lock, whereas a real lock
            // reports its own battery readings; only the lockdown and emergency-passage flags
            // change, following the mode that Keep stores from the Lockdown and EmergencyPassage
            // commands.
            _app.MapPost("/api/v1/Locks/{id:guid}/Status", (Guid id) => _locks.TryGetValue(id, out var l) ? Results.Json(new JsonObject
            {
                ["BatteryStatus"] = 3, ["Voltage"] = "6.0", ["LockFunction"] = 0, ["RemoteUnlockEnabled"] = true,
                ["IndividualLockdown"] = (string)l["Mode"] == "Lockdown", ["EmergencyPassage"] = (string)l["Mode"] == "EmergencyPassage",
                ["CurrentTime"] = DateTime.UtcNow.ToString("s"),
            }) : Results.NotFound());
            _app.MapPost("/api/v1/Locks/{id:guid}/{command}", async (Guid id, string command, HttpRequest request) =>
            {
                if (!_locks.TryGetValue(id, out var l) || !LockCommands.Contains(command)) return Results.NotFound();
                var body = await BodyAsync(request);
                Keep(l, command, body);
                var commandId = CommandIdOf(body);
                _log.WriteLine($"lock {id} {command} {body.ToJsonString()}");
                if (ConfigCommands.Contains(command))
                    _ = Task.Run(async () =>
                    {
                        await Task.Delay(200);
                        await PublishAsync($"Gateway/{(Guid)l["Gateway_ID"]!}/Lock/{id}/Event/TransferStatus",
                            new JsonObject { ["PercentDone"] = 100, ["CommandID"] = commandId, ["ID"] = Guid.NewGuid().ToString() });
                    });
                return Results.Json(Result(commandId));
            });
            _app.MapPost("/api/v1/Certificates", async (HttpRequest request) =>
            {
                var csr = (await BodyAsync(request)).GetValue<string>();
                return Results.Json(new JsonObject
                {
                    ["Certificate"] = _broker.Sign(csr),
                    ["Chain"] = new JsonArray(_broker.Authority.ExportCertificatePem()),
                });
            });
        }

        /// <summary>What a lock keeps of a command: its settings, schedules, holidays, credentials (by hex) and mode.</summary>
        private static void Keep(JsonObject l, string command, JsonNode body)
        {
            var credentials = l["Credentials"]!.AsObject();
            void Add(JsonNode list) { foreach (var c in list?.AsArray() ?? []) credentials[(string)c!["Hex"]!] = c.DeepClone(); }
            switch (command)
            {
                case "Configure":
                    credentials.Clear();
                    l["Settings"] = body.DeepClone();
                    l["Schedules"] = body["LockSchedules"]?.DeepClone();
                    l["Holidays"] = body["LockHolidays"]?.DeepClone();
                    Add(body["LockCredentials"]);
                    break;
                case "UpdateLockSettings": l["Settings"] = body.DeepClone(); break;
                case "UpdateLockSchedules": l["Schedules"] = body["LockSchedules"]?.DeepClone(); break;
                case "UpdateLockHolidays": l["Holidays"] = body["LockHolidays"]?.DeepClone(); break;
                case "AddLockCredentials": Add(body["LockCredentials"]); break;
                case "RemoveLockCredentials":
                    foreach (var hex in body["CredentialsHex"]?.AsArray() ?? []) credentials.Remove((string)hex!);
                    break;
                case "SetDateTime": break;
                default: l["Mode"] = command; break;
            }
        }

        private static JsonObject Summary(JsonObject l) => new()
        {
            ["Id"] = l["Id"]!.DeepClone(), ["Gateway_ID"] = l["Gateway_ID"]!.DeepClone(), ["Number"] = l["Number"]!.DeepClone(), ["Accepted"] = l["Accepted"]!.DeepClone(),
        };

        /// <summary>A gateway installed in a site: its id, MAC and number, online.</summary>
        public async Task<JsonObject> AddGatewayAsync(Guid siteId, string mac)
        {
            var number = Interlocked.Increment(ref _nextNumber);
            var g = new JsonObject
            {
                ["Id"] = Guid.NewGuid(), ["Site_ID"] = siteId, ["Mac"] = mac ?? $"00155D{number:X6}", ["Number"] = number,
                ["Online"] = true, ["JoinOn"] = false, ["ReadyToProgram"] = true, ["TimeZoneInformation_ID"] = "UTC",
            };
            _gateways[(Guid)g["Id"]!] = g;
            await PublishAsync($"Gateway/{(Guid)g["Id"]!}/Status", new JsonObject { ["Online"] = true });
            return g;
        }

        /// <summary>A lock joined to a gateway: its id, number, accepted, nothing kept yet.</summary>
        public JsonObject AddLock(Guid gatewayId)
        {
            var l = new JsonObject
            {
                ["Id"] = Guid.NewGuid(), ["Gateway_ID"] = gatewayId, ["Number"] = Interlocked.Increment(ref _nextNumber), ["Accepted"] = true,
                ["Credentials"] = new JsonObject(), ["Mode"] = "Normal",
            };
            _locks[(Guid)l["Id"]!] = l;
            return l;
        }

        public JsonObject Lock(Guid id) => _locks.TryGetValue(id, out var l) ? l : null;
        public JsonObject Gateway(Guid id) => _gateways.TryGetValue(id, out var g) ? g : null;

        private void MapStandIn()
        {
            _app.MapGet("/standin/sites", () => Results.Json(Sites));
            _app.MapPost("/standin/sites/{id:guid}/gateways", async (Guid id, HttpRequest request) =>
                _sites.ContainsKey(id) ? Results.Json(await AddGatewayAsync(id, (string)(await BodyAsync(request))["Mac"])) : Results.NotFound());
            _app.MapPost("/standin/gateways/{id:guid}/locks", (Guid id) => _gateways.ContainsKey(id) ? Results.Json(AddLock(id)) : Results.NotFound());
            _app.MapGet("/standin/locks/{id:guid}", (Guid id) => Lock(id) is { } l ? Results.Json(l) : Results.NotFound());
            _app.MapPost("/standin/locks/{id:guid}/audit", async (Guid id, HttpRequest request) =>
            {
                if (Lock(id) is not { } l) return Results.NotFound();
                await PublishAsync($"Gateway/{(Guid)l["Gateway_ID"]!}/Lock/{id}/Event/Audit", await BodyAsync(request));
                return Results.Ok();
            });
        }

        public async ValueTask DisposeAsync()
        {
            try { await _mqtt.DisconnectAsync(); } catch (Exception) { }
            _mqtt.Dispose();
            await _app.DisposeAsync();
        }
    }
}
