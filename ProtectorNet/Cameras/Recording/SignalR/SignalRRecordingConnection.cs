/*
 * Speaks to one connected recording server through its SignalR client proxy. Plain commands such
 * as stream setup, ICE candidates, config changes and intercom hangup or reboot are sent as-is,
 * and nothing comes back. Request and reply commands go through Send. Send tags each call with a
 * new Guid as the first argument, parks a TaskCompletionSource under that id, and waits until
 * OnResponse completes it with the reply text or a timer runs out. Most calls wait Timeout (10 s
 * by default). Camera resync, intercom search, call preview and answer, connection checks and test
 * peer connections wait ExtendedTimeout (45 s by default). Replies are parsed as JSON unless the
 * wanted type is string, and an expired or aborted wait yields default(T).
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.Cameras.Common.Enums;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using ProtectorNet.Cameras.Abstract.Enums;
using ProtectorNet.Cameras.Abstract.Recording;
using Newtonsoft.Json;
using ProtectorNet.Cameras.Common;
using ProtectorNet.Cameras.Common.Intercoms;

namespace ProtectorNet.Cameras.Recording.SignalR
{
    public class SignalRRecordingConnection : IRecordingConnection
    {
        private readonly ILogger<SignalRRecordingConnection> _logger;
        private readonly IClientProxy _clientProxy;
        /// <summary>
        /// Pending waiters keyed by request id. An entry leaves this map either through OnResponse
        /// or when Send gives up. It is a concurrent map because replies arrive on other calls than
        /// the one that is waiting.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, TaskCompletionSource<string>> _requests = new ConcurrentDictionary<Guid, TaskCompletionSource<string>>();
        /// <summary>
        /// The connection's abort token, which is linked into every wait timer so that a dropped
        /// connection ends pending waits at once instead of after the full timeout.
        /// </summary>
        private readonly CancellationToken _ct;
        private readonly HubCallerContext _context;

        public string ConnectionId { get; set; }
        /// <summary>
        /// Null when the hub context has no HTTP context behind it.
        /// </summary>
        public int? LocalPort => _context.GetHttpContext()?.Connection.LocalPort;
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(10);
        public TimeSpan ExtendedTimeout { get; set; } = TimeSpan.FromSeconds(45);

        public SignalRRecordingConnection(ILogger<SignalRRecordingConnection> logger, string connectionId, IClientProxy clientProxy, HubCallerContext context)
        {
            _logger = logger;
            _clientProxy = clientProxy; 
            _ct = context.ConnectionAborted;
            _context = context;
            ConnectionId = connectionId;
        }

        public async Task Authorize(int newId, string publicKey, string secretCipher)
        {
            await _clientProxy.SendAsync("Authorize", newId, publicKey, secretCipher);
        }

        public void CloseConnection()
        {
            _context.Abort();
        }

        /// <summary>
        /// Must be called with the id that Send put first in the outgoing arguments. Ids that are
        /// unknown, already answered or already timed out are ignored, and TryRemove lets only one
        /// reply claim a waiter.
        /// </summary>
        public void OnResponse(Guid requestId, string response)
        {
            if (!_requests.TryRemove(requestId, out TaskCompletionSource<string> tcs))
                return;

            // TrySetResult resumes the awaiting Send with the raw reply text, and it does not
            // throw if the task is somehow already done.
            tcs.TrySetResult(response);
        }

        public async Task StartLiveStream(Guid sessionId, int cameraId, int profileId, WebRTCProtocol protocol, string offer)
        {
            _logger.LogDebug("StartLiveStream SessionId={0}, CameraId={1}, ProfileId={2}, Protocol={3}", sessionId, cameraId, profileId, protocol);
            await _clientProxy.SendAsync("StartLiveStream", sessionId, cameraId, profileId, protocol, offer);
        }

        public async Task StartPlaybackStream(Guid sessionId, int cameraId, int profileId, WebRTCProtocol protocol, DateTime time, string offer, string motionRegions = "")
        {
            _logger.LogDebug("StartPlayback SessionId={0}, CameraId={1}, ProfileId={2}, Time={3}, Protocol={4}, Regions={5}", sessionId, cameraId, profileId, time, protocol, motionRegions);
            await _clientProxy.SendAsync("StartPlaybackStream", sessionId, cameraId, profileId, protocol, time, offer, motionRegions);
        }

        public async Task ClosePeerConnection(Guid sessionId)
        {
            _logger.LogDebug("ClosePeerConnection SessionId={0}", sessionId);
            await _clientProxy.SendAsync("ClosePeerConnection", sessionId);
        }

        public async Task SendICECandidate(Guid sessionId, string candidate)
        {
            _logger.LogDebug("WebRTCICECandidate SessionId={0}", sessionId);
            await _clientProxy.SendAsync("WebRTCICECandidate", sessionId, candidate);
        }

        public async Task SendWebRTCOffer(Guid sessionId, string offer)
        {
            _logger.LogDebug("WebRTCOffer SessionId={0}", sessionId);
            await _clientProxy.SendAsync("WebRTCOffer", sessionId, offer);
        }

        public async Task ChangePlaybackSpeed(Guid sessionId, int cameraId, int speed)
        {
            _logger.LogDebug("ChangePlaybackSpeed SessionId={0} Speed={1}", sessionId, speed);
            await _clientProxy.SendAsync("ChangePlaybackSpeed", sessionId, speed);
        }

        public async Task AddOrUpdateConfig(ConfigType type, Guid configId, string content)
        {
            _logger.LogDebug("AddOrUpdateConfig Type={0} ConfigId={1}", type, configId);
            // The config type goes over the wire as its enum member name, not as its number.
            await _clientProxy.SendAsync("AddOrUpdateConfig", type.ToString(), configId, content);
        }

        public async Task DeleteConfig(ConfigType type, Guid configId, int id)
        {
            _logger.LogDebug("DeleteConfig Type={0} ConfigId={1} Id={2}", type, configId, id);
            await _clientProxy.SendAsync("DeleteConfig", type.ToString(), configId, id);
        }

        public async Task<RecordingServerResult> GotoPreset(int cameraId, int profileId, string presetToken)
        {
            return await SendDefault<RecordingServerResult>("GotoPreset", cameraId, profileId, presetToken);
        }

        public async Task<RecordingServerResult> AddPreset(int cameraId, int profileId, string name)
        {
            return await SendDefault<RecordingServerResult>("AddPreset", cameraId, profileId, name);
        }

        public async Task<RecordingServerResult> UpdatePreset(int cameraId, int profileId, string presetToken, string presetName)
        {
            return await SendDefault<RecordingServerResult>("UpdatePreset", cameraId, profileId, presetToken, presetName);
        }

        public async Task<RecordingServerResult> RemovePreset(int cameraId, int profileId, string presetToken)
        {
            return await SendDefault<RecordingServerResult>("RemovePreset", cameraId, profileId, presetToken);
        }

        public async Task<RecordingServerResult> ContinuousMove(int cameraId, int profileId, float x, float y, float z)
        {
            return await SendDefault<RecordingServerResult>("ContinuousMove", cameraId, profileId, x, y, z);
        }

        public async Task<RecordingServerResult> StopPTZ(int cameraId, int profileId)
        {
            return await SendDefault<RecordingServerResult>("StopPTZ", cameraId, profileId);
        }

        public async Task<RecordingServerResult> TriggerRecording(int cameraId, int profileId, int preLength, int postLength)
        {
            return await SendDefault<RecordingServerResult>("TriggerRecording", cameraId, profileId, preLength, postLength);
        }

        public async Task<List<RecordingRange>> GetRecordingRanges(int cameraId, int profileId, string motionRegion = "")
        {
            return await SendDefault<List<RecordingRange>>("GetRecordingRanges", cameraId, profileId, motionRegion);
        }

        public async Task<List<StorageStats>> GetStorageStats()
        {
            return await SendDefault<List<StorageStats>>("GetStorageStatus");
        }

        public async Task<List<DiskInformation>> GetStorageDrives()
        {
            return await SendDefault<List<DiskInformation>>("GetStorageDrives");
        }

        public async Task<SnapshotResponse> RetrieveSnapshot(int cameraId, int profileId, DateTime? time, AnalyticsType type)
        {
            // The time is sent without fractional seconds or zone and with a 24-hour clock. A null
            // time formats to an empty string.
            return await SendDefault<SnapshotResponse>("RetrieveSnapshot", cameraId, profileId, $"{time:yyyy-MM-dd'T'HH:mm:ss}" ?? "", type);
        }

        public async Task<RecordingServerResult> ExportVideo(int cameraId, int profileId, Guid transferId, DateTime startTime, DateTime stopTime, bool includeTimestamp)
        {
            return await SendDefault<RecordingServerResult>("ExportVideo", cameraId, profileId, transferId, startTime, stopTime, includeTimestamp);
        }

        public async Task DiscoverCameras()
        {
            // Still waits up to Timeout for a reply, but the reply text is thrown away, so the
            // caller only learns that the wait ended.
            await SendDefault<string>("DiscoverCameras");
        }

        public async Task<RecordingServerResult> RebootCamera(int cameraId)
        {
            return await SendDefault<RecordingServerResult>("RebootCamera", cameraId);
        }

        public async Task<RecordingServerResult> FactoryResetCamera(int cameraId, bool hardReset)
        {
            return await SendDefault<RecordingServerResult>("FactoryResetCamera", cameraId, hardReset);
        }

        public async Task<RecordingServerResult> ResyncCamera(int cameraId)
        {
            return await SendWithTimeout<RecordingServerResult>("ResyncCamera", ExtendedTimeout, cameraId);
        }

        public async Task ResyncStorage(int storageId)
        {
            await SendDefault<string>("ResyncStorageDatabase", storageId);
        }

        public async Task<IntercomSearchResponse> SearchIntercoms(IntercomSearchRequest request)
        {
            return await SendWithTimeout<IntercomSearchResponse>("SearchIntercoms", ExtendedTimeout, request);
        }

        public async Task<string> PreviewCall(AnswerCallRequest request)
        {
            return await SendWithTimeout<string>("PreviewCall", ExtendedTimeout, request);
        }

        public async Task<string> AnswerCall(AnswerCallRequest request)
        {
            return await SendWithTimeout<string>("AnswerCall", ExtendedTimeout, request);
        }

        public async Task HangupCall(Guid callId)
        {
            // Sent without a request id, so this returns once the message is sent and no reply is
            // awaited.
            await _clientProxy.SendAsync("HangupCall", callId);
        }

        public async Task RebootIntercom(int intercomId)
        {
            await _clientProxy.SendAsync("RebootIntercom", intercomId);
        }

        public async Task FactoryResetIntercom(int intercomId)
        {
            await _clientProxy.SendAsync("FactoryResetIntercom", intercomId);
        }

        public async Task<SnapshotResponse> RetrieveCallSnapshot(Guid callId)
        {
            return await SendDefault<SnapshotResponse>("GetCallSnapshot", callId);
        }

        public async Task<IntercomCheckResult> CheckIntercomConnection(int intercomId, string step)
        {
            return await SendWithTimeout<IntercomCheckResult>("CheckIntercomConnection", ExtendedTimeout, intercomId, step);
        }

        public async Task<TestPeerConnectionResponse> StartTestPeerConnection(Guid sessionId, string offer)
        {
            return await SendWithTimeout<TestPeerConnectionResponse>("StartTestPeerConnection", ExtendedTimeout, sessionId, offer);
        }

        /// <summary>
        /// Uses the connection-wide Timeout, which can be changed per instance through the
        /// property.
        /// </summary>
        private async Task<T> SendDefault<T>(string method, params object[] args)
        {
            return await Send<T>(method, Timeout, args);
        }

        private async Task<T> SendWithTimeout<T>(string method, TimeSpan timeout, params object[] args)
        {
            return await Send<T>(method, timeout, args);
        }

        private async Task<T> Send<T>(string method, TimeSpan timeout, params object[] args)
        {
            // The waiter is registered before the message goes out, so even an immediate reply
            // finds it in the map.
            Guid requestId = Guid.NewGuid();
            var tcs = new TaskCompletionSource<string>();
            // TryAdd only fails on a duplicate Guid, and then nothing is sent and default(T) is
            // returned.
            if (!_requests.TryAdd(requestId, tcs))
                return default;

            // The request id becomes the first argument, so GotoPreset(5, 2, "p1") is sent as (id,
            // 5, 2, "p1"). The recorder is expected to echo that id back in its reply.
            try
            {
                await _clientProxy.SendCoreAsync(method, args.Prepend(requestId).ToArray(), default);
            }
            catch
            {
                _requests.TryRemove(requestId, out _);
                throw;
            }
            _logger.LogDebug("Sending {0} {1}({2})", requestId, method, string.Join(", ", args.Select(x => x.ToString())));
            // This source is cancelled when the connection aborts or when a reply wins the race.
            // Either way the delay ends early.
            CancellationTokenSource timerToken = CancellationTokenSource.CreateLinkedTokenSource(_ct);
            // The continuation has no options, so it runs whether the delay expired or was
            // cancelled, and it always yields default(T). The expiry warning is logged only when
            // no cancellation happened, for example "expired after 10000ms" for the default
            // timeout.
            Task<T> timer = Task.Delay(timeout, timerToken.Token)
                .ContinueWith(_ =>
                {
                    if (!timerToken.IsCancellationRequested) _logger.LogWarning("Waiter for {method} expired after {timeout}ms", method, timeout.TotalMilliseconds);
                    timerToken.Dispose();
                    return default(T);
                });
            // Whichever finishes first decides the outcome. After a reply the timer task still
            // completes quietly in the background.
            var result = await Task.WhenAny(tcs.Task, timer);
            if (result == tcs.Task)
            {
                // Cancelling here makes the timer continuation skip its warning, so a normal reply
                // does not log an expiry.
                timerToken.Cancel();
                timerToken.Dispose();
                // Snapshot replies carry image data, so only a placeholder is logged for them.
                _logger.LogDebug("Received {0} {1} = {2}", requestId, method, method == "RetrieveSnapshot" ? "<SnapshotData>" : tcs.Task.Result);

                // A string reply is returned as raw text, because parsing it as JSON would need it
                // to be a quoted JSON string.
                if (typeof(T) == typeof(string))
                    return (T)Convert.ChangeType(tcs.Task.Result, typeof(T));

                // Any other result type is parsed from the reply's JSON, so a recorder reply must
                // be JSON that fits T.
                return JsonConvert.DeserializeObject<T>(tcs.Task.Result);
            }
            // Reached on timeout or abort. Removing the waiter makes a late reply a no-op in
            // OnResponse, and the caller gets default(T), which is null for the reference result
            // types used here.
            _requests.TryRemove(requestId, out _);
            return default;
        }
    }
}
