/*
 * Handles calls that connected recording servers make over SignalR. Each call finds the caller's
 * session in the shared session store by its connection id. A server first registers with
 * NewServer or authenticates with Login, and most other methods return quietly unless that session
 * is authorized. Signalling, stream errors, call endings and configuration results go out through
 * the notification hub context to browser and administrator connections. Status updates the
 * in-memory status tree and Event raises alarm events. NewCamera merges a reported camera
 * configuration into the tenant database, splitting devices with several video sources into parent
 * and child cameras and enabling new cameras only while the licensed count allows.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ProtectorNet.Cameras.Abstract.Recording;
using ProtectorNet.Cameras.Common.Enums;
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.Cameras.Recording;
using ProtectorNet.Cameras.Recording.Status;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Db.Intercoms;
using ProtectorNet.Db.VMS;
using ProtectorNet.Licensing;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Notifications;
using ProtectorNet.RealTime;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.Security;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.Storage.Snapshots;

namespace ProtectorNet.Cameras.Recording.SignalR
{
    /// <summary>
    /// Recording servers are the callers of these public methods. SignalR creates a new hub
    /// instance for each invocation, so anything that must outlive one call lives in the session
    /// stores and the database, not in fields.
    /// </summary>
    public class RecordingHub : RecordingHubBase
    {
        /// <summary>
        /// NewServer compares this with the API version a server reports and marks the pending
        /// record OutOfDate on any mismatch; a server reporting 2 against 1 is flagged, one
        /// reporting 1 is not.
        /// </summary>
        public const int API_VERSION = 1;

        private readonly IVendorFeatures _vendorFeatures;
        /// <summary>
        /// Checks that a server's public key can be parsed, and encrypts the stored secret that is
        /// handed back when a known server is authorized in NewServer.
        /// </summary>
        private readonly PKICrypto _pkiCrypto;
        /// <summary>
        /// Finds an administrator's realtime session by tenant and administrator key, so
        /// configuration results can be sent to every connection that administrator has open.
        /// </summary>
        private readonly IRealtimeSessionStore _realtimeSessionStore;
        /// <summary>
        /// Passed to GetOrAddChild whenever Status has to create a missing entity in a session's
        /// status tree.
        /// </summary>
        private readonly IStatusTracker _statusTracker;
        private readonly ITimeProvider _timeProvider;
        /// <summary>
        /// Supplies the camera license whose CameraCount caps how many cameras NewCamera enables.
        /// </summary>
        private readonly ILicenseDirector _licenseDirector;
        /// <summary>
        /// NewCamera deletes the thumbnail snapshot stored under a newly created camera's id from
        /// here.
        /// </summary>
        private readonly ISnapshotStorage _snapshotStorage;

        /// <summary>
        /// The shared dependencies go to the base hub, which provides the members used below such
        /// as _logger, _sessionStore, _notificationHub and GetDb. The remaining services are kept
        /// in fields.
        /// </summary>
        public RecordingHub(
            ILogger<RecordingHub> logger,
            IRecordingSessionStore sessionStore,
            IServiceScopeFactory serviceScopeFactory,
            ITenantDatabaseLocator tenantDatabaseLocator,
            IHttpContextAccessor httpContextAccessor,
            IMultiTenantConfigurationManager mtfConfig,
            IHubContext<NotificationHub> hubContext,
            IVendorFeatures vendorFeatures,
            PKICrypto pkiCrypto,
            IStatusTracker statusTracker,
            ITimeProvider timeProvider,
            IRealtimeSessionStore realtimeSessionStore,
            ILicenseDirector licenseDirector,
            ISnapshotStorage snapshotStorage
        ) : base(logger, sessionStore, serviceScopeFactory, tenantDatabaseLocator, httpContextAccessor, mtfConfig, hubContext)
        {
            _vendorFeatures = vendorFeatures;
            _pkiCrypto = pkiCrypto;
            _statusTracker = statusTracker;
            _timeProvider = timeProvider;
            _realtimeSessionStore = realtimeSessionStore;
            _licenseDirector = licenseDirector;
            _snapshotStorage = snapshotStorage;
        }

        /// <summary>
        /// Registers a recording server that has no credentials yet. A returned true means either
        /// immediate authorization or a pending registration was stored; false covers every
        /// rejection.
        /// </summary>
        public async Task<bool> NewServer(string versionStr, string publicKey, int cameraCount, int existingId)
        {
            // The version string gives both the OEM type checked next and the API version that
            // later sets OutOfDate.
            var version = RecordingServerVersion.FromString(versionStr);

            // Only a connection that has a session and is not yet authorized may register; a
            // second NewServer on an authorized connection returns false.
            if (!_sessionStore.TryGetSessionByConnectionId(Context.ConnectionId, out var session)
                || session.Authorized)
                return false;

            // A server built for another OEM partner than this deployment's vendor features is
            // logged with its OEM type and refused.
            if (_vendorFeatures.OEMPartner != version.OEMType)
            {
                _logger.LogWarning("Recording Server with incorrect OEM type {OEMType} attempted to connect.", version.OEMType);
                return false;
            }

            // The call ends with false when GetDb yields no context; the context is disposed when
            // the method returns.
            using var context = await GetDb();
            if (context == null) return false;

            try
            {
                // The parsed key is only used as a check. A null result or a parse exception both
                // refuse the registration, and the exception message is logged.
                var key = _pkiCrypto.ParsePublicKey(publicKey);
                if (key == null) return false;
            }
            catch (Exception e)
            {
                _logger.LogWarning("Failed to parse recording server public key: {ex}", e.Message);
                return false;
            }

            // A non-deleted registered server with exactly this public key that has never logged
            // in (LastLogin null) is authorized at once. It receives the hub's encoded public key
            // and its stored secret encrypted with its own public key, and nothing is written to
            // the database.
            var existing = await context.RecordingServers
                .FilterSoftDeleted()
                .FirstOrDefaultAsync(e => e.PublicKey == publicKey && e.LastLogin == null);

            if (existing != null)
            {
                await session.Connection.Authorize(existing.Id, _pkiCrypto.EncodePublicKey(), _pkiCrypto.Encrypt(existing.PublicKey, existing.Secret));
                return true;
            }

            // Otherwise the key is kept as a pending unknown server. The lookup by public key
            // keeps one row per key across repeated registrations.
            var unknownServer = await context.UnknownRecordingServers
                .FirstOrDefaultAsync(e => e.PublicKey == publicKey);

            if (unknownServer == null)
            {
                // CreatedOn is set only when the row is first created. The assignments after this
                // block run on every call, so re-registering refreshes the same row.
                unknownServer = new UnknownRecordingServer
                {
                    PublicKey = publicKey,
                    Version = version.SoftwareVersion,
                    OutOfDate = version.APIVersion != API_VERSION,
                    CreatedOn = DateTime.UtcNow,
                    CameraCount = cameraCount,
                    ExistingId = existingId
                };
                context.UnknownRecordingServers.Add(unknownServer);
            }

            // The key is also recorded on the connection's session. Camera count, IP address,
            // OutOfDate and ExistingId below overwrite whatever an earlier registration stored.
            session.PublicKey = publicKey;
            unknownServer.CameraCount = cameraCount;
            unknownServer.IpAddress = _httpContextAccessor.HttpContext?.Connection?.RemoteIpAddress?.MapToIPv4()?.ToString();
            if (unknownServer.IpAddress == "0.0.0.1") unknownServer.IpAddress = "127.0.0.1";
            unknownServer.LastUpdated = DateTime.UtcNow;
            unknownServer.OutOfDate = version.APIVersion != API_VERSION;
            unknownServer.ExistingId = existingId;

            // One save covers both the insert of a new pending row and the update of an existing
            // one.
            await context.SaveChangesAsync();

            return true;
        }

        /// <summary>
        /// Authenticates a previously registered server on this connection. The credential check
        /// itself is done by session.Login; this method adds the OEM gate, the address
        /// normalization, logging and the browser notification.
        /// </summary>
        public async Task<bool> Login(string versionStr, int cameraIntegratorId, string secretCipher)
        {
            var version = RecordingServerVersion.FromString(versionStr);

            // The OEM check runs before the session lookup, so a server for the wrong OEM is
            // refused and logged even if its connection has no session.
            if (_vendorFeatures.OEMPartner != version.OEMType)
            {
                _logger.LogWarning("Recording Server {cameraIntegratorId} with incorrect OEM type {OEMType} attempted to login.", cameraIntegratorId, version.OEMType);
                return false;
            }

            if (!_sessionStore.TryGetSessionByConnectionId(Context.ConnectionId, out var session))
                return false;

            // Same loopback normalization as in NewServer; the resulting address is passed into
            // session.Login and also appears in the failure log.
            var ipAddress = _httpContextAccessor.HttpContext?.Connection?.RemoteIpAddress?.MapToIPv4()?.ToString();
            if (ipAddress == "0.0.0.1") ipAddress = "127.0.0.1";

            // Any result other than Success is logged with the server id, IP and result value and
            // reported to the caller only as false.
            var result = await session.Login(version, cameraIntegratorId, secretCipher, ipAddress);

            if (result != RecordingLoginResult.Success)
            {
                _logger.LogWarning("Recording Server failed to login with Id {0} from IP {1} result {2}", cameraIntegratorId, ipAddress, result);
                return false;
            }

            // On success, browsers in the partition and customer groups learn the server is
            // online. For tenant 3, partition 7 and customer 12 the groups are
            // "tenant::3::partition::7" and "tenant::3::customer::12", and each receives
            // "nvr-connected" with the session id.
            await _notificationHub.Clients.Groups(new List<string>
            {
                $"tenant::{session.TenantId}::partition::{session.PartitionId}",
                $"tenant::{session.TenantId}::customer::{session.CustomerId}"
            }).SendAsync("nvr-connected", session.Id);

            return true;
        }

        /// <summary>
        /// Relays a WebRTC offer produced by the recording server to the browser connection that
        /// owns the stream session, tagged with that stream session's id.
        /// </summary>
        public async Task WebRTCOffer(Guid sessionId, string offer)
        {
            if (!_sessionStore.TryGetSessionByConnectionId(Context.ConnectionId, out var session)
                || !session.Authorized)
                return;

            // The stream session is looked up only in this server's own Stream registry; an
            // unknown id ends the call without sending or logging anything.
            if (!session.Stream.TryGetSession(sessionId, out var webRTCSession))
                return;

            _logger.LogDebug("WebRTCOffer SessionId={0}", sessionId);
            await _notificationHub.Clients.Client(webRTCSession.ConnectionId).SendAsync("WebRTCOffer", webRTCSession.Id, offer);
        }

        /// <summary>
        /// Same relay path as WebRTCOffer, but for ICE candidates; the candidate text arrives in
        /// the parameter named offer and is forwarded unchanged.
        /// </summary>
        public async Task WebRTCICECandidate(Guid sessionId, string offer)
        {
            if (!_sessionStore.TryGetSessionByConnectionId(Context.ConnectionId, out var session)
                || !session.Authorized)
                return;

            if (!session.Stream.TryGetSession(sessionId, out var webRTCSession))
                return;

            _logger.LogDebug("WebRTCICECandidate SessionId={0}", sessionId);
            await _notificationHub.Clients.Client(webRTCSession.ConnectionId).SendAsync("WebRTCICECandidate", webRTCSession.Id, offer);
        }

        /// <summary>
        /// Forwards a stream failure for one camera to the browser that owns the stream session.
        /// The error type is sent as its enum name string, and the message text is passed on as
        /// given.
        /// </summary>
        public async Task StreamError(Guid sessionId, int cameraId, StreamErrorType errorType, string error)
        {
            if (!_sessionStore.TryGetSessionByConnectionId(Context.ConnectionId, out var session)
                || !session.Authorized)
                return;

            if (!session.Stream.TryGetSession(sessionId, out var webRTCSession))
                return;

            _logger.LogDebug("StreamError SessionId={0} CameraId={1} ErrorType={2} Error={3}", sessionId, cameraId, errorType, error);
            await _notificationHub.Clients.Client(webRTCSession.ConnectionId).SendAsync("StreamError", sessionId, cameraId, errorType.ToString(), error);
        }

        /// <summary>
        /// Lets an authorized server report which configuration items it already holds. The outer
        /// key is the config type and each inner map goes from an id to a timestamp.
        /// </summary>
        public async Task SendLatestConfig(Dictionary<Cameras.Abstract.Enums.ConfigType, Dictionary<int, DateTime>> lastUpdated)
        {
            if (!_sessionStore.TryGetSessionByConnectionId(Context.ConnectionId, out var session)
                || !session.Authorized)
                return;

            // An authorized session that is not a RecordingSession has no Config to hand this to,
            // so the call is ignored.
            if (session is not RecordingSession server) return;

            _logger.LogDebug("SendLatestConfig LastUpdated={0}", lastUpdated);

            await server.Config.SendLatestConfig(lastUpdated);
        }

        /// <summary>
        /// Applies one status report to the in-memory status tree of the calling server's session;
        /// nothing here is written to the database.
        /// </summary>
        public async Task Status(RecordingStatus status)
        {
            RecordingSession? session = default;
            using var db = await GetDb();

            try
            {
                // The report is dropped silently when there is no database, no session for this
                // connection, a session that is not a RecordingSession, or a session without a
                // status tree.
                if (db == null
                    || !_sessionStore.TryGetSessionByConnectionId(Context.ConnectionId, out var iSession)
                    || (session = iSession as RecordingSession) == null
                    || session.Status == null) return;

                // Each state appears in the log as "key = value", joined with commas.
                _logger.LogInformation("Status Category={0} Id={1} States={2}", status.Category, status.Id, string.Join(", ", status.State.Select(e => e.Key + " = " + e.Value)));

                IStatusEntity statusEntity;
                switch (status.Category)
                {
                    // Camera and intercom entities are direct children of the server's status
                    // entity, keyed by category and id and created when first reported.
                    case StatusEntityCategory.Camera:
                    case StatusEntityCategory.Intercom:
                        {
                            statusEntity = session.Status.GetOrAddChild(_statusTracker, status.Category, status.Id);
                            break;
                        }
                    // A profile is nested under its camera. The camera id comes from
                    // CameraProfiles; when the profile is not in the database FirstOrDefaultAsync
                    // yields 0 and the report's ParentId is used instead. For example, profile 42
                    // of camera 5 ends up at server, then Camera 5, then Profile 42.
                    case StatusEntityCategory.CameraProfile:
                        {
                            var rootCamera = await db.CameraProfiles
                                .Where(e => e.Id == status.Id)
                                .Select(e => e.CameraId)
                                .FirstOrDefaultAsync();

                            var parentCamera = session.Status
                                .GetOrAddChild(_statusTracker, StatusEntityCategory.Camera, rootCamera > 0 ? rootCamera : status.ParentId) as CameraStatusEntity;

                            statusEntity = parentCamera.GetOrAddChild(_statusTracker, status.Category, status.Id);
                            break;
                        }
                    // Any other category updates the server's own status entity.
                    default:
                        {
                            statusEntity = session.Status;
                            break;
                        }
                }

                // Every key and value pair in the report is applied with the report's LastUpdated
                // time.
                foreach (var state in status.State)
                    statusEntity.UpdateState(state.Key, state.Value, status.LastUpdated);

                // A camera's states are also copied to every camera whose ParentCameraId is the
                // reported id; NewCamera creates such child cameras for devices with several video
                // sources. A report for camera 5 with children 8 and 9 updates all three.
                if (status.Category == StatusEntityCategory.Camera)
                {
                    // update cameras that belong to this root camera
                    var rootCameras = await db.LocalCameras.Where(e => e.ParentCameraId == status.Id).Select(e => e.Id).ToListAsync();
                    if (rootCameras.Count > 0)
                    {
                        foreach (var cameraId in rootCameras)
                        {
                            var statusEntityRChild = session.Status.GetOrAddChild(_statusTracker, status.Category, cameraId);
                            foreach (var state in status.State)
                                statusEntityRChild.UpdateState(state.Key, state.Value, status.LastUpdated);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are logged by message only and not rethrown, so a bad report does not
                // fault the server's invocation.
                _logger.LogError("Failed to update Status: {0}", e.Message);
            }
        }

        /// <summary>
        /// Hands the reply text to the session, which matches it to its pending request by
        /// requestId. Only a session for the connection is needed here, not authorization.
        /// </summary>
        public void Response(Guid requestId, string response)
        {
            if (!_sessionStore.TryGetSessionByConnectionId(Context.ConnectionId, out var session))
                return;

            session.OnResponse(requestId, response);
        }

        /// <summary>
        /// Reports a camera configuration call that failed on the device. The failure goes to the
        /// administrators tracking this config id, or becomes a camera error event when none are
        /// tracking it.
        /// </summary>
        public async Task ConfigSOAPError(int cameraId, Guid configId, SOAPErrorType errorType, string action, string error)
        {
            RecordingSession? session = default;
            if (!_sessionStore.TryGetSessionByConnectionId(Context.ConnectionId, out var iSession)
                || !iSession.Authorized
                || (session = iSession as RecordingSession) == null) return;

            _logger.LogDebug("ConfigSOAPError ConfigId={0} ErrorType={1} Action={2} Error={3}", configId, errorType, action, error);

            // ConfigTokens maps an administrator key to a set of config ids; every administrator
            // whose set contains configId is notified. ToList copies the keys before the loop
            // runs.
            var admins = session.ConfigTokens.Where(e => e.Value.Contains(configId)).Select(e => e.Key).ToList();
            // Unlike ConfigSuccess, this handler leaves the config token in place after notifying.
            foreach (var admin in admins)
            {
                if (_realtimeSessionStore.TryGetSession(session.TenantId, admin, out var adminSession))
                {
                    // The message goes to all of the administrator's open connections. An
                    // administrator with no realtime session or no connections receives nothing,
                    // but still counts as tracking the id for the check below.
                    var connectionIds = adminSession.Connections.Select(e => e.ConnectionId).ToList();
                    if (connectionIds.Count > 0)
                        await _notificationHub.Clients.Clients(connectionIds).SendAsync("ConfigSOAPError", configId, errorType.ToString(),
                            action, error);
                }
            }

            // With no tracking administrator, the failure is raised as a CAMERA_ERROR / SOAP_ERROR
            // event on the camera, with the error type as its state value. The local time uses the
            // session's time zone id, and FindSystemTimeZoneById throws when that id is not known
            // to the host.
            if (admins.Count == 0)
            {
                var tz = TimeZoneInfo.FindSystemTimeZoneById(session.TimeZone);
                await session.CreateEvent("CAMERA_ERROR",
                    "SOAP_ERROR", f =>
                    {
                        f.WithStateVal(errorType);
                        f.UtcTime = DateTime.UtcNow;
                        f.LocalTime = TimeZoneInfo.ConvertTimeFromUtc(f.UtcTime, tz);
                        f.AddCamera(cameraId);
                    });
            }
        }

        /// <summary>
        /// Same routing as ConfigSOAPError for a setting the device rejected. Administrators
        /// receive the full detail: reason, property, source, value and the allowed min and max.
        /// </summary>
        public async Task ConfigValidationError(int cameraId, Guid configId, SOAPValidationReason reason, string property, string sourceType, string sourceId, string value, string min, string max)
        {
            RecordingSession? session = default;
            if (!_sessionStore.TryGetSessionByConnectionId(Context.ConnectionId, out var iSession)
                || !iSession.Authorized
                || (session = iSession as RecordingSession) == null) return;

            _logger.LogDebug("ConfigValidationError ConfigId={0} Reason={1} Property={2} SourceType={3} SourceId={4} Value={5} Min={6} Max={7}", configId, reason, property,
                sourceType, sourceId, value, min, max);

            var admins = session.ConfigTokens.Where(e => e.Value.Contains(configId)).Select(e => e.Key).ToList();
            foreach (var admin in admins)
            {
                if (_realtimeSessionStore.TryGetSession(session.TenantId, admin, out var adminSession))
                {
                    var connectionIds = adminSession.Connections.Select(e => e.ConnectionId).ToList();
                    if (connectionIds.Count > 0)
                        await _notificationHub.Clients.Clients(connectionIds).SendAsync("ConfigValidationError", configId, reason, property,
                            sourceType, sourceId, value, min, max);
                }
            }

            // The fallback event is CAMERA_ERROR / VALIDATION_ERROR and carries only the property
            // name as its state value; the reason and the limits are not recorded in the event.
            if (admins.Count == 0)
            {
                var tz = TimeZoneInfo.FindSystemTimeZoneById(session.TimeZone);
                await session.CreateEvent("CAMERA_ERROR",
                    "VALIDATION_ERROR", f =>
                    {
                        f.WithStateVal(property);
                        f.UtcTime = DateTime.UtcNow;
                        f.LocalTime = TimeZoneInfo.ConvertTimeFromUtc(f.UtcTime, tz);
                        f.AddCamera(cameraId);
                    });
            }
        }

        /// <summary>
        /// Tells each administrator tracking configId that the change was applied, then clears that
        /// administrator's token. When nobody tracks the id, only the debug log records the success
        /// and no event is raised.
        /// </summary>
        public async Task ConfigSuccess(int cameraId, Guid configId, string changes)
        {
            if (!_sessionStore.TryGetSessionByConnectionId(Context.ConnectionId, out var session)
                || !session.Authorized) return;

            _logger.LogDebug("ConfigSuccess ConfigId={0} Changes={1}", configId, changes);

            var admins = session.ConfigTokens.Where(e => e.Value.Contains(configId)).Select(e => e.Key).ToList();
            foreach (var admin in admins)
            {
                if (_realtimeSessionStore.TryGetSession(session.TenantId, admin, out var adminSession))
                {
                    var connectionIds = adminSession.Connections.Select(e => e.ConnectionId).ToList();
                    if (connectionIds.Count > 0)
                        await _notificationHub.Clients.Clients(connectionIds).SendAsync("ConfigSuccess", configId, changes);
                }

                // The token is removed even for administrators with no live connection. Because
                // admins is a copied list, removing entries from ConfigTokens does not disturb the
                // loop.
                session.RemoveConfigToken(admin, configId);
            }
        }

        /// <summary>
        /// Builds an unsaved LocalCamera from a reported configuration and wires every child object
        /// to it. The camera always starts disabled, and callers decide from the license count
        /// whether to enable it and add it to the context.
        /// </summary>
        private LocalCamera CreateCamera(RecordingServer recordingServer, CameraConfiguration config, Cameras.Abstract.CameraInformation info, Cameras.Abstract.Enums.CameraAbilities abilities, DateTime updateTimestamp, CameraVideoSource? source = null)
        {
            // Capabilities are stored as JSON text. SupportPTZ is true when the reported
            // capabilities include either pan-tilt or zoom.
            var newCamera = new LocalCamera
            {
                Name = config.Name,
                IpAddress = config.IpAddress,
                Username = config.Username,
                Password = config.Password,
                SerialNumber = info?.SerialNumber,
                Manufacturer = info?.Manufacturer,
                Model = info?.Model,
                FirmwareVersion = info?.FirmwareVersion,
                Enable = false,
                CreatedOn = updateTimestamp,
                Profiles = config.Profiles,
                VideoSources = config.VideoSources,
                VideoSourceConfigs = new List<CameraVideoSourceConfiguration>(),
                VideoEncoderConfigs = new List<CameraVideoEncoderConfiguration>(),
                AudioEncoderConfigs = new List<CameraAudioEncoderConfiguration>(),
                Analytics = new List<CameraAnalytics>(),
                Capabilities = JsonConvert.SerializeObject(info.Capabilities),
                Abilities = abilities,
                CameraIntegratorId = recordingServer.Id,
                PartitionId = recordingServer.PartitionId,
                LastUpdated = updateTimestamp,
                SupportPTZ = info?.Capabilities?.PanTilt is true || info?.Capabilities?.Zoom is true
            };

            // When a source is given, the camera is limited to that one video source and to the
            // profiles and analytics that belong to it, as used for the per-source child cameras.
            if (source != null)
            {
                // The source's reported name is replaced by the fixed label "Video Source".
                source.Name = "Video Source";

                newCamera.VideoSources = new List<CameraVideoSource> { source };
                // Only profiles whose VideoSourceToken equals this source's token are kept.
                newCamera.Profiles = config.Profiles.Where(e => e.VideoSourceToken == source.Token).ToList();
                // Analytics are kept here only when their token equals the source token and no
                // profile in the whole configuration references them. Analytics referenced by a
                // profile are attached through that profile further down.
                var analytics = config.Analytics?.Where(e => e.Token == source.Token
                    && !config.Profiles.Any(f => f.AnalyticsToken == e.Token)).ToList();
                if (analytics != null)
                {
                    foreach (var analytic in analytics)
                    {
                        analytic.CreatedOn = updateTimestamp;
                        analytic.Camera = newCamera;
                        // Cell motion settings and their rules get back-references to their
                        // analytics, so the whole graph is saved with its links.
                        if (analytic.CellMotion != null)
                        {
                            analytic.CellMotion.Analytics = analytic;
                            if (analytic.CellMotion.Rules != null)
                                foreach (var rule in analytic.CellMotion.Rules)
                                    rule.Analytics = analytic;
                        }

                        newCamera.Analytics.Add(analytic);
                    }
                }
            }

            // newCamera.Profiles is either config.Profiles or a filtered subset of it, so it is
            // non-null whenever config.Profiles is.
            if (config.Profiles != null)
            {
                foreach (var profile in newCamera.Profiles)
                {
                    profile.CreatedOn = updateTimestamp;
                    profile.LastUpdated = updateTimestamp;
                    profile.Camera = newCamera;
                    // A new profile starts without a schedule, whatever the reported value was.
                    profile.ScheduleId = null;

                    // Each configuration is looked up by token across the whole reported lists,
                    // not just this source's, and is then pointed at the new camera together with
                    // its video source.
                    profile.VideoSourceConfiguration = config.VideoSourceConfigurations
                        ?.FirstOrDefault(e => e.Token == profile.VideoSourceConfigurationToken);

                    if (profile.VideoSourceConfiguration != null)
                    {
                        profile.VideoSourceConfiguration.VideoSource = config.VideoSources
                            ?.FirstOrDefault(e => e.Token == profile.VideoSourceConfiguration.SourceToken);

                        if (profile.VideoSourceConfiguration.VideoSource != null)
                            profile.VideoSourceConfiguration.VideoSource.Camera = newCamera;

                        profile.VideoSourceConfiguration.Camera = newCamera;
                    }

                    profile.VideoEncoderConfiguration = config.VideoEncoderConfigurations
                        ?.FirstOrDefault(e => e.Token == profile.VideoEncoderConfigurationToken);

                    if (profile.VideoEncoderConfiguration != null)
                        profile.VideoEncoderConfiguration.Camera = newCamera;

                    profile.AudioEncoderConfiguration = config.AudioEncoderConfigurations
                        ?.FirstOrDefault(e => e.Token == profile.AudioEncoderConfigurationToken);

                    if (profile.AudioEncoderConfiguration != null)
                        profile.AudioEncoderConfiguration.Camera = newCamera;

                    profile.Analytics = config.Analytics
                        ?.FirstOrDefault(e => e.Token == profile.AnalyticsToken);

                    if (profile.Analytics != null)
                        profile.Analytics.Camera = newCamera;

                    // PTZ presets of the profile are reassigned to the new camera as well.
                    profile.PTZPresets?.ForEach(e => e.Camera = newCamera);
                }
            }

            return newCamera;
        }

        /// <summary>
        /// Forwards a named service call and its body to the session and returns whatever the
        /// session's OnInvoke produces, or null when the connection has no authorized session.
        /// </summary>
        public async Task<object> InvokeService(string method, string body)
        {
            if (!TryGetSession(out var session)) return null;

            return await session.OnInvoke(method, body);
        }

        /// <summary>
        /// Ends a call by sending "EndCall" with this server's session id and the call id to every
        /// connection of the notification hub, not to a single group or client.
        /// </summary>
        public async Task EndCall(Guid callId)
        {
            if (!_sessionStore.TryGetSessionByConnectionId(Context.ConnectionId, out var session)
                || !session.Authorized) return;

            await _notificationHub.Clients.All.SendAsync("EndCall", session.Id, callId);
        }

        /// <summary>
        /// Stores the identifier a recording server assigned to an apartment. Only assignments on
        /// non-deleted intercoms whose integration belongs to this server are searched.
        /// </summary>
        public async Task ApartmentAdded(int intercomId, int apartmentId, string thirdPartyId)
        {
            if (!_sessionStore.TryGetSessionByConnectionId(Context.ConnectionId, out var session)) return;

            using var db = await GetDb();
            var aptAssignment = await db.Intercoms
                .FilterSoftDeleted()
                .Where(e => e.Id == intercomId && e.Integration.RecordingServerId == session.Id)
                .SelectMany(e => e.Apartments)
                .Where(e => e.ApartmentId == apartmentId)
                .FirstOrDefaultAsync();

            // A missing assignment is logged with the intercom and apartment ids and nothing is
            // saved.
            if (aptAssignment == null)
            {
                _logger.LogError("Failed to find apartment assignment for intercom {intercomId} aptId {apartmentId}", intercomId, apartmentId);
                return;
            }

            aptAssignment.ThirdPartyId = thirdPartyId;
            await db.SaveChangesAsync();
        }


        /// <summary>
        /// Turns an event reported by a recording server into an event on its session, attaching
        /// the camera, profile, storage and message it mentions.
        /// </summary>
        public async Task Event(RecordingEvent e)
        {
            if (!_sessionStore.TryGetSessionByConnectionId(Context.ConnectionId, out var iSession)
                || iSession is not RecordingSession session) return;

            using var db = await GetDb();
            if (db == null) return;

            // The server row must still exist and not be soft-deleted; otherwise the event is
            // dropped.
            var recordingServer = await db.RecordingServers
                .Include(server => server.Partition)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync(server => server.Id == session.Id);
            if (recordingServer == null) return;

            // A null ProfileId fails the > 0 test. When a profile is given, CameraId is replaced
            // by that profile's camera, which becomes 0 if the profile is unknown, so no camera is
            // attached below.
            if (e.ProfileId > 0)
                e.CameraId = await db.CameraProfiles
                    .Where(f => f.Id == e.ProfileId.Value)
                    .Select(f => f.CameraId)
                    .FirstOrDefaultAsync();

            try
            {
                // UtcTime is the server's timestamp. LocalTime comes from ToLocalTime and so uses
                // this host's time zone, whereas the configuration error events use the session's
                // time zone.
                await session.CreateEvent(e.StateId, e.StateVal, (f) =>
                {
                    f.UtcTime = e.Timestamp;
                    f.LocalTime = e.Timestamp.ToLocalTime();

                    // Only positive ids are attached, so null or 0 for camera, profile or storage
                    // adds nothing.
                    if (e.CameraId > 0)
                        f.AddCamera(e.CameraId.Value);

                    if (e.ProfileId > 0)
                        f.AddCameraProfile(e.ProfileId.Value);

                    if (e.StorageId > 0)
                        f.AddRecordingStorage(e.StorageId.Value);

                    if (!String.IsNullOrEmpty(e.Message))
                        f.AddMessage(e.Message);
                });
            }
            catch (ArgumentException ex)
            {
                // Only an ArgumentException for the cameraId parameter is logged, as a warning.
                // Other ArgumentExceptions end here without a log entry, and other exception types
                // reach the caller.
                if (ex.ParamName == "cameraId")
                    _logger.LogWarning("Camera not found for event {0}/{1} for Camera {2}", e.StateId, e.StateVal, e.CameraId);
            }

            // The debug line runs after the event and shows the CameraId as possibly replaced from
            // the profile.
            _logger.LogDebug("Event StateId={0} StateVal={1} CameraId={2} ProfileId={3} StorageId={4} Message={5}", e.StateId, e.StateVal,
                e.CameraId, e.ProfileId, e.StorageId, e.Message);
        }

        /// <summary>
        /// Returns true for any authorized session on this connection. The out value is null when
        /// that session is not a RecordingSession.
        /// </summary>
        private bool TryGetSession(out RecordingSession? session)
        {
            session = null;
            if (!_sessionStore.TryGetSessionByConnectionId(Context.ConnectionId, out var iSession)
                || !iSession.Authorized) return false;

            session = iSession as RecordingSession;

            return true;
        }
        
        /// <summary>
        /// Creates or updates the cameras behind one reported device and returns their ids together
        /// with a map from profile token to saved profile id. The result is null when the
        /// connection is unauthorized, the server row is missing, or any step fails.
        /// </summary>
        public async Task<NewCameraResponse?> NewCamera(CameraConfiguration config, Cameras.Abstract.CameraInformation info)
        {
            using var db = await GetDb();

            if (!_sessionStore.TryGetSessionByConnectionId(Context.ConnectionId, out var session)
                || !session.Authorized) return null;

            // The customer row of the session is passed to the license lookup to get the licensed
            // camera count.
            var customer = await db.Customers.FirstOrDefaultAsync(e => e.Id == session.CustomerId);

            // Get current camera license info
            var cameraLicense = await _licenseDirector.GetCameraLicense(session.TenantId, customer);
            // This starts as the number of non-deleted LocalCameras in the tenant database. A
            // camera created below is enabled only while the value is below the license's
            // CameraCount, and each enabled camera adds one. With a limit of 10 and 9 cameras in
            // use, the first new camera is enabled and the next stays disabled.
            var availableCameraSpaces = await db.LocalCameras.FilterSoftDeleted().CountAsync();

            _logger.LogDebug("NewCamera Id={0}, IpAddress={1}, Name={2}", config.Id, config.IpAddress, config.Name);

            try
            {
                var recordingServer = db.RecordingServers.FirstOrDefault(e => e.Id == session.Id);
                if (recordingServer == null) return null;

                // Abilities are flags built from the capabilities. For example, PanTilt and Zoom
                // true, PresetLimit 16 and PresetTours 0 give PanTilt | Zoom | Preset; with no
                // capabilities the value stays 0.
                var cameraAbilities = (Cameras.Abstract.Enums.CameraAbilities)0;
                if (info.Capabilities != null)
                {
                    if (info.Capabilities.PanTilt)
                        cameraAbilities |= Cameras.Abstract.Enums.CameraAbilities.PanTilt;

                    if (info.Capabilities.Zoom)
                        cameraAbilities |= Cameras.Abstract.Enums.CameraAbilities.Zoom;

                    if (info.Capabilities.PresetLimit > 0)
                        cameraAbilities |= Cameras.Abstract.Enums.CameraAbilities.Presets;

                    if (info.Capabilities.PresetTours > 0)
                        cameraAbilities |= Cameras.Abstract.Enums.CameraAbilities.PresetTours;
                }

                // The device matches a camera of this server either by id, when config.Id is
                // positive, or by IP address for a parent camera; && binds before ||. The full graph of profiles,
                // sources, configurations and analytics is loaded so tokens can be compared in
                // memory.
                var existing = await db.LocalCameras
                .Include(e => e.Profiles).ThenInclude(e => e.PTZPresets)
                .Include(e => e.VideoSources)
                .Include(e => e.VideoSourceConfigs)
                .Include(e => e.VideoEncoderConfigs)
                .Include(e => e.AudioEncoderConfigs)
                .Include(e => e.Analytics).ThenInclude(e => e.CellMotion).ThenInclude(e => e.Rules)
                .FilterSoftDeleted().FirstOrDefaultAsync(e => e.CameraIntegratorId == session.Id && (config.Id > 0 && e.Id == config.Id || e.ParentCameraId == null && e.IpAddress == config.IpAddress));

                if (existing != null)
                {
                    // Credentials, address, identity and capabilities are overwritten with the
                    // report. The camera's name and Enable flag keep their stored values.
                    existing.Username = config.Username;
                    existing.Password = config.Password;
                    existing.IpAddress = config.IpAddress;
                    existing.SerialNumber = info.SerialNumber;
                    existing.Manufacturer = info.Manufacturer;
                    existing.Model = info.Model;
                    existing.FirmwareVersion = info.FirmwareVersion;
                    existing.Capabilities = JsonConvert.SerializeObject(info.Capabilities);
                    existing.Abilities = cameraAbilities;
                    existing.LastUpdated = config.LastUpdated;
                    existing.SupportPTZ = info?.Capabilities?.PanTilt is true || info?.Capabilities?.Zoom is true;

                    // Child cameras that are not deleted get the same values as the parent, except
                    // SupportPTZ, which is only set on the parent.
                    var existingCams = await db.LocalCameras
                        .Include(e => e.Profiles).ThenInclude(e => e.PTZPresets)
                        .Include(e => e.VideoSources)
                        .Include(e => e.VideoSourceConfigs)
                        .Include(e => e.VideoEncoderConfigs)
                        .Include(e => e.AudioEncoderConfigs)
                        .Include(e => e.Analytics).ThenInclude(e => e.CellMotion).ThenInclude(e => e.Rules)
                        .Where(e => e.DeletedOn == null && e.ParentCameraId == existing.Id)
                        .ToListAsync();

                    foreach (var existingCam in existingCams)
                    {
                        existingCam.Username = config.Username;
                        existingCam.Password = config.Password;
                        existingCam.IpAddress = config.IpAddress;
                        existingCam.SerialNumber = info.SerialNumber;
                        existingCam.Manufacturer = info.Manufacturer;
                        existingCam.Model = info.Model;
                        existingCam.FirmwareVersion = info.FirmwareVersion;
                        existingCam.Capabilities = JsonConvert.SerializeObject(info.Capabilities);
                        existingCam.Abilities = cameraAbilities;
                        existingCam.LastUpdated = config.LastUpdated;
                    }


                    // In each section below, a reported item is matched by token first on the
                    // parent and then on any child, and the match is updated in place. Sources
                    // come first so that child cameras created here are already in existingCams
                    // when configurations and profiles look for their owner.
                    if (config.VideoSources != null)
                    {
                        foreach (var videoSource in config.VideoSources)
                        {
                            var existingVideoSource = existing.VideoSources.FirstOrDefault(e => e.Token == videoSource.Token);
                            var childVideoSource = existingCams.SelectMany(e => e.VideoSources).FirstOrDefault(e => e.Token == videoSource.Token);

                            if (existingVideoSource != null)
                                existingVideoSource.Update(videoSource);
                            else if (childVideoSource != null)
                                childVideoSource.Update(videoSource);
                            else
                            {
                                videoSource.Name = "Video Source";
                                videoSource.CreatedOn = config.LastUpdated;
                                // An unmatched source becomes the parent's own source when the
                                // parent has none yet; otherwise it gets a new child camera,
                                // enabled only within the license count.
                                if (existing.VideoSources.Count > 0)
                                {
                                    var newLocalCam = CreateCamera(recordingServer, config, info, cameraAbilities, config.LastUpdated, videoSource);
                                    if (availableCameraSpaces < cameraLicense.CameraCount)
                                    {
                                        availableCameraSpaces++;
                                        newLocalCam.Enable = true;
                                    }

                                    newLocalCam.ParentCameraId = existing.Id;
                                    // The parent counts as #1 and existing children as the next
                                    // numbers. With two children, a parent named Lobby gets a new
                                    // child named "Lobby - #4".
                                    newLocalCam.Name = existing.Name + " - #" + (existingCams.Count + 2);
                                    // Adding the child to existingCams lets later sections attach
                                    // this source's configurations and profiles to it.
                                    existingCams.Add(newLocalCam);

                                    db.LocalCameras.Add(newLocalCam);
                                }
                                else
                                {
                                    videoSource.Camera = existing;
                                    existing.VideoSources.Add(videoSource);
                                }
                            }
                        }
                    }

                    if (config.VideoSourceConfigurations != null)
                    {
                        foreach (var videoSourceConfig in config.VideoSourceConfigurations)
                        {
                            var existingVideoSourceConfig = existing.VideoSourceConfigs.FirstOrDefault(e => e.Token == videoSourceConfig.Token);
                            var childVideoSourceConfig = existingCams.SelectMany(e => e.VideoSourceConfigs).FirstOrDefault(e => e.Token == videoSourceConfig.Token);

                            if (existingVideoSourceConfig != null)
                            {
                                existingVideoSourceConfig.Update(videoSourceConfig);
                                existingVideoSourceConfig.VideoSource = existing.VideoSources.FirstOrDefault(e => e.Token == videoSourceConfig.SourceToken);
                            }
                            else if (childVideoSourceConfig != null)
                            {
                                // A configuration matched on a child is moved to the child camera
                                // that owns its referenced source, and its source link is reset
                                // from that camera.
                                var existingVideoSourceCam = existingCams.FirstOrDefault(e => e.VideoSources.Any(e => e.Token == videoSourceConfig.SourceToken));

                                childVideoSourceConfig.LastUpdated = config.LastUpdated;
                                childVideoSourceConfig.Camera = existingVideoSourceCam;
                                childVideoSourceConfig.Update(videoSourceConfig);
                                childVideoSourceConfig.VideoSource = existingVideoSourceCam.VideoSources.FirstOrDefault(e => e.Token == videoSourceConfig.SourceToken);
                            }
                            else
                            {
                                // A new source configuration goes to the child camera that owns
                                // its source, or to the parent when no child does.
                                var existingCam = existingCams.FirstOrDefault(e => e.VideoSources.Any(e => e.Token == videoSourceConfig.SourceToken));
                                if (existingCam == null)
                                    existingCam = existing;

                                videoSourceConfig.CreatedOn = videoSourceConfig.LastUpdated;
                                videoSourceConfig.Camera = existingCam;
                                videoSourceConfig.VideoSource = existingCam.VideoSources.FirstOrDefault(e => e.Token == videoSourceConfig.SourceToken);
                                existingCam.VideoSourceConfigs.Add(videoSourceConfig);
                            }
                        }
                    }

                    if (config.VideoEncoderConfigurations != null)
                    {
                        foreach (var videoEncoderCfg in config.VideoEncoderConfigurations)
                        {
                            var existingVideoEncoder = existing.VideoEncoderConfigs.FirstOrDefault(e => e.Token == videoEncoderCfg.Token);
                            var childVideoEncoder = existingCams.SelectMany(e => e.VideoEncoderConfigs).FirstOrDefault(e => e.Token == videoEncoderCfg.Token);

                            if (existingVideoEncoder != null)
                                existingVideoEncoder.Update(videoEncoderCfg);
                            else if (childVideoEncoder != null)
                                childVideoEncoder.Update(videoEncoderCfg);
                            else
                            {
                                // A new encoder configuration is placed on the camera that owns
                                // the video source of the first profile using it, or on the parent
                                // when no profile or owning child is found.
                                var profile = config.Profiles?.FirstOrDefault(e => e.VideoEncoderConfigurationToken == videoEncoderCfg.Token);
                                var existingCam = profile == null ? null : existingCams.Where(e =>
                                    e.VideoSources.Any(f => f.Token == profile.VideoSourceToken)).FirstOrDefault();

                                if (existingCam == null)
                                    existingCam = existing;

                                videoEncoderCfg.CreatedOn = videoEncoderCfg.LastUpdated;
                                videoEncoderCfg.Camera = existingCam;
                                existingCam.VideoEncoderConfigs.Add(videoEncoderCfg);
                            }
                        }
                    }

                    if (config.AudioEncoderConfigurations != null)
                    {
                        foreach (var audioEncoderCfg in config.AudioEncoderConfigurations)
                        {
                            var existingAudioEncoder = existing.AudioEncoderConfigs.FirstOrDefault(e => e.Token == audioEncoderCfg.Token);
                            var childAudioEncoder = existingCams.SelectMany(e => e.AudioEncoderConfigs).FirstOrDefault(e => e.Token == audioEncoderCfg.Token);

                            if (existingAudioEncoder != null)
                                existingAudioEncoder.Update(audioEncoderCfg);
                            else if (childAudioEncoder != null)
                                childAudioEncoder.Update(audioEncoderCfg);
                            else
                            {
                                var profile = config.Profiles?.FirstOrDefault(e => e.AudioEncoderConfigurationToken == audioEncoderCfg.Token);
                                var existingCam = profile == null ? null : existingCams.Where(e =>
                                    e.VideoSources.Any(f => f.Token == profile.VideoSourceToken)).FirstOrDefault();

                                if (existingCam == null)
                                    existingCam = existing;

                                audioEncoderCfg.CreatedOn = audioEncoderCfg.LastUpdated;
                                audioEncoderCfg.Camera = existingCam;
                                existingCam.AudioEncoderConfigs.Add(audioEncoderCfg);
                            }
                        }
                    }

                    if (config.Analytics != null)
                    {
                        foreach (var analyticCfg in config.Analytics)
                        {
                            var existingAnalytics = existing.Analytics.FirstOrDefault(e => e.Token == analyticCfg.Token);
                            var childAnalytics = existingCams.SelectMany(e => e.Analytics).FirstOrDefault(e => e.Token == analyticCfg.Token);

                            if (existingAnalytics != null)
                                existingAnalytics.Update(analyticCfg);
                            else if (childAnalytics != null)
                                childAnalytics.Update(analyticCfg);
                            else
                            {
                                // When no profile uses the analytics, its own token serves as the
                                // source token, which is the same rule CreateCamera uses to keep
                                // unreferenced analytics with a source.
                                var profile = config.Profiles?.FirstOrDefault(e => e.AnalyticsToken == analyticCfg.Token);
                                var sourceToken = profile == null ? analyticCfg.Token : profile.VideoSourceToken;
                                var existingCam = existingCams.Where(e => e.VideoSources.Any(f => f.Token == sourceToken)).FirstOrDefault();

                                if (existingCam == null)
                                    existingCam = existing;

                                analyticCfg.CreatedOn = analyticCfg.LastUpdated;
                                analyticCfg.Camera = existingCam;
                                if (analyticCfg.CellMotion != null)
                                {
                                    analyticCfg.CellMotion.Analytics = analyticCfg;
                                    if (analyticCfg.CellMotion.Rules != null)
                                        foreach (var rule in analyticCfg.CellMotion.Rules)
                                            rule.Analytics = analyticCfg;
                                }

                                existingCam.Analytics.Add(analyticCfg);
                            }
                        }
                    }

                    if (config.Profiles != null)
                    {
                        foreach (var profile in config.Profiles)
                        {
                            var existingProfile = existing.Profiles.FirstOrDefault(e => e.Token == profile.Token);
                            var childProfile = existingCams.SelectMany(e => e.Profiles).FirstOrDefault(e => e.Token == profile.Token);

                            if (existingProfile != null)
                                existingProfile.Update(profile);
                            else if (childProfile != null)
                                childProfile.Update(profile);
                            else
                            {
                                // A new profile goes to the camera owning its video source, and
                                // its configuration links are resolved only within that camera's
                                // collections.
                                var existingCam = existingCams.FirstOrDefault(e => e.VideoSources.Any(f => f.Token == profile.VideoSourceToken));
                                if (existingCam == null)
                                    existingCam = existing;

                                profile.CreatedOn = profile.LastUpdated;
                                profile.Camera = existingCam;
                                profile.VideoSourceConfiguration = existingCam.VideoSourceConfigs.FirstOrDefault(e => e.Token == profile.VideoSourceConfigurationToken);
                                if (profile.VideoSourceConfiguration != null)
                                    profile.VideoSourceConfiguration.VideoSource = existingCam.VideoSources.FirstOrDefault(e => e.Token == profile.VideoSourceConfiguration.SourceToken);
                                if (existing.VideoEncoderConfigs != null)
                                    profile.VideoEncoderConfiguration = existingCam.VideoEncoderConfigs.FirstOrDefault(e => e.Token == profile.VideoEncoderConfigurationToken);
                                if (existing.AudioEncoderConfigs != null)
                                    profile.AudioEncoderConfiguration = existingCam.AudioEncoderConfigs.FirstOrDefault(e => e.Token == profile.AudioEncoderConfigurationToken);
                                if (existing.Analytics != null)
                                    profile.Analytics = existingCam.Analytics.FirstOrDefault(e => e.Token == profile.AnalyticsToken);
                                if (profile.PTZPresets != null)
                                    profile.PTZPresets.ForEach(e => e.Camera = existingCam);

                                profile.ScheduleId = null;
                                existingCam.Profiles.Add(profile);
                            }
                        }

                        // soft delete removed profiles
                        var deletedProfiles = existing.Profiles
                            .Where(e => !config.Profiles.Any(f => f.Token == e.Token))
                            .Union(existingCams.SelectMany(e => e.Profiles)
                            .Where(e => !config.Profiles.Any(f => f.Token == e.Token)));
                        
                        // Profiles on the parent or on any child whose token no longer appears in
                        // the report are soft deleted; the save that follows writes these marks
                        // together with all the updates above.
                        foreach(var exProfile in deletedProfiles)
                        {
                            ServiceExtensionHelpers.DoSoftDelete(exProfile);   
                        }
                        
                        await db.SaveChangesAsync();

                        // if no primary profile chosen, chose the one with highest resolution and framerate
                        if (!existing.PrimaryProfileId.HasValue)
                        {
                            // The highest-resolution enabled profile becomes primary and the next
                            // one secondary, with frame rate breaking ties. For profiles of 1920
                            // at 30, 1920 at 15 and 640 at 30, primary is 1920 at 30 and secondary
                            // 1920 at 15.
                            var orderedProfiles = existing.Profiles
                                .Where(e => e.Enable && e.DeletedOn == null)
                                .OrderByDescending(e => e.VideoEncoderConfiguration.ResolutionWidth)
                                .ThenByDescending(e => e.VideoEncoderConfiguration.FrameRateLimit)
                                .ToList();

                            existing.PrimaryProfile = orderedProfiles.FirstOrDefault();
                            if (orderedProfiles.Count > 1)
                                existing.SecondaryProfile = orderedProfiles.ElementAt(1);
                        }

                        // Each child camera without a primary profile gets one by the same
                        // ordering rule.
                        foreach (var cam in existingCams)
                        {
                            if (!cam.PrimaryProfileId.HasValue)
                            {
                                var orderedProfiles = cam.Profiles
                                    .Where(e => e.Enable && e.DeletedOn == null)
                                    .OrderByDescending(e => e.VideoEncoderConfiguration.ResolutionWidth)
                                    .ThenByDescending(e => e.VideoEncoderConfiguration.FrameRateLimit)
                                    .ToList();

                                cam.PrimaryProfile = orderedProfiles.FirstOrDefault();
                                if (orderedProfiles.Count > 1)
                                    cam.SecondaryProfile = orderedProfiles.ElementAt(1);
                            }
                        }
                    }

                    // This save also persists the new cameras, configurations and primary choices
                    // when config.Profiles was null and the earlier save was skipped.
                    await db.SaveChangesAsync();

                    // The returned map covers the profiles of the parent and of all child cameras,
                    // keyed by token. ToDictionary throws on a repeated token, which ends in the
                    // catch below with a null result.
                    var serverCameras = existing.Profiles.Union(existingCams.SelectMany(e => e.Profiles));
                    return new NewCameraResponse
                    {
                        Id = existing.Id,
                        LastUpdated = existing.LastUpdated.Value,
                        Profiles = serverCameras.ToDictionary(e => e.Token, e => e.Id)
                    };
                }
                else
                {
                    // For a device seen for the first time, every item's CreatedOn is copied from
                    // its own LastUpdated.
                    if (config.VideoSources != null)
                        foreach (var videoSource in config.VideoSources)
                            videoSource.CreatedOn = videoSource.LastUpdated;

                    if (config.VideoSourceConfigurations != null)
                        foreach (var videoCfg in config.VideoSourceConfigurations)
                            videoCfg.CreatedOn = videoCfg.LastUpdated;

                    if (config.VideoEncoderConfigurations != null)
                        foreach (var encoderCfg in config.VideoEncoderConfigurations)
                            encoderCfg.CreatedOn = encoderCfg.LastUpdated;

                    if (config.AudioEncoderConfigurations != null)
                        foreach (var encoderCfg in config.AudioEncoderConfigurations)
                            encoderCfg.CreatedOn = encoderCfg.LastUpdated;

                    if (config.Analytics != null)
                        foreach (var analyticCfg in config.Analytics)
                        {
                            analyticCfg.CreatedOn = analyticCfg.LastUpdated;
                            // Cell motion back-references are set here because CreateCamera wires
                            // them only for analytics it keeps per source.
                            if (analyticCfg.CellMotion != null)
                            {
                                analyticCfg.CellMotion.Analytics = analyticCfg;
                                if (analyticCfg.CellMotion.Rules != null)
                                    foreach (var rule in analyticCfg.CellMotion.Rules)
                                        rule.Analytics = analyticCfg;
                            }
                        }

                    var newCameras = new List<LocalCamera>();
                    // A device without reported sources becomes a single camera that carries all
                    // of the reported profiles.
                    if (config.VideoSources == null)
                    {
                        var newCamera = CreateCamera(recordingServer, config, info, cameraAbilities, config.LastUpdated);
                        if (availableCameraSpaces < cameraLicense.CameraCount)
                        {
                            availableCameraSpaces++;
                            newCamera.Enable = true;
                        }

                        newCameras.Add(newCamera);
                        db.LocalCameras.Add(newCamera);
                    }
                    else
                    {
                        // Each source becomes its own camera, and the first one is the
                        // ParentCamera of the rest. With three sources, a limit of 10 and 9
                        // cameras in use, only the first is enabled, and the second and third are
                        // its children.
                        foreach (var videoSource in config.VideoSources)
                        {
                            var newCamera = CreateCamera(recordingServer, config, info, cameraAbilities, config.LastUpdated, videoSource);
                            if (availableCameraSpaces < cameraLicense.CameraCount)
                            {
                                availableCameraSpaces++;
                                newCamera.Enable = true;
                            }

                            if (newCameras.Count > 0)
                                newCamera.ParentCamera = newCameras.First();

                            newCameras.Add(newCamera);
                            db.LocalCameras.Add(newCamera);
                        }
                    }

                    // The cameras and profiles are saved first; primary and secondary links are
                    // then set and saved separately, pointing at rows that already exist.
                    await db.SaveChangesAsync();

                    // Primary and secondary profiles are chosen per new camera with the same
                    // resolution and frame-rate ordering used for existing cameras.
                    if (config.Profiles != null && config.Profiles.Count > 0)
                    {
                        foreach (var cam in newCameras)
                        {
                            var orderedProfiles = cam.Profiles
                                .Where(e => e.Enable)
                                .OrderByDescending(e => e.VideoEncoderConfiguration.ResolutionWidth)
                                .ThenByDescending(e => e.VideoEncoderConfiguration.FrameRateLimit)
                                .ToList();

                            cam.PrimaryProfile = orderedProfiles.FirstOrDefault();
                            if (orderedProfiles.Count > 1)
                                cam.SecondaryProfile = orderedProfiles.ElementAt(1);
                        }
                    }
                    await db.SaveChangesAsync();

                    try
                    {
                        // Any stored thumbnail under the first new camera's id is deleted.
                        // Failures are ignored so that a snapshot problem does not fail the
                        // registration.
                        await _snapshotStorage.DeleteAsync(GetTenantId(),
                            SnapshotKey.ForCameraThumbnail(newCameras.First().Id));
                    }
                    catch (Exception)
                    {
                    }

                    // Id is the first camera, which is the parent when the device was split.
                    // Profiles maps every new camera's profile token to its saved id.
                    return new NewCameraResponse
                    {
                        Id = newCameras.First().Id,
                        LastUpdated = config.LastUpdated,
                        Profiles = newCameras.Where(e => e.Profiles != null).SelectMany(e => e.Profiles).ToDictionary(e => e.Token, e => e.Id)

                    };
                }
            }
            catch (Exception e)
            {
                // Any failure is logged with its message and stack trace, and the caller receives
                // null; changes saved before the failure remain in the database.
                _logger.LogError("Failed to receive NewCamera: " + e.Message);
                _logger.LogError(e.StackTrace);
            }

            return null;
        }
    }
}
