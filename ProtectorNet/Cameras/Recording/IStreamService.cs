/*
 * The WebRTC streams of one recording server as the host relays them: live and playback streams,
 * call previews and answers, signalling, playback speed, and the sessions by id.
 */
using System;
using System.Threading.Tasks;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Cameras.Abstract.Enums;
using ProtectorNet.Db.Intercoms;
using ProtectorNet.RealTime.Abstract;

namespace ProtectorNet.Cameras.Recording
{
    public interface IStreamService
    {
        Task SendICECandidateAsync(IAdminSession adminSession, Guid sessionId, string candidate);
        Task SendWebRTCOfferAsync(IAdminSession adminSession, Guid sessionId, string offer);
        /// <summary>
        /// Reports the outcome as a StreamErrorType: NoError, also named Success, when the stream
        /// starts, otherwise a reason such as CameraNotFound or KickedOut.
        /// </summary>
        Task<StreamErrorType> StartLiveStreamAsync(IAdminSession adminSession, IRealtimeConnection rtConnection, Guid sessionId, int cameraId, int profileId, WebRTCProtocol protocol, string offer);
        /// <summary>
        /// Takes the same arguments as the live start plus the playback time; motionRegions is
        /// optional and defaults to an empty string.
        /// </summary>
        Task<StreamErrorType> StartPlaybackStreamAsync(IAdminSession adminSession, IRealtimeConnection rtConnection, Guid sessionId, int cameraId, int profileId, WebRTCProtocol protocol, DateTime time, string offer, string motionRegions = "");
        /// <summary>
        /// Calls are addressed by recording server and call id plus the destination type and id,
        /// the same pair ICallService.HangupCall takes.
        /// </summary>
        Task<string> PreviewCallAsync(IAdminSession adminSession, IRealtimeConnection rtConnection, int recordingServerId, Guid callId, CallDestinationType destType, int destId, string offer);
        Task<string> AnswerCallAsync(IAdminSession adminSession, IRealtimeConnection rtConnection, int recordingServerId, Guid callId, CallDestinationType destType, int destId, string offer);
        Task ChangePlaybackSpeedAsync(IAdminSession adminSession, Guid sessionId, int cameraId, int speed);
        /// <summary>
        /// Finds a session by the id that the start and signalling methods take.
        /// </summary>
        bool TryGetSession(Guid sessionId, out WebRTCSession session);
    }
}
