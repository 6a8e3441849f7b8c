/*
 * A link to one on-site recording server through which the host issues commands. It covers WebRTC
 * signalling for live and playback video and configuration changes. It also covers preset and PTZ
 * control, recording range and snapshot queries, video export, camera and storage maintenance, and
 * intercom search, calls and checks. Almost every operation is asynchronous, and most command
 * calls return a RecordingServerResult or a typed response.
 */
using ProtectorNet.Cameras.Abstract.Enums;
using ProtectorNet.Cameras.Common;
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.Cameras.Common.Intercoms;

namespace ProtectorNet.Cameras.Abstract.Recording
{
    public interface IRecordingConnection
    {
        string ConnectionId { get; }
        int? LocalPort { get; }
        TimeSpan Timeout { get; set; }
        Task Authorize(int newId, string publicKey, string secretCipher);
        void OnResponse(Guid requestId, string response);
        void CloseConnection();

        //webrtc
        Task StartLiveStream(Guid sessionId, int cameraId, int profileId, WebRTCProtocol protocol, string offer);
        /// <summary>
        /// motionRegions defaults to an empty string here but to null in GetRecordingRanges.
        /// </summary>
        Task StartPlaybackStream(Guid sessionId, int cameraId, int profileId, WebRTCProtocol protocol, DateTime time, string offer, string motionRegions = "");
        Task ClosePeerConnection(Guid sessionId);
        Task SendICECandidate(Guid sessionId, string candidate);
        Task SendWebRTCOffer(Guid sessionId, string offer);
        Task ChangePlaybackSpeed(Guid sessionId, int cameraId, int speed);

        //config
        Task AddOrUpdateConfig(ConfigType type, Guid configId, string content);
        Task DeleteConfig(ConfigType type, Guid configId, int id);

        //playback
        Task<RecordingServerResult> GotoPreset(int cameraId, int profileId, string presetToken);
        Task<RecordingServerResult> AddPreset(int cameraId, int profileId, string name);
        Task<RecordingServerResult> UpdatePreset(int cameraId, int profileId, string presetToken, string presetName);
        Task<RecordingServerResult> RemovePreset(int cameraId, int profileId, string presetToken);
        /// <summary>
        /// x, y and z are floats passed straight through, and their valid range is not set here.
        /// StopPTZ is a separate call.
        /// </summary>
        Task<RecordingServerResult> ContinuousMove(int cameraId, int profileId, float x, float y, float z);
        Task<RecordingServerResult> StopPTZ(int cameraId, int profileId);
        Task<RecordingServerResult> TriggerRecording(int cameraId, int profileId, int preLength, int postLength);
        Task<List<RecordingRange>> GetRecordingRanges(int cameraId, int profileId, string motionRegions = null);
        Task<List<StorageStats>> GetStorageStats();
        Task<List<DiskInformation>> GetStorageDrives();
        Task<SnapshotResponse> RetrieveSnapshot(int cameraId, int profileId, DateTime? time, Common.Enums.AnalyticsType type);
        Task<RecordingServerResult> ExportVideo(int cameraId, int profileId, Guid transferId, DateTime startTime, DateTime stopTime, bool includeTimestamp);

        //utility
        Task DiscoverCameras();
        Task<RecordingServerResult> RebootCamera(int cameraId);
        Task<RecordingServerResult> FactoryResetCamera(int cameraId, bool hardReset);
        Task<RecordingServerResult> ResyncCamera(int cameraId);
        Task ResyncStorage(int storageId);

        //calls
        Task<IntercomSearchResponse> SearchIntercoms(IntercomSearchRequest request);
        /// <summary>
        /// PreviewCall and AnswerCall take the same AnswerCallRequest and each returns a string.
        /// </summary>
        Task<string> PreviewCall(AnswerCallRequest request);
        Task<string> AnswerCall(AnswerCallRequest request);
        Task HangupCall(Guid callId);
        Task RebootIntercom(int intercomId);
        Task FactoryResetIntercom(int intercomId);
        Task<SnapshotResponse> RetrieveCallSnapshot(Guid callId);
        /// <summary>
        /// step is a free-form string, so its valid values are set by the implementation.
        /// </summary>
        Task<IntercomCheckResult> CheckIntercomConnection(int intercomId, string step);
        /// <summary>
        /// Unlike the other WebRTC calls, this one returns its result: a TestPeerConnectionResponse
        /// that can carry an answer.
        /// </summary>
        Task<TestPeerConnectionResponse> StartTestPeerConnection(Guid sessionId, string offer);
    }
}
