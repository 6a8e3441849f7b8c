/*
 * Brokers camera video and intercom sessions between signed-in administrators and one recording
 * server, the one held in Server. A stream start first checks the camera in the tenant database,
 * then the camera licence and whether the camera is enabled, and only then forwards the request.
 * Sessions live in an in-memory map keyed by session or call id, and each session is bound to the
 * administrator who created it. Later signalling calls (ICE candidates, offers, speed changes)
 * look up that session and reject any other administrator. Intercom previews and answers share the
 * same map but skip the camera and licence checks.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.Db;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Licensing.Cameras;
using ProtectorNet.Cameras.Common;
using ProtectorNet.Cameras.Recording.Status;
using ProtectorNet.Cameras.Abstract.Recording;
using ProtectorNet.Cameras.Common.Enums;
using ProtectorNet.Cameras.Abstract.Enums;
using ProtectorNet.Db.Intercoms;
using ProtectorNet.Licensing;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.MultiTenant.Database;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Cameras.Common.Intercoms;
using ProtectorNet.Cameras.Common.Recording;

namespace ProtectorNet.Cameras.Recording.Services
{ 
    public class StreamService : IStreamService
    {
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly ILogger<StreamService> _logger;
        /// <summary>
        /// One map holds both stream sessions and call sessions, so a call id and a stream id must
        /// not collide; entries stay until TryRemoveSession is called.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, WebRTCSession> _webRTCSessions = new ConcurrentDictionary<Guid, WebRTCSession>();
        /// <summary>
        /// The single recording server this instance talks to; its Id scopes camera lookups and its
        /// TenantId picks the database.
        /// </summary>
        public IRecordingSession Server { get; private set; }

        public StreamService(
            ILogger<StreamService> logger,
            IServiceScopeFactory serviceScopeFactory,         
            IRecordingSession session)
        {
            _serviceScopeFactory = serviceScopeFactory;
            _logger = logger;
            Server = session;
        }

        /// <summary>
        /// GetOrAdd never replaces an existing entry: a second call with the same id returns the
        /// first session unchanged, even if a different administrator or connection id is given.
        /// </summary>
        public WebRTCSession CreateSession(IAdminSession adminSession, string connectionId, Guid sessionId)
        {
            return _webRTCSessions.GetOrAdd(sessionId, e => new WebRTCSession
            {
                TenantId = Server.TenantId,
                AdministratorId = adminSession.AdministratorId,
                ConnectionId = connectionId,
                Id = sessionId
            });
        }

        public async Task SendICECandidateAsync(IAdminSession adminSession, Guid sessionId, string candidate)
        {        
            // Signalling needs an existing session, so a stream or call must be started before
            // candidates are relayed.
            if (!TryGetSession(sessionId, out WebRTCSession session))
                throw new ArgumentException("Session was not found with given identifier", nameof(sessionId));

            // Only the administrator who created the session may send signalling for it.
            if (adminSession.AdministratorId != session.AdministratorId)
                throw new UnauthorizedAccessException();

            await Server.Connection.SendICECandidate(sessionId, candidate);
        }

        public async Task SendWebRTCOfferAsync(IAdminSession adminSession, Guid sessionId, string offer)
        {  
            if (!TryGetSession(sessionId, out WebRTCSession session))
                throw new ArgumentException("Session was not found with given identifier", nameof(sessionId));

            if (adminSession.AdministratorId != session.AdministratorId)
                throw new UnauthorizedAccessException();

            await Server.Connection.SendWebRTCOffer(sessionId, offer);
        }

        public async Task<StreamErrorType> StartLiveStreamAsync(IAdminSession adminSession, IRealtimeConnection rtConnection, Guid sessionId, int cameraId, int profileId, WebRTCProtocol protocol, string offer)
        {
            using var db = await GetDbAsync();

            // The lookup only matches cameras that are not soft-deleted, that the administrator
            // may view or play back, and that belong to this recording server, so any other camera
            // reports CameraNotFound.
            var camera = await db.LocalCameras.FilterSoftDeleted()
                                     .FilterActorByPermission(adminSession, Permissions.View_Cameras)
                                     .FirstOrDefaultAsync(e => e.Id == cameraId && e.CameraIntegratorId == Server.Id);

            if (camera == null)
                return StreamErrorType.CameraNotFound;

            // The checks run in this order, so a missing camera is reported before a licence
            // failure, and a licence failure before a disabled camera.
            if (!await ValidateActiveLicenseAsync(adminSession))
                return StreamErrorType.LicenseValidationFailure;

            if (!camera.Enable)
                return StreamErrorType.CameraNotActive;

            // A new session is registered on the caller's real-time connection as a peer of the
            // camera's integrator; an existing session is reused without registering again.
            if (!TryGetSession(sessionId, out WebRTCSession session))
            {
                session = CreateSession(adminSession, rtConnection.ConnectionId, sessionId);
                rtConnection.TryAddWebRTCPeer(camera.CameraIntegratorId, sessionId);
            }

            // The ownership check comes after the session is reused, so another administrator's
            // existing session id returns Unauthorized and nothing is sent.
            if (adminSession.AdministratorId != session.AdministratorId)
                return StreamErrorType.Unauthorized;

            
            // A camera with a parent is streamed through its parent id, so camera 12 with
            // ParentCameraId 5 opens the stream for id 5.
            await Server.Connection.StartLiveStream(sessionId, camera.ParentCameraId ?? cameraId, profileId, protocol, offer);

            return StreamErrorType.Success;
        }

        /// <summary>
        /// Follows the same checks as StartLiveStreamAsync, then also forwards the playback time
        /// and motion regions to the server.
        /// </summary>
        public async Task<StreamErrorType> StartPlaybackStreamAsync(IAdminSession adminSession, IRealtimeConnection rtConnection, Guid sessionId, int cameraId, int profileId, WebRTCProtocol protocol, DateTime time, string offer, string motionRegions = "")
        {
            using var db = await GetDbAsync();

            var camera = await db.LocalCameras.FilterSoftDeleted()
                                     .FilterActorByPermission(adminSession, Permissions.View_Cameras)
                                     .FirstOrDefaultAsync(e => e.Id == cameraId && e.CameraIntegratorId == Server.Id);

            if (camera == null)
                return StreamErrorType.CameraNotFound;

            if (!await ValidateActiveLicenseAsync(adminSession))
                return StreamErrorType.LicenseValidationFailure;

            if (!camera.Enable)
                return StreamErrorType.CameraNotActive;

            if (!TryGetSession(sessionId, out WebRTCSession session))
            {
                session = CreateSession(adminSession, rtConnection.ConnectionId, sessionId);
                rtConnection.TryAddWebRTCPeer(camera.CameraIntegratorId, sessionId);
            }

            if (adminSession.AdministratorId != session.AdministratorId)
                return StreamErrorType.Unauthorized;

            await Server.Connection.StartPlaybackStream(sessionId, camera.ParentCameraId ?? cameraId, profileId, protocol, time, offer, motionRegions);

            return StreamErrorType.Success;
        }

        /// <summary>
        /// Unlike streams, calls get no camera, permission or licence check, and the peer is
        /// registered under the recordingServerId the caller passes.
        /// </summary>
        public async Task<string> PreviewCallAsync(IAdminSession adminSession, IRealtimeConnection rtConnection, int recordingServerId, Guid callId, CallDestinationType destType, int destId, string offer)
        {
            if (!TryGetSession(callId, out WebRTCSession session))
            {
                session = CreateSession(adminSession, rtConnection.ConnectionId, callId);
                rtConnection.TryAddWebRTCPeer(recordingServerId, callId);
            }

            // On an ownership mismatch the request is dropped without contacting the server.
            if (adminSession.AdministratorId != session.AdministratorId)
                return "";

            return await Server.Calls.PreviewCall(new AnswerCallRequest { CallId = callId, Type = destType, DestId = destId, Offer = offer });
        }

        public async Task<string> AnswerCallAsync(IAdminSession adminSession, IRealtimeConnection rtConnection, int recordingServerId, Guid callId, CallDestinationType destType, int destId, string offer)
        {
            if (!TryGetSession(callId, out WebRTCSession session))
            {
                session = CreateSession(adminSession, rtConnection.ConnectionId, callId);
                rtConnection.TryAddWebRTCPeer(recordingServerId, callId);
            }

            if (adminSession.AdministratorId != session.AdministratorId)
                return "";

            return await Server.Calls.AnswerCall(new AnswerCallRequest { CallId = callId, Type = destType, DestId = destId, Offer = offer });
        }

        /// <summary>
        /// The cameraId is forwarded as given, without the parent mapping the stream starts apply.
        /// </summary>
        public async Task ChangePlaybackSpeedAsync(IAdminSession adminSession, Guid sessionId, int cameraId, int speed)
        {
            if (!TryGetSession(sessionId, out WebRTCSession session))
                throw new ArgumentException("Session was not found with given identifier", nameof(sessionId));

            if (adminSession.AdministratorId != session.AdministratorId)
                throw new UnauthorizedAccessException();

            await Server.Connection.ChangePlaybackSpeed(sessionId, cameraId, speed);
        }

        /// <summary>
        /// Each call opens a new service scope and a context for this server's tenant; the caller
        /// disposes the returned context.
        /// </summary>
        private async Task<MainDatabaseContext> GetDbAsync()
        {
            var serviceScope = _serviceScopeFactory.CreateScope();
            var tenantDbLocator = serviceScope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            return await tenantDbLocator.LocateDatabase(Server.TenantId);
        }

        /// <summary>
        /// The customer is read from the tenant database by the session's CustomerId, while the
        /// licence is requested with the session's own TenantId.
        /// </summary>
        public async Task<bool> ValidateActiveLicenseAsync(IAdminSession adminSession)
        {
            using var serviceScope = _serviceScopeFactory.CreateScope();
            using var db = await GetDbAsync();

            var customer = await db.Customers.Where(e => e.Id == adminSession.CustomerId).FirstOrDefaultAsync();
            var licenseDirector = serviceScope.ServiceProvider.GetRequiredService<ILicenseDirector>();
            var cameraLicense = await licenseDirector.GetCameraLicense(adminSession.TenantId, customer);        
            // Any licence status other than the enum's default value counts as active.
            return cameraLicense.Status != default(ProtectorNet.Licensing.LicenseStatus);
        }

        public bool TryGetSession(Guid sessionId, out WebRTCSession session)
        {
            return _webRTCSessions.TryGetValue(sessionId, out session);
        }

        /// <summary>
        /// Returns false when no session has that id.
        /// </summary>
        public bool TryRemoveSession(Guid sessionId)
        {
            return _webRTCSessions.TryRemove(sessionId, out _);
        }
    }
}
