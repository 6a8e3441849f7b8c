/*
 * Stands in for the vendor's on-site recording server (NVR) as the web server's RecordingHub (055) expects it: it
 * connects over SignalR, registers with its RSA public key (NewServer), is authorized by the hub (Authorize: its id,
 * the hub's public key and its secret encrypted with its own key, through PKICrypto), logs in with the secret
 * encrypted with the hub's key, reports its status and its cameras (one video source each, NewCamera), answers the
 * hub's requests by their request id (Response): a snapshot it makes (a PNG of the camera's own colour, with the
 * time asked for in its log) and the configuration it keeps (AddOrUpdateConfig, DeleteConfig, SendLatestConfig).
 * No cameras, streams or recordings stand behind it.
 */
using System.Collections.Concurrent;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Cameras.Abstract.Enums;
using ProtectorNet.Cameras.Common.Enums;
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.Cameras.Recording;
using ProtectorNet.Cameras.Recording.SignalR;
using ProtectorNet.Db.VMS;
using ProtectorNet.Security;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.Stubs.HikvisionStandIn;

namespace ProtectorNet.Stubs.RecordingServerStandIn
{
    public sealed class StandInRecordingServer : IAsyncDisposable
    {
        /// <summary>Software 1.0.0, OEM partner VPI (3, the vendor builds') in the high 16 bits, hub API version 1.</summary>
        public const string Version = "1.0.0-196609";

        private readonly HubConnection _hub;
        private readonly PKICrypto _keys = new();
        private readonly string[] _cameras;
        private string? _secret;

        public int Id { get; private set; }
        /// <summary>The hub's public key, as Authorize gave it.</summary>
        public string? HubKey { get; private set; }
        public bool LoggedIn { get; private set; }
        /// <summary>Camera id (the web server's) to the name it was reported under.</summary>
        public ConcurrentDictionary<int, string> Cameras { get; } = new();
        /// <summary>The configuration the hub sent, by type and id (its JSON).</summary>
        public ConcurrentDictionary<(string Type, int Id), string> Config { get; } = new();
        public Action<string> Log { get; set; } = _ => { };

        public StandInRecordingServer(string hubUrl, string keyFile, params string[] cameras) : this(hubUrl, keyFile, null, cameras) { }

        /// <summary>With a handler (a test server's), over long polling through it.</summary>
        public StandInRecordingServer(string hubUrl, string keyFile, Func<HttpMessageHandler>? handler, params string[] cameras)
        {
            _keys.GenerateOrLoad(keyFile);
            _cameras = cameras;
            _hub = new HubConnectionBuilder().WithUrl(hubUrl, options =>
            {
                if (handler == null) return;
                options.Transports = Microsoft.AspNetCore.Http.Connections.HttpTransportType.LongPolling;
                options.HttpMessageHandlerFactory = _ => handler();
            }).Build();
            _hub.On<int, string, string>("Authorize", (id, hubKey, secretCipher) => Task.Run(() => Authorized(id, hubKey, secretCipher)));
            _hub.On<Guid, int, int, string, AnalyticsType>("RetrieveSnapshot", (request, camera, profile, time, _) =>
                Respond(request, Snapshot(camera, time)));
            _hub.On<string, Guid, string>("AddOrUpdateConfig", (type, configId, content) => Task.Run(() => Configured(type, configId, content)));
            _hub.On<string, Guid, int>("DeleteConfig", (type, configId, id) => Config.TryRemove((type, id), out _));
        }

        /// <summary>Connects and registers; true when the hub took the registration.</summary>
        public async Task<bool> Start()
        {
            await _hub.StartAsync();
            return await _hub.InvokeAsync<bool>("NewServer", Version, _keys.EncodePublicKey(), _cameras.Length, 0);
        }

        /// <summary>Logs in as that server with a secret of its own choosing, encrypted with the hub's key.</summary>
        public Task<bool> LoginWith(int id, string secret, string hubKey) =>
            _hub.InvokeAsync<bool>("Login", Version, id, _keys.Encrypt(hubKey, secret));

        private async Task Authorized(int id, string hubKey, string secretCipher)
        {
            (Id, HubKey, _secret) = (id, hubKey, _keys.Decrypt(secretCipher));
            LoggedIn = await _hub.InvokeAsync<bool>("Login", Version, Id, _keys.Encrypt(HubKey, _secret));
            Log($"authorized as {Id}; login {(LoggedIn ? "accepted" : "refused")}");
            if (!LoggedIn) return;
            await _hub.InvokeAsync("Status", new RecordingStatus
            {
                Category = StatusEntityCategory.CameraIntegrator, Id = Id, LastUpdated = DateTime.UtcNow,
                State = new() { ["Connection"] = "ONLINE" }
            });
            for (var i = 0; i < _cameras.Length; i++)
            {
                var now = DateTime.UtcNow;
                var camera = new CameraConfiguration
                {
                    Name = _cameras[i], IpAddress = $"127.0.0.{i + 10}", Username = "admin", Password = "admin",
                    SerialNumber = $"SN{i + 1:D4}", LastUpdated = now,
                    VideoSources = [new CameraVideoSource { Token = $"source{i + 1}", ResolutionWidth = 16, ResolutionHeight = 16, Framerate = 25, LastUpdated = now }]
                };
                var info = new CameraInformation
                {
                    Manufacturer = "Stand-in", Model = "Camera", SerialNumber = camera.SerialNumber, FirmwareVersion = "1.0",
                    Capabilities = new CameraCapabilities { VideoSources = 1 }
                };
                var added = await _hub.InvokeAsync<NewCameraResponse?>("NewCamera", camera, info);
                if (added == null) continue;
                Cameras[added.Id] = _cameras[i];
                await _hub.InvokeAsync("Status", new RecordingStatus
                {
                    Category = StatusEntityCategory.Camera, ParentId = Id, Id = added.Id, LastUpdated = now,
                    State = new() { ["Connection"] = "ONLINE" }
                });
                Log($"camera {_cameras[i]} reported as {added.Id}");
            }
            await _hub.InvokeAsync("SendLatestConfig", Config.Keys.GroupBy(e => Enum.Parse<ConfigType>(e.Type))
                .ToDictionary(e => e.Key, e => e.ToDictionary(f => f.Id, _ => DateTime.MinValue)));
        }

        private SnapshotResponse Snapshot(int camera, string time)
        {
            if (!Cameras.TryGetValue(camera, out var name))
                return new SnapshotResponse { Error = $"Camera {camera} not found" };
            var index = Array.IndexOf(_cameras, name);
            Log($"snapshot of {name} at {(time == "" ? "now" : time)}");
            return new SnapshotResponse { Result = CommandResult.Success, Snapshot = Convert.ToBase64String(Png(index)) };
        }

        /// <summary>The picture of the camera at that index: 16 by 16 pixels of its own colour.</summary>
        public static byte[] Png(int index) => StandInRecorder.Png(16, 16, (byte)(index * 70), 90, (byte)(255 - index * 60));

        private async Task Configured(string type, Guid configId, string content)
        {
            var id = (int?)Newtonsoft.Json.Linq.JObject.Parse(content)["Id"] ?? 0;
            Config[(type, id)] = content;
            Log($"configuration {type} {id} kept");
            if (type == nameof(ConfigType.Camera))
                await _hub.InvokeAsync("ConfigSuccess", id, configId, content);
        }

        private Task Respond(Guid request, object reply) => _hub.InvokeAsync("Response", request, JsonConvert.SerializeObject(reply));

        public ValueTask DisposeAsync() => _hub.DisposeAsync();
    }
}
