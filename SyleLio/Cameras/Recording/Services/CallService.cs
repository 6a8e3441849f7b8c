/*
 * Bridges call events pushed by a recording server to the people who can answer them, and carries
 * out the door and floor actions a caller asks for with tones. The constructor registers one
 * handler per event name on the recording session; each handler deserializes its JSON body, finds
 * the live call in the shared session map and updates the call log, the intercom status and the
 * linking triggers. Incoming creates the session, ringing pushes alerts to phones or SignalR
 * clients, answer and ringing-end withdraw those alerts, and hangup removes the session. The
 * public methods let a client preview, answer or hang up a call that is still in the map. Tone
 * codes set up on intercom calls raise an event whose handler unlocks doors or enables elevator
 * floors, then records an access notification.
 */
#nullable enable
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.ACE.Server;
using ProtectorNet.ACE.Triggers;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.BiDirectionalLink;
using ProtectorNet.Cameras.Abstract.Recording;
using ProtectorNet.Cameras.Common.Intercoms;
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.Cameras.Recording.Status;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Db.Intercoms;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayRequests;
using ProtectorNet.Locksets.SolriRex.Common.DTO;
using ProtectorNet.Locksets.Schlage.Common;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Notifications;
using ProtectorNet.NCE;
using ProtectorNet.Obsidian;
using ProtectorNet.Obsidian.Features;
using ProtectorNet.RealTime;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.StatusManager.Abstract;
using System.Collections.Concurrent;
using System.Text.Json;

namespace ProtectorNet.Cameras.Recording.Services
{
    /// <summary>
    /// One instance serves a single recording session: every database, status and notification call
    /// is scoped to that session's tenant, customer and server id.
    /// </summary>
    public class CallService : ICallService
    {
        private readonly ILogger<CallService> _logger;
        private readonly IStatusTracker _statusTracker;
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly IHubContext<NotificationHub> _notificationHub;
        private readonly IRealtimeSessionStore _realTimeSessionStore;
        private readonly ILinkingManager _linkingManager;
        /// <summary>
        /// The recording server whose events this service consumes; it also supplies the connection
        /// used to preview, answer and hang up calls.
        /// </summary>
        private readonly RecordingSession _recordingSession;
        private readonly IEngageLink _engageLink;
        private readonly IDSRAccessPointLink _dsrAccessPointLink;
        private readonly IWebServerLink _webServerLink;
        private readonly ObsidianSignalRClientV2 _obsidianSignalR;
        private readonly INotificationProcessor _notificationProcessor;
        /// <summary>
        /// Live calls keyed by CallId. Entries are added when a call comes in and removed on
        /// hangup, so every other handler and public method fails or logs an error for a call id
        /// that is not present here.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, CallSession> _callSessions = new();

        public CallService(
            ILogger<CallService> logger,
            IStatusTracker statusTracker,
            IRealtimeSessionStore realtimeSessionStore,
            IHubContext<NotificationHub> notificationHub,
            ILinkingManager linkingManager,
            IServiceScopeFactory serviceScopeFactory,
            IEngageLink engageLink,
            IDSRAccessPointLink dsrAccessPointLink,
            IWebServerLink webServerLink,
            ObsidianSignalRClientV2 obsidianSignalR,
            INotificationProcessor notificationProcessor,
            RecordingSession session
        )
        {
            _logger = logger;
            _statusTracker = statusTracker;
            _realTimeSessionStore = realtimeSessionStore;
            _notificationHub = notificationHub;
            _linkingManager = linkingManager;
            _serviceScopeFactory = serviceScopeFactory;
            _recordingSession = session;
            _engageLink = engageLink;
            _dsrAccessPointLink = dsrAccessPointLink;
            _webServerLink = webServerLink;
            _obsidianSignalR = obsidianSignalR;
            _notificationProcessor = notificationProcessor;

            // Handlers are attached by event name here, so the service receives call events from
            // the moment it is built; the results of TryRegisterCallback are not checked.
            _recordingSession.TryRegisterCallback("CallIncoming", OnCallIncoming);
            _recordingSession.TryRegisterCallback("CallRinging", OnCallRinging);
            _recordingSession.TryRegisterCallback("CallRingingEnd", OnCallRingingEnd);
            _recordingSession.TryRegisterCallback("CallAnswer", OnCallAnswer);
            _recordingSession.TryRegisterCallback("CallDTMFTone", OnCallDTMFTone);
            _recordingSession.TryRegisterCallback("CallHangup", OnCallHangup);
        }

        /// <summary>
        /// Looks up a live call only in the in-memory map, so a call that has already hung up
        /// returns false even though its log row still exists.
        /// </summary>
        public bool TryGetCall(Guid callId, out ICallSession? session)
        {
            session = null;
            if (!_callSessions.TryGetValue(callId, out var eSession))
                return false;
            session = eSession;
            return true;
        }

        /// <summary>
        /// Both checks run before the request is forwarded: the call must still be live, and the
        /// requested destination must still be listed among the ringing recipients of that type.
        /// </summary>
        public async Task<string?> PreviewCall(AnswerCallRequest request)
        {
            _logger.LogInformation("Answer Call CallId={callId} DestType={destType} DestId={destId}", request.CallId, request.Type, request.DestId);

            if (!_callSessions.TryGetValue(request.CallId, out var callSession))
                throw new ArgumentOutOfRangeException(nameof(request.CallId), "Call session not found.");

            // A recipient leaves RingingRecipients when its ringing ends, so a client that asks
            // after its ring timed out is refused as a missed call rather than reaching the
            // recording server.
            if (!callSession.RingingRecipients.Any(e => e.Type == request.Type && e.RecipientIds.Contains(request.DestId)))
                throw new ArgumentOutOfRangeException(nameof(request.DestId), "Call was missed");

            return await _recordingSession.Connection.PreviewCall(request);
        }

        /// <summary>
        /// Applies the same live-call and still-ringing checks as PreviewCall, then lets the
        /// recording server connect the call; the session and log update later when the CallAnswer
        /// event arrives.
        /// </summary>
        public async Task<string?> AnswerCall(AnswerCallRequest request)
        {
            _logger.LogInformation("Answer Call CallId={callId} DestType={destType} DestId={destId}", request.CallId, request.Type, request.DestId);

            if (!_callSessions.TryGetValue(request.CallId, out var callSession))
                throw new ArgumentOutOfRangeException(nameof(request.CallId), "Call session not found.");

            if (!callSession.RingingRecipients.Any(e => e.Type == request.Type && e.RecipientIds.Contains(request.DestId)))
                throw new ArgumentOutOfRangeException(nameof(request.DestId), "Call was missed");

            return await _recordingSession.Connection.AnswerCall(request);
        }

        /// <summary>
        /// Hangup is forwarded to the recording server; the session itself is only removed when the
        /// server's CallHangup event comes back.
        /// </summary>
        public async Task HangupCall(Guid callId, CallDestinationType destType, int destId)
        {
            _logger.LogInformation("Hangup Call CallId={callId} DestType={destType} DestId={destId}", callId, destType, destId);

            if (!_callSessions.TryGetValue(callId, out var callSession))
                throw new ArgumentOutOfRangeException(nameof(callId), "Call session not found.");

            // Before a call is answered, any destination may hang it up. Once answered, only the
            // answering party may: the session keeps DestinationId as a string, so destId 17 must
            // match the stored "17".
            if (callSession.State == CallState.Active && (callSession.DestinationType != destType || callSession.DestinationId != destId.ToString()))
                throw new ArgumentOutOfRangeException(nameof(destId), "Incorrect Call Id");

            await _recordingSession.Connection.HangupCall(callId);
        }

        #region Event Handlers

        /// <summary>
        /// Returns true once the call is set up and false when the body cannot be read or the
        /// intercom is unknown; the session and call log are created in either of the later cases.
        /// </summary>
        private async Task<object> OnCallIncoming(string json)
        {
            var body = JsonSerializer.Deserialize<CallIncomingBody>(json);
            if (body == null)
            {
                _logger.LogError("Failed to deserialize the body of CallIncoming");
                return false;
            }

            // The session is stored before any database work, so events that arrive while the
            // lookups below are still running can already find the call.
            var callSession = new CallSession(body);
            // TryAdd leaves an existing entry in place if the same CallId arrives twice; the new
            // session is still used for the rest of this handler.
            _callSessions.TryAdd(body.CallId, callSession);

            // Each handler opens its own tenant database context and disposes it when the handler
            // ends.
            using var db = await GetDb();

            // Check if there's an assigned apartment
            if (body.SourceType == CallSourceType.Intercom)
            {
                // Links the call to an apartment through the forward list whose extension was
                // dialled, restricted to the apartment entry for this intercom; only the first
                // match is taken and soft-deleted apartments are skipped.
                var apt = await db.ForwardLists
                    .FilterSoftDeleted()
                    .Where(e => e.Extension == body.Extension)
                    .SelectMany(e => e.Apartments)
                    .Where(e => e.IntercomId == body.SourceId && e.Apartment.DeletedOn == null)
                    .Select(e => e.Apartment)
                    .FirstOrDefaultAsync();

                if (apt != null)
                {
                    callSession.ApartmentId = apt.Id;
                    callSession.ApartmentName = apt.Name;
                }
            }

            // Save call log
            db.CallLogs.Add(new CallLog
            {
                Id = callSession.CallId,
                RecordingServerId = _recordingSession.Id,
                SourceType = callSession.SourceType,
                SourceId = callSession.SourceId,
                Extension = callSession.Extension,
                ApartmentId = callSession.ApartmentId,
                State = CallState.Initiated,
                CallTime = DateTime.UtcNow,
            });
            // The log row is saved before the intercom lookup, so a call from an unknown intercom
            // still leaves an Initiated entry.
            await db.SaveChangesAsync();

            // Name, status, triggers and tone codes are only set up for intercom sources; other
            // source types get just the session and log row.
            if (body.SourceType == CallSourceType.Intercom)
            {
                var intercom = await db.Intercoms
                    .Include(e => e.Integration)
                    .FilterSoftDeleted()
                    .Where(e => e.Id == callSession.SourceId && e.Integration.RecordingServerId == _recordingSession.Id)
                    .FirstOrDefaultAsync();

                // The intercom must belong to an integration on this recording server; otherwise
                // the handler stops here and no tone codes are registered for the call.
                if (intercom == null)
                {
                    _logger.LogError("Recording Server sent incoming call with unknown intercom id {SourceId}", callSession.SourceId);
                    return false;
                }

                callSession.SourceName = intercom.Name;

                // Update status
                var intercomStatus = _recordingSession.Status.GetOrAddChild(_statusTracker, StatusEntityCategory.Intercom, body.SourceId, intercom.Integration.IntegrationType.ToString());
                // The status child is created on demand with the integration type as its kind, and
                // the ringing state is only set when the child is an intercom status entity.
                if (intercomStatus is IntercomStatusEntity ise)
                    ise.CallStatus = IntercomCallStatus.Ringing;

                // Linking rules for the intercom see the call starting only after its name and
                // status are in place.
                await _linkingManager.TriggerIntercom(_recordingSession, IntercomTriggers.CallOutbound, callSession);

                // Setup DTMF
                var doorAssocs = await db.Intercoms
                    .FilterSoftDeleted()
                    .Where(e => e.Id == body.SourceId)
                    .SelectMany(e => e.Doors)
                    .Select(e => new DTMFAction { Code = e.DTMFCode, Delay = e.UnlockDelay, DoorId = e.DoorId })
                    .ToListAsync();

                var floorAssocs = await db.Intercoms
                    .FilterSoftDeleted()
                    .Where(e => e.Id == body.SourceId)
                    .SelectMany(e => e.Elevators)
                    .Select(e => new DTMFAction { Code = e.DTMFCode, Delay = e.UnlockDelay, ElevatorId = e.ElevatorId })
                    .ToListAsync();

                // Door and elevator actions are registered on the session together, and the
                // handler below runs whenever the session reports a matching tone sequence.
                foreach (var action in doorAssocs.Union(floorAssocs))
                    callSession.RegisterDTMFCode(action);

                // Subscribed once per incoming intercom call, on that call's own session, so each
                // action event carries its session as the sender.
                callSession.OnDTMFAction += CallSession_OnDTMFAction;
            }

            _logger.LogDebug("{recordingServerName} received call {callId} from {sourceType} {sourceId} to {extension}",
                _recordingSession.Name, body.CallId, body.SourceType, body.SourceId, body.Extension);

            return true;
        }

        /// <summary>
        /// Returns a CallRingResponse to the recording server: Error when the body, call or
        /// destination cannot be resolved, Offline when nobody could be reached, Success otherwise.
        /// </summary>
        private async Task<object> OnCallRinging(string json)
        {
            var body = JsonSerializer.Deserialize<CallRingingBody>(json);
            if (body == null)
            {
                _logger.LogError("Failed to deserialize the body of CallRinging");
                return CallRingResponse.Error;
            }

            if (!_callSessions.TryGetValue(body.CallId, out var callSession))
            {
                _logger.LogError($"Call session with ID {body.CallId} not found.");
                return null;
            }

            // The destination number is parsed as a database id only for a non-default destination
            // type. A number such as "42" gives id 42; text that does not parse leaves id at 0,
            // and the lookups then search for id 0.
            var id = 0;
            if (body.DestType != default)
                int.TryParse(body.Number, out id);

            // ids gathers the users or administrators actually notified and is handed to the
            // session with the ringing body.
            using var db = await GetDb();
            var ids = new List<int>();
            // Destination types without a case here notify nobody but still reach the Success
            // return with an empty ids list.
            switch (body.DestType)
            {
                // Ring mobile
                case CallDestinationType.MobileCredential:
                    // Finds the user's mobile-key cards, BLE or cellular, that have a push token;
                    // a user with several such cards is rung on each device and counted once in
                    // ids.
                    var cards = await db.Users
                        .FilterSoftDeleted()
                        .Where(e => e.Id == id)
                        .SelectMany(e => e.Cards)
                        .Include(e => e.MobileCredential)
                        .FilterSoftDeleted()
                        .Where(e => (e.CredentialType == CredentialType.WLMobileCredential || e.CredentialType == CredentialType.MobileCredential)
                            && e.MobileCredential.PushToken != null)
                        .ToListAsync();

                    // The Calls feature of the SignalR client is required to push to phones;
                    // without it the whole ring is reported as an error.
                    var callFeature = _obsidianSignalR.GetFeature<Calls>();
                    if (callFeature == null)
                    {
                        _logger.LogError("Unable to retrieve Calls Obsidian feature");
                        return CallRingResponse.Error;
                    }

                    foreach (var card in cards)
                    {
                        if (!ids.Contains(card.UserId.Value))
                            ids.Add(card.UserId.Value);

                        // iOS devices are rung through their VoIP token and all other device types
                        // through their push token.
                        var token = card.MobileCredential.DeviceType == "ios"
                            ? card.MobileCredential.VoipToken
                            : card.MobileCredential.PushToken;

                        // Each device receives the call's source, name, extension, video support
                        // and the ring timeout taken from the recording server's request.
                        await callFeature.PushCallRinging(body.CallId, token, card.MobileCredential.DeviceType,
                            callSession.SourceType, callSession.SourceId, callSession.SourceName, callSession.Extension,
                            callSession.SourceSupportsVideo, body.Timeout);
                    }
                    break;

                // Ring admin
                case CallDestinationType.Administrator:
                    // A single administrator is rung through their live SignalR connections; a
                    // missing administrator is an error, while an administrator with no live
                    // session counts as offline.
                    var admin = await db.Administrators
                        .Include(e => e.Credentials)
                        .FilterSoftDeleted()
                        .Where(e => e.Id == id)
                        .FirstOrDefaultAsync();

                    if (admin == null)
                        return CallRingResponse.Error;

                    // Any result other than Success is reported as Offline and leaves the session
                    // untouched for this destination.
                    var response = await NotifyAdminRinging(admin, callSession, body);
                    if (response != CallRingResponse.Success)
                        return CallRingResponse.Offline;
                    ids.Add(admin.Id);
                    break;

                // Ring security group
                case CallDestinationType.SecurityGroup:
                    // Loads the group with each member administrator and their credentials, so
                    // every member's username is available for the realtime session lookup.
                    var securityGroup = await db.SecurityGroups
                        .Include(e => e.Administrators)
                            .ThenInclude(e => e.Administrator)
                            .ThenInclude(e => e.Credentials)
                        .FilterSoftDeleted()
                        .Where(e => e.Id == id)
                        .FirstOrDefaultAsync();

                    if (securityGroup == null)
                        return CallRingResponse.Error;

                    // The group counts as reached if at least one member has a live session; only
                    // those members go into ids, and if none are online the ring reports Offline.
                    var success = false;
                    foreach (var secAdmin in securityGroup.Administrators)
                    {
                        response = await NotifyAdminRinging(secAdmin.Administrator, callSession, body);
                        if (response == CallRingResponse.Success)
                        {
                            success = true;
                            ids.Add(secAdmin.AdministratorId);
                        }
                    }
                    if (!success)
                        return CallRingResponse.Offline;
                    break;
            }

            _logger.LogDebug("Call {callId} ringing {destType} {number}. Notified {count} entities.",
                body.CallId, body.DestType, body.Number, ids.Count);

            // Only reached here on success, so the session records the ringing destination only
            // when someone was actually notified.
            callSession.OnRinging(body, ids);

            return CallRingResponse.Success;
        }

        /// <summary>
        /// Ends ringing for one destination: the recipient is matched by destination type and
        /// number, its devices or clients are told the call ended, and it is then removed so
        /// preview and answer requests for it are refused.
        /// </summary>
        private async Task<object> OnCallRingingEnd(string json)
        {
            var body = JsonSerializer.Deserialize<CallRingingEndBody>(json);
            if (body == null)
            {
                _logger.LogError("Failed to deserialize the body of CallRingingEnd");
                return null;
            }

            if (!_callSessions.TryGetValue(body.CallId, out var callSession))
            {
                _logger.LogError($"Call session with ID {body.CallId} not found.");
                return null;
            }

            // No matching recipient, for example a destination that was never successfully rung,
            // ends the handler without notifying anyone.
            var recipient = callSession.RingingRecipients
                .FirstOrDefault(e => e.Type == body.DestType && e.Number == body.Number);
            if (recipient == null)
                return null;

            using var db = await GetDb();
            // Notification runs before removal because NotifyCallEnd needs the recipient's ids to
            // find whom to tell.
            await NotifyCallEnd(db, callSession, recipient);
            callSession.RingingRecipients.Remove(recipient);

            _logger.LogDebug("Call {CallId} ringing ended for {DestType} {Number}", body.CallId, body.DestType, body.Number);
            return null;
        }

        /// <summary>
        /// Records the answer in the session and log, withdraws the ringing alert from every
        /// recipient still listed, and marks the intercom active.
        /// </summary>
        private async Task<object> OnCallAnswer(string json)
        {
            var body = JsonSerializer.Deserialize<CallAnswerBody>(json);
            if (body == null)
            {
                _logger.LogError("Failed to deserialize the body of CallAnswer");
                return null;
            }

            if (!_callSessions.TryGetValue(body.CallId, out var callSession))
            {
                _logger.LogError($"Call session with ID {body.CallId} not found.");
                return null;
            }

            // The session must be updated first: the log row below copies its destination type,
            // destination id and answer time.
            callSession.OnAnswer(body);

            using var db = await GetDb();
            // The log row is looked up by CallId; if it is absent the answer still proceeds, it
            // just is not persisted.
            var callLog = await db.CallLogs.FirstOrDefaultAsync(e => e.Id == callSession.CallId);
            if (callLog != null)
            {
                callLog.State = CallState.Answered;
                callLog.DestinationType = callSession.DestinationType;
                callLog.DestinationId = callSession.DestinationId;
                callLog.AnswerTime = callSession.AnswerTime;
                await db.SaveChangesAsync();
            }

            // Every remaining recipient, including the one who answered, gets a call-end notice
            // flagged as answered, so other devices stop ringing.
            foreach (var recipient in callSession.RingingRecipients)
                await NotifyCallEnd(db, callSession, recipient, true);

            if (callSession.SourceType == CallSourceType.Intercom)
            {
                // Unlike the incoming handler, no integration type is passed here when the status
                // child is fetched or created.
                var intercomStatus = _recordingSession.Status.GetOrAddChild(_statusTracker, StatusEntityCategory.Intercom, callSession.SourceId);
                if (intercomStatus is IntercomStatusEntity ise)
                {
                    ise.CallStatus = IntercomCallStatus.Active;
                    ise.CallStartTime = DateTime.UtcNow;
                }

                // Linking rules fire after the status shows the call active with its start time.
                await _linkingManager.TriggerIntercom(_recordingSession, IntercomTriggers.CallAnswer, callSession);
            }

            _logger.LogDebug("Call {CallId} answered by {DestType} {Number}", body.CallId, body.DestType, body.Number);
            return null;
        }

        /// <summary>
        /// Passes each tone to the session, which decides whether a registered code is complete and
        /// raises the DTMF action event; intercom linking rules are told about every tone
        /// regardless.
        /// </summary>
        private async Task<object> OnCallDTMFTone(string json)
        {
            var body = JsonSerializer.Deserialize<CallDTMFToneBody>(json);
            if (body == null)
            {
                _logger.LogError("Failed to deserialize the body of CallDTMFTone");
                return null;
            }

            if (!_callSessions.TryGetValue(body.CallId, out var callSession))
            {
                _logger.LogError($"Call session with ID {body.CallId} not found.");
                return null;
            }

            callSession.OnDTMFTone(body);

            if (callSession.SourceType == CallSourceType.Intercom)
                await _linkingManager.TriggerIntercom(_recordingSession, IntercomTriggers.CallDTMF, callSession);

            _logger.LogDebug("Call {CallId} DTMF Tone {Tone}", body.CallId, body.Tone);
            return null;
        }

        /// <summary>
        /// Removes the call from the live map, stops any remaining ringing, writes the final state
        /// and duration to the log, and returns the intercom to idle.
        /// </summary>
        private async Task<object> OnCallHangup(string json)
        {
            // The database context is opened before the body is checked, so it is created and
            // disposed even when deserialization fails.
            using var db = await GetDb();

            var body = JsonSerializer.Deserialize<CallHangupBody>(json);
            if (body == null)
            {
                _logger.LogError("Failed to deserialize the body of CallHangup");
                return null;
            }

            // TryRemove both finds and detaches the session, so later events or requests for this
            // CallId no longer see it.
            if (!_callSessions.TryRemove(body.CallId, out var callSession))
            {
                _logger.LogError($"Call session with ID {body.CallId} not found.");
                return null;
            }

            // Ringing alerts are withdrawn only for ringing or answered (Active) calls, judged by
            // the state before OnHangup runs below.
            if (callSession.State == CallState.Ringing || callSession.State == CallState.Active)
            {
                // Notify to stop ringing
                foreach (var recipient in callSession.RingingRecipients)
                    await NotifyCallEnd(db, callSession, recipient);
            }

            callSession.OnHangup(body);

            // Call log
            var callLog = await db.CallLogs.FirstOrDefaultAsync(e => e.Id == callSession.CallId);
            // The log takes the state the session holds after OnHangup. Duration is stored as
            // whole seconds, truncated by the int cast: 12.8 seconds is saved as 12, and it is
            // left unchanged when the session has no duration.
            if (callLog != null)
            {
                callLog.State = callSession.State;
                if (callSession.Duration.HasValue)
                    callLog.Duration = (int)callSession.Duration.Value.TotalSeconds;
                await db.SaveChangesAsync();
            }

            if (callSession.SourceType == CallSourceType.Intercom)
            {
                // The intercom is set back to idle and linking rules are told the call ended; as
                // in the answer handler, no integration type is passed here.
                var intercomStatus = _recordingSession.Status.GetOrAddChild(_statusTracker, StatusEntityCategory.Intercom, callSession.SourceId);
                if (intercomStatus is IntercomStatusEntity ise)
                    ise.CallStatus = IntercomCallStatus.Idle;

                await _linkingManager.TriggerIntercom(_recordingSession, IntercomTriggers.CallHangup, callSession);
            }

            _logger.LogDebug("Call {CallId} hung up", body.CallId);
            return null;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Reaches an administrator only through their realtime session, looked up by the recording
        /// session's tenant and the administrator's username. Every open SignalR connection gets
        /// the same CallRinging message, and Success is returned even when that session holds no
        /// connections.
        /// </summary>
        private async Task<CallRingResponse> NotifyAdminRinging(Administrator admin, CallSession session, CallRingingBody body)
        {
            // Offline here is what the ringing handler turns into an Offline answer for
            // administrators and a skipped member for security groups.
            if (!_realTimeSessionStore.TryGetSession(_recordingSession.TenantId, admin.Credentials.Username, out var adminSession))
                return CallRingResponse.Offline;

            foreach (var conn in adminSession!.Connections)
                await _notificationHub.Clients.Client(conn.ConnectionId).SendAsync("CallRinging",
                    body.CallId, _recordingSession.Id, session.SourceType, session.SourceId, session.SourceName,
                    session.Extension, session.ApartmentId, session.ApartmentName,
                    session.SourceSupportsVideo, body.Timeout);

            return CallRingResponse.Success;
        }

        /// <summary>
        /// Sends CallEnd with the call id, recording server id and the answered flag to every
        /// connection of the administrator's realtime session; callers ignore the returned status.
        /// </summary>
        private async Task<CallRingResponse> NotifyAdminCallEnd(Administrator admin, ICallSession session, bool answered = false)
        {
            if (!_realTimeSessionStore.TryGetSession(_recordingSession.TenantId, admin.Credentials.Username, out var adminSession))
                return CallRingResponse.Offline;

            foreach (var conn in adminSession!.Connections)
                await _notificationHub.Clients.Client(conn.ConnectionId).SendAsync("CallEnd", session.CallId, _recordingSession.Id, answered);

            return CallRingResponse.Success;
        }

        /// <summary>
        /// Recipients only hold ids, so the entities are loaded again here to find the devices or
        /// connections to tell; unknown recipient types do nothing.
        /// </summary>
        private async Task NotifyCallEnd(MainDatabaseContext db, ICallSession callSession, Recipient recipient, bool answered = false)
        {
            switch (recipient.Type)
            {
                case CallDestinationType.MobileCredential:
                    // The mobile-key cards, BLE or cellular, with a push token are loaded here, as the ringing
                    // found them, and each is sent a call-end push through that push token.
                    var cards = await db.Users
                        .FilterSoftDeleted()
                        .Where(e => recipient.RecipientIds.Contains(e.Id))
                        .SelectMany(e => e.Cards)
                        .Include(e => e.MobileCredential)
                        .Where(e => (e.CredentialType == CredentialType.WLMobileCredential || e.CredentialType == CredentialType.MobileCredential)
                            && e.MobileCredential.PushToken != null)
                        .ToListAsync();

                    var callFeature = _obsidianSignalR.GetFeature<Calls>();
                    if (callFeature != null)
                    {
                        foreach (var card in cards)
                            await callFeature.PushCallEnd(callSession.CallId, card.MobileCredential.PushToken, answered);
                    }
                    break;

                case CallDestinationType.Administrator:
                    // FirstOrDefaultAsync picks one administrator from the recipient's ids, and
                    // nothing is sent if none is found.
                    var admin = await db.Administrators
                        .Include(e => e.Credentials)
                        .FilterSoftDeleted()
                        .Where(e => recipient.RecipientIds.Contains(e.Id))
                        .FirstOrDefaultAsync();

                    if (admin != null)
                        await NotifyAdminCallEnd(admin, callSession, answered);
                    break;

                case CallDestinationType.SecurityGroup:
                    // One security group is loaded from the recipient's ids, and each of its
                    // member administrators is sent a call-end notice.
                    var securityGroup = await db.SecurityGroups
                        .Include(e => e.Administrators)
                            .ThenInclude(e => e.Administrator)
                            .ThenInclude(e => e.Credentials)
                        .FilterSoftDeleted()
                        .Where(e => recipient.RecipientIds.Contains(e.Id))
                        .FirstOrDefaultAsync();

                    if (securityGroup != null)
                    {
                        foreach (var secAdmin in securityGroup.Administrators)
                            await NotifyAdminCallEnd(secAdmin.Administrator, callSession, answered);
                    }
                    break;
            }
        }

        /// <summary>
        /// Resolves the tenant database for this recording session's tenant through a service scope
        /// created for each call; callers own the returned context and dispose it with using.
        /// </summary>
        private async Task<MainDatabaseContext> GetDb()
        {
            var serviceProvider = _serviceScopeFactory.CreateScope();
            var tenantDbLocator = serviceProvider.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            return await tenantDbLocator.LocateDatabase(_recordingSession.TenantId);
        }

        /// <summary>
        /// Runs when a call session reports a completed tone code: after the configured delay it
        /// unlocks the linked door and, for calls tied to an apartment, enables that apartment's
        /// floor on the linked elevator. Being an event handler, every failure is caught and logged
        /// below so none escapes to the caller.
        /// </summary>
        private async void CallSession_OnDTMFAction(object? sender, DTMFAction action)
        {
            // The sender should be the raising session; if it is not a CallSession, callSession is
            // null and the notification and elevator steps are skipped.
            var callSession = sender as CallSession;

            try
            {
                using var db = await GetDb();

                // The delay is waited out after the database context is opened, and is handed to
                // Task.Delay, which reads an int as milliseconds.
                if (action.Delay > 0)
                    await Task.Delay(action.Delay);

                if (action.DoorId.HasValue)
                {
                    var door = await db.AllDoors
                        .Include(e => e.ParentPanel)
                            .ThenInclude(e => e.Site)
                        .FilterSoftDeleted()
                        .Where(e => e.Id == action.DoorId)
                        .FirstOrDefaultAsync();

                    if (door == null)
                    {
                        _logger.LogWarning("No door found with identifier {DoorId} to unlock from call {CallId}",
                            action.DoorId.Value, callSession?.CallId);
                        return;
                    }
                    else
                    {
                        // The parent panel's model string selects how the door is released, and
                        // the door and panel objects are cast to the matching lockset types for
                        // the first two cases.
                        var panelModel = door.ParentPanel.PanelModel;
                        switch (panelModel)
                        {
                            // A momentary unlock is sent through the gateway using its long serial
                            // number and the lock's link id; if no gateway is connected, nothing
                            // is sent but the notification below is still raised.
                            case "Engage-Gateway":
                                if (_engageLink.Gateway != null)
                                {
                                    await _engageLink.Gateway.EdgeDeviceLockControl(_recordingSession.TenantId,
                                        ((SchlageGateway)door.ParentPanel).SerialNumberLong,
                                        ((SchlageLock)door).LinkId,
                                        new EngageLockState { NextLockState = "momentaryUnlock" });
                                }
                                break;
                            // Assa locksets are released with a momentary unlock through the
                            // access point link.
                            case "Assa-Lockset":
                                await _dsrAccessPointLink.LockControl(_recordingSession.TenantId,
                                        (DSRAccessPoint)door,
                                        AssaLockControl.MomentaryUnlock);
                                break;
                            // Any other panel model is pulsed by panel MAC address and the door's
                            // index on that panel; a door with no index is sent as index 0.
                            default:
                                _webServerLink.PulseDoors(_recordingSession.TenantId, new Dictionary<string, List<int>>
                                {
                                    [door.ParentPanel.PanelMacAddress] = new List<int> { door.IndexOnPanel.GetValueOrDefault() }
                                });
                                break;
                        }

                        // Access notifications are only raised for intercom calls, with the event
                        // time converted into the site's time zone for the customer-facing
                        // timestamp.
                        if (callSession?.SourceType == CallSourceType.Intercom)
                        {
                            var timeZoneInfo = ProtectorNet.SystemTimeZoneHelper.FindTimeZoneByStandardName(door.ParentPanel.Site.TimeZone);
                            var customerDateTime = TimeZoneInfo.ConvertTime(DateTime.UtcNow, TimeZoneInfo.Utc, timeZoneInfo);
                            var context = new CreateNotificationContext(_recordingSession.CustomerId, door.ParentPanel.PartitionId, DateTime.UtcNow, customerDateTime)
                                .WithStateType("INTERCOM_ACCESS_GRANTED")
                                .WithStateVal(new object[] { "PHONE", callSession.Extension, callSession.DestinationId })
                                .AddIntercom(callSession.SourceId)
                                .AddPanel(door.ParentPanel)
                                .AddDoor(door)
                                .AddCallLog(callSession.CallId);

                            // The apartment is attached only when the incoming call matched one
                            // through the forward list.
                            if (callSession.ApartmentId.HasValue)
                                context.AddApartment(callSession.ApartmentId.Value);

                            var notification = context.Finalize();
                            await _notificationProcessor.Process(_recordingSession.TenantId, notification);
                        }
                    }
                }

                // Floors are only granted for a call linked to an apartment; a door action whose
                // door was missing returned earlier and never reaches this step.
                if (action.ElevatorId.HasValue && callSession != null && callSession.ApartmentId.HasValue)
                {
                    var elev = await db.Elevators
                        .Include(e => e.ParentPanel)
                        .FilterSoftDeleted()
                        .Where(e => e.Id == action.ElevatorId)
                        .FirstOrDefaultAsync();

                    if (elev == null)
                        return;

                    var apt = await db.Apartments
                        .FilterSoftDeleted()
                        .Where(e => e.Id == callSession.ApartmentId)
                        .FirstOrDefaultAsync();

                    if (apt == null)
                        return;

                    // The floor is chosen by matching the apartment's floor number against the
                    // floors of this elevator; any missing elevator, apartment or floor ends the
                    // handler silently.
                    var floor = await db.Floors.FilterSoftDeleted()
                        .Where(e => e.FloorNumber == apt.Floor && e.ParentlId == elev.Id)
                        .FirstOrDefaultAsync();

                    if (floor == null)
                        return;

                    // The relay address is built as (ExpanderIndex - 1) * 8 + RelayIndex, so
                    // expander 2 relay 3 becomes 11; it is keyed by the elevator panel's MAC
                    // address and unlocked for one timed minute.
                    _webServerLink.OverrideFloors(_recordingSession.TenantId, new Dictionary<string, List<int>>
                    {
                        [elev.ParentPanel.PanelMacAddress] = new List<int> { (floor.ExpanderIndex - 1) * 8 + floor.RelayIndex }
                    }, FloorTimeZoneMode.Unlock, OverrideTypes.Time, 1);

                    // Same intercom-only access notification as for doors, but it carries the
                    // elevator and floor instead of a door.
                    if (callSession?.SourceType == CallSourceType.Intercom)
                    {
                        var timeZoneInfo = ProtectorNet.SystemTimeZoneHelper.FindTimeZoneByStandardName(elev.ParentPanel.Site.TimeZone);
                        var customerDateTime = TimeZoneInfo.ConvertTime(DateTime.UtcNow, TimeZoneInfo.Utc, timeZoneInfo);
                        var context = new CreateNotificationContext(_recordingSession.CustomerId, elev.ParentPanel.PartitionId, DateTime.UtcNow, customerDateTime)
                            .WithStateType("INTERCOM_ACCESS_GRANTED")
                            .WithStateVal(new object[] { "PHONE", callSession.Extension, callSession.DestinationId })
                            .AddIntercom(callSession.SourceId)
                            .AddPanel(elev.ParentPanel)
                            .AddFloor(elev, floor)
                            .AddCallLog(callSession.CallId);

                        if (callSession.ApartmentId.HasValue)
                            context.AddApartment(callSession.ApartmentId.Value);

                        var notification = context.Finalize();
                        await _notificationProcessor.Process(_recordingSession.TenantId, notification);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Exception on DTMF Action on Call " + callSession?.CallId);
            }
        }

        #endregion
    }
}
