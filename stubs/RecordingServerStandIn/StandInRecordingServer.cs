/*
 * Stands in for the vendor's on-site recording server (NVR) as the web server's RecordingHub (055) expects it: it
 * connects over SignalR, registers with its RSA public key (NewServer), is authorized by the hub (Authorize: its id,
 * the hub's public key and its secret encrypted with its own key, through PKICrypto), logs in with the secret
 * encrypted with the hub's key, reports its status and its cameras (one video source and one PTZ profile each, NewCamera), answers the
 * hub's requests by their request id (Response): a snapshot it makes (a PNG of the camera's own colour, with the
 * time asked for in its log) and the configuration it keeps (AddOrUpdateConfig, DeleteConfig, SendLatestConfig).
 * Recordings: a triggered recording (TriggerRecording) is kept as a range from the pre-buffer before now to the
 * post-buffer after it, and its frame is written as a file under the first enabled storage folder it was configured
 * with (<path>/<camera id>/<range id>.png); GetRecordingRanges lists a camera's ranges, GetStorageDrives the drive of
 * this machine that holds the temporary folder, GetStorageStatus each kept storage's drive space and the files and
 * recorded seconds per camera in its folder, ResyncStorageDatabase counts a storage's files again, and ExportVideo
 * uploads the frames of the ranges in the span asked for to the web server's /api/Cameras/Upload.
 * PTZ: each camera keeps its pan, tilt and zoom; ContinuousMove moves it at the speed given until StopPTZ, AddPreset
 * keeps the position under a new token, UpdatePreset renames it, RemovePreset drops it, GotoPreset moves back to it;
 * RebootCamera, FactoryResetCamera and ResyncCamera are logged and answered.
 * Streams: StartLiveStream and StartPlaybackStream answer the browser's offer with an SDP answer (one sendonly media
 * section per section of the offer) and one host ICE candidate through the hub (WebRTCOffer, WebRTCICECandidate);
 * a playback at a time no range holds answers StreamError; later candidates, offers, speed changes and the close are
 * kept per session. SendEvent reports a camera's event (Event: state, value, camera id, message), as the console's
 * EVENT lines ask. No camera, video or media transport stands behind it.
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
using ProtectorNet.Db;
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
        private readonly string _hubUrl;
        private readonly Func<HttpMessageHandler>? _handler;
        private string? _secret;
        private int _lastRangeId;

        public int Id { get; private set; }
        /// <summary>The hub's public key, as Authorize gave it.</summary>
        public string? HubKey { get; private set; }
        public bool LoggedIn { get; private set; }
        /// <summary>Camera id (the web server's) to the name it was reported under.</summary>
        public ConcurrentDictionary<int, string> Cameras { get; } = new();
        /// <summary>The configuration the hub sent, by type and id (its JSON).</summary>
        public ConcurrentDictionary<(string Type, int Id), string> Config { get; } = new();
        public Action<string> Log { get; set; } = _ => { };
        /// <summary>The recorded ranges, by camera id.</summary>
        public ConcurrentDictionary<int, List<RecordingRange>> Recordings { get; } = new();
        /// <summary>Each camera's pan, tilt and zoom, and its presets by token (name and position).</summary>
        public ConcurrentDictionary<int, (float X, float Y, float Z)> Positions { get; } = new();
        public ConcurrentDictionary<(int Camera, string Token), (string Name, (float X, float Y, float Z) Position)> Presets { get; } = new();
        private readonly ConcurrentDictionary<int, (float X, float Y, float Z, DateTime Since)> _moves = new();
        private int _lastPreset;

        /// <summary>The open stream sessions, by session id.</summary>
        public ConcurrentDictionary<Guid, StreamSession> Streams { get; } = new();

        /// <summary>A stream session as the browser opened it through the hub, with what was signalled since.</summary>
        public class StreamSession
        {
            public int CameraId { get; set; }
            public DateTime? PlaybackTime { get; set; }
            public int Speed { get; set; } = 1;
            public string Offer { get; set; } = "";
            public string Answer { get; set; } = "";
            public List<string> Candidates { get; } = new();
        }

        public StandInRecordingServer(string hubUrl, string keyFile, params string[] cameras) : this(hubUrl, keyFile, null, cameras) { }

        /// <summary>With a handler (a test server's), over long polling through it.</summary>
        public StandInRecordingServer(string hubUrl, string keyFile, Func<HttpMessageHandler>? handler, params string[] cameras)
        {
            _keys.GenerateOrLoad(keyFile);
            _cameras = cameras;
            (_hubUrl, _handler) = (hubUrl, handler);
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
            _hub.On<Guid, int, int, int, int>("TriggerRecording", (request, camera, profile, pre, post) =>
                Respond(request, Trigger(camera, pre, post)));
            _hub.On<Guid, int, int, float, float, float>("ContinuousMove", (request, camera, _, x, y, z) =>
            {
                Stop(camera);
                _moves[camera] = (x, y, z, DateTime.UtcNow);
                return Respond(request, Done($"camera {camera} moving {x} {y} {z}"));
            });
            _hub.On<Guid, int, int>("StopPTZ", (request, camera, _) => Respond(request, Done($"camera {camera} stopped at {Stop(camera)}")));
            _hub.On<Guid, int, int, string>("AddPreset", (request, camera, _, name) =>
            {
                var token = $"preset{Interlocked.Increment(ref _lastPreset)}";
                Presets[(camera, token)] = (name, Stop(camera));
                return Respond(request, new RecordingServerResult { Result = CommandResult.Success, Id = token, Message = $"preset {name} at {Presets[(camera, token)].Position}" });
            });
            _hub.On<Guid, int, int, string, string>("UpdatePreset", (request, camera, _, token, name) =>
            {
                if (Presets.TryGetValue((camera, token), out var preset)) Presets[(camera, token)] = (name, preset.Position);
                return Respond(request, Done($"preset {token} of camera {camera} named {name}"));
            });
            _hub.On<Guid, int, int, string>("RemovePreset", (request, camera, _, token) =>
                Respond(request, Done(Presets.TryRemove((camera, token), out var _) ? $"preset {token} of camera {camera} removed" : $"no preset {token}")));
            _hub.On<Guid, int, int, string>("GotoPreset", (request, camera, _, token) =>
            {
                Stop(camera);
                if (Presets.TryGetValue((camera, token), out var preset)) Positions[camera] = preset.Position;
                return Respond(request, Done($"camera {camera} at {Positions.GetValueOrDefault(camera)}"));
            });
            _hub.On<Guid, int>("RebootCamera", (request, camera) => Respond(request, Done($"camera {camera} rebooted")));
            _hub.On<Guid, int, bool>("FactoryResetCamera", (request, camera, hard) => Respond(request, Done($"camera {camera} reset{(hard ? " (hard)" : "")}")));
            _hub.On<Guid, int>("ResyncCamera", (request, camera) => Respond(request, Done($"camera {camera} resynced")));
            _hub.On<Guid, int, int, string>("GetRecordingRanges", (request, camera, profile, _) =>
                Respond(request, Recordings.GetValueOrDefault(camera, [])));
            _hub.On<Guid>("GetStorageDrives", request => Respond(request, new[] { Drive(Path.GetTempPath()) }));
            _hub.On<Guid>("GetStorageStatus", request => Respond(request, Storages().Select(e => Stats(e.Id, e.Path)).ToList()));
            _hub.On<Guid, int>("ResyncStorageDatabase", (request, storage) =>
            {
                var found = Storages().FirstOrDefault(e => e.Id == storage);
                Log($"storage {storage} resynced: {(found.Path == null ? 0 : Stats(found.Id, found.Path).Recordings!.Sum(e => e.Size))} bytes");
                return _hub.InvokeAsync("Response", request, "");
            });
            _hub.On<Guid, int, int, Guid, DateTime, DateTime, bool>("ExportVideo", (request, camera, profile, transfer, start, stop, _) =>
                Export(request, camera, transfer, start, stop));
            _hub.On<Guid, int, int, WebRTCProtocol, string>("StartLiveStream", (session, camera, _, _, offer) =>
                Open(session, camera, null, offer));
            _hub.On<Guid, int, int, WebRTCProtocol, DateTime, string, string>("StartPlaybackStream", (session, camera, _, _, time, offer, _) =>
                Open(session, camera, time, offer));
            _hub.On<Guid, string>("WebRTCICECandidate", (session, candidate) => Streams.GetValueOrDefault(session)?.Candidates.Add(candidate));
            _hub.On<Guid, string>("WebRTCOffer", (session, offer) =>
                Streams.TryGetValue(session, out var stream) ? Answer(session, stream, offer) : Task.CompletedTask);
            _hub.On<Guid, int>("ChangePlaybackSpeed", (session, speed) =>
            {
                if (Streams.TryGetValue(session, out var stream)) stream.Speed = speed;
                Log($"stream {session} at speed {speed}");
            });
            _hub.On<Guid>("ClosePeerConnection", session => Log(Streams.TryRemove(session, out _) ? $"stream {session} closed" : $"no stream {session}"));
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
                    VideoSources = [new CameraVideoSource { Token = $"source{i + 1}", ResolutionWidth = 16, ResolutionHeight = 16, Framerate = 25, LastUpdated = now }],
                    Profiles = [new CameraProfile { Name = "Main", Token = $"profile{i + 1}", VideoSourceToken = $"source{i + 1}", PTZToken = $"ptz{i + 1}", Enable = true, CreatedOn = now, LastUpdated = now }]
                };
                var info = new CameraInformation
                {
                    Manufacturer = "Stand-in", Model = "Camera", SerialNumber = camera.SerialNumber, FirmwareVersion = "1.0",
                    Capabilities = new CameraCapabilities { VideoSources = 1, PanTilt = true, Zoom = true, PresetLimit = 8 }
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

        /// <summary>A triggered recording: kept as a range, its frame written to the first enabled storage.</summary>
        private RecordingServerResult Trigger(int camera, int pre, int post)
        {
            if (!Cameras.TryGetValue(camera, out var name))
                return new RecordingServerResult { Message = $"Camera {camera} not found" };
            var now = DateTime.UtcNow;
            var range = new RecordingRange
            {
                Id = Interlocked.Increment(ref _lastRangeId), StartTime = now.AddSeconds(-pre),
                StopTime = now.AddSeconds(post), Reason = "Triggered"
            };
            Recordings.GetOrAdd(camera, _ => []).Add(range);
            var storage = Storages().FirstOrDefault(e => !e.Disabled);
            if (storage.Path != null)
            {
                Directory.CreateDirectory(Path.Combine(storage.Path, $"{camera}"));
                File.WriteAllBytes(Path.Combine(storage.Path, $"{camera}", $"{range.Id}.png"), Png(Array.IndexOf(_cameras, name)));
            }
            Log($"recording {range.Id} of {name} from {range.StartTime:HH:mm:ss} to {range.StopTime:HH:mm:ss} in {storage.Path ?? "no storage"}");
            return new RecordingServerResult { Result = CommandResult.Success, Id = $"{range.Id}" };
        }

        /// <summary>Ends a camera's move: its position moved by the speed for the seconds it ran; the position.</summary>
        private (float X, float Y, float Z) Stop(int camera)
        {
            var at = Positions.GetValueOrDefault(camera);
            if (_moves.TryRemove(camera, out var move))
            {
                var seconds = (float)(DateTime.UtcNow - move.Since).TotalSeconds;
                at = Positions[camera] = (at.X + move.X * seconds, at.Y + move.Y * seconds, at.Z + move.Z * seconds);
            }
            return at;
        }

        private RecordingServerResult Done(string what)
        {
            Log(what);
            return new RecordingServerResult { Result = CommandResult.Success, Message = what };
        }

        /// <summary>The storage folders the hub configured (Storage), with their ids.</summary>
        private IEnumerable<(int Id, string Path, bool Disabled)> Storages() => Config
            .Where(e => e.Key.Type == nameof(ConfigType.Storage)).OrderBy(e => e.Key.Id)
            .Select(e => Newtonsoft.Json.Linq.JObject.Parse(e.Value))
            .Select(e => ((int)e["Id"]!, (string)e["Path"]!, (bool?)e["Disabled"] ?? false));

        /// <summary>The drive of this machine that holds the path, as one disk with one partition.</summary>
        private static DiskInformation Drive(string path)
        {
            var drive = new DriveInfo(path);
            return new DiskInformation
            {
                Model = drive.DriveFormat, TotalSize = drive.TotalSize, AllocatedSize = drive.TotalSize - drive.TotalFreeSpace,
                Partitions = [new PartitionInformation
                {
                    Path = drive.RootDirectory.FullName, TotalSize = drive.TotalSize, FreeSpace = drive.TotalFreeSpace,
                    AvailableBytes = drive.AvailableFreeSpace
                }]
            };
        }

        /// <summary>A storage folder's drive space, and per camera folder in it the bytes kept and the seconds recorded.</summary>
        private StorageStats Stats(int id, string path)
        {
            var drive = new DriveInfo(Directory.Exists(path) ? path : Path.GetTempPath());
            var folders = Directory.Exists(path) ? new DirectoryInfo(path).GetDirectories() : [];
            return new StorageStats
            {
                Id = id, FreeSpace = drive.AvailableFreeSpace, TotalSpace = drive.TotalSize,
                Recordings = folders.Where(e => int.TryParse(e.Name, out _)).Select(e =>
                {
                    var camera = int.Parse(e.Name);
                    var files = e.GetFiles("*.png").Select(f => Path.GetFileNameWithoutExtension(f.Name)).ToHashSet();
                    var ranges = Recordings.GetValueOrDefault(camera, []).Where(f => files.Contains($"{f.Id}")).ToList();
                    return new RecordingStats
                    {
                        CameraId = camera, Size = e.GetFiles().Sum(f => f.Length), Active = ranges.Any(f => f.StopTime > DateTime.UtcNow),
                        Duration = (long)ranges.Sum(f => (f.StopTime - f.StartTime).TotalSeconds)
                    };
                }).ToList()
            };
        }

        /// <summary>Answers the export, then uploads the frames of the ranges in the span to the web server, as a file.</summary>
        private async Task Export(Guid request, int camera, Guid transfer, DateTime start, DateTime stop)
        {
            var ranges = Recordings.GetValueOrDefault(camera, []).Where(e => e.StartTime < stop && e.StopTime > start).ToList();
            await Respond(request, new RecordingServerResult { Result = CommandResult.Success, Message = $"{ranges.Count} recordings" });
            var frames = ranges.SelectMany(_ => Png(Array.IndexOf(_cameras, Cameras.GetValueOrDefault(camera)))).ToArray();
            using var http = _handler == null ? new HttpClient() : new HttpClient(_handler());
            using var form = new MultipartFormDataContent { { new ByteArrayContent(frames), "file", $"{camera}-{start:yyyyMMddHHmmss}.mp4" } };
            var uploaded = await http.PostAsync(new Uri(new Uri(_hubUrl), $"/api/Cameras/Upload?TransferId={transfer}&CameraId={camera}"), form);
            Log($"export of {ranges.Count} recordings of camera {camera} uploaded: {(int)uploaded.StatusCode}");
        }

        /// <summary>A stream the browser opened: a playback needs a range at its time, else the hub is told the error.</summary>
        private async Task Open(Guid session, int camera, DateTime? time, string offer)
        {
            if (time != null && !Recordings.GetValueOrDefault(camera, []).Any(e => e.StartTime <= time && e.StopTime >= time))
            {
                await _hub.InvokeAsync("StreamError", session, camera, StreamErrorType.CameraNotActive, $"No recording at {time:yyyy-MM-dd HH:mm:ss}");
                return;
            }
            var stream = Streams[session] = new StreamSession { CameraId = camera, PlaybackTime = time };
            await Answer(session, stream, offer);
            await _hub.InvokeAsync("WebRTCICECandidate", session, $"candidate:1 1 udp 2130706431 127.0.0.1 {40000 + camera} typ host");
            Log($"{(time == null ? "live" : "playback")} stream {session} of camera {camera} answered");
        }

        /// <summary>Answers an offer: the SDP with each media section of the offer, sent only from here.</summary>
        private Task Answer(Guid session, StreamSession stream, string offer)
        {
            var lines = offer.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            var answer = new List<string> { "v=0", $"o=- {session.GetHashCode() & int.MaxValue} 2 IN IP4 127.0.0.1", "s=-", "t=0 0" };
            foreach (var line in lines)
                if (line.StartsWith("m=")) answer.AddRange([line, "c=IN IP4 127.0.0.1", "a=sendonly"]);
                else if (line.StartsWith("a=mid:")) answer.Add(line);
            (stream.Offer, stream.Answer) = (offer, string.Join("\r\n", answer) + "\r\n");
            return _hub.InvokeAsync("WebRTCOffer", session, stream.Answer);
        }

        private async Task Configured(string type, Guid configId, string content)
        {
            var json = Newtonsoft.Json.Linq.JObject.Parse(content);
            var id = (int?)json["Id"] ?? 0;
            Config[(type, id)] = content;
            if (type == nameof(ConfigType.Camera) && json["Name"] != null)
                Cameras.TryAdd(id, (string)json["Name"]!);
            Log($"configuration {type} {id} kept");
            if (type == nameof(ConfigType.Camera))
                await _hub.InvokeAsync("ConfigSuccess", id, configId, content);
        }

        /// <summary>Reports an event as the server does when a camera's state changes (Event): its state, value and message.</summary>
        public Task SendEvent(string stateId, string stateVal, int? camera, string? message = null) => _hub.InvokeAsync("Event",
            new RecordingEvent { Timestamp = DateTime.UtcNow, CameraId = camera, StateId = stateId, StateVal = stateVal, Message = message });

        private Task Respond(Guid request, object reply) => _hub.InvokeAsync("Response", request, JsonConvert.SerializeObject(reply));

        public ValueTask DisposeAsync() => _hub.DisposeAsync();
    }
}
