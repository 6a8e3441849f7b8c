/*
 * Exposes mobile-app endpoints under /api/Mobile/Calls that let a signed-in user answer, preview,
 * hang up and inspect a call held by a recording-server session, and unlock a door or elevator
 * floor linked to the calling intercom. Every action opens the tenant database, resolves the
 * caller's user card and tenant, then finds the session that owns the call id through the
 * recording session store. Unlock actions also check that the call is addressed to or ringing this
 * user, read live status to refuse lockdowns, and then, in a background task, wait the configured
 * delay, send the unlock and raise an intercom access-granted notification. The controller keeps
 * no state between requests; everything it touches comes from injected services.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using ProtectorNet.ACE;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.BiDirectionalLink;
using ProtectorNet.Cameras.Abstract.Recording;
using ProtectorNet.Cameras.Common.Intercoms;
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Db;
using ProtectorNet.Db.Intercoms;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.Notifications;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Controllers.IntercomService;
using ProtectorNet.WebAPI.UserControllers.UserCallService;

namespace ProtectorNet.WebAPI.UserControllers.UserCallService
{
    [Route("[controller]")]
    [Authorize(AuthenticationSchemes = "user-access")]
    public class UserCallService : UserServiceBase
    {
        /// <summary>
        /// Looks up sessions by tenant id plus call id; every action that finds a call starts here.
        /// </summary>
        private readonly IRecordingSessionStore _recServerSessionStore;
        /// <summary>
        /// Supplies live door, elevator and floor status entities, addressed as children of a
        /// panel.
        /// </summary>
        private readonly IStatusTracker _statusTracker;
        /// <summary>
        /// Used only to send elevator floor overrides; door unlocks go through the dispatcher
        /// instead.
        /// </summary>
        private readonly IWebServerLink _webLink;
        private readonly INotificationProcessor _notificationProcessor;
        /// <summary>
        /// Gives the status child id for a door, says whether a door is an integration door, and
        /// performs the pulse.
        /// </summary>
        private readonly DoorPulseDispatcher _doorPulseDispatcher;

        /// <summary>
        /// Tenant, database, linking and admin-activity dependencies go to the base class; the rest
        /// are kept for the call actions.
        /// </summary>
        public UserCallService(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator,
            ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory, IRecordingSessionStore recordingSessionStore,
            IStatusTracker statusTracker, IWebServerLink webLink, INotificationProcessor notificationProcessor, DoorPulseDispatcher doorPulseDispatcher) :
            base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory)
        {
            _recServerSessionStore = recordingSessionStore;
            _statusTracker = statusTracker;
            _webLink = webLink;
            _notificationProcessor = notificationProcessor;
            _doorPulseDispatcher = doorPulseDispatcher;
        }

        /// <summary>
        /// Checks run in a fixed order: no card gives 401, an unknown call gives 404, and a missing
        /// offer gives 400, so a bad call id with an empty body reports not found. The answer
        /// string produced by the session is returned under the Offer key.
        /// </summary>
        [HttpPost("/api/Mobile/Calls/{callId}")]
        public async Task<IActionResult> AnswerCall([FromRoute] Guid callId, [FromBody] CallRequest request)
        {
            // The context is disposed when the method returns, so nothing may use it after the
            // response is built.
            await using var db = await GetDb();
            var card = await GetUserCard(db);
            var tenant = await GetTenant();
            // The tenant is already resolved at this point, but an unknown caller still ends here
            // with 401.
            if (card == null)
                return Unauthorized();

            if (!_recServerSessionStore.TryGetSessionByCallId(tenant.Id, callId, out IRecordingSession session))
                return ReturnNotFoundError(nameof(callId), callId);

            if (request == null || string.IsNullOrEmpty(request.Offer))
               return await ReturnValidationError("Offer must be specified in body");

            // The user is named as the destination, so the session routes the answer to this
            // user's id.
            var answer = await session.Calls.AnswerCall(new AnswerCallRequest
            {
                CallId = callId,
                Type = CallDestinationType.User,
                DestId = card.UserId!.Value,
                Offer = request.Offer
            });

            return Ok(new { CallId = callId, Offer = answer });
        }
        
        /// <summary>
        /// Same checks and request shape as AnswerCall, but calls PreviewCall on the session; the
        /// response has the same shape.
        /// </summary>
        [HttpPost("/api/Mobile/Calls/{callId}/Preview")]
        public async Task<IActionResult> PreviewCall([FromRoute] Guid callId, [FromBody] CallRequest request)
        {
            await using var db = await GetDb();
            var card = await GetUserCard(db);
            var tenant = await GetTenant();
            if (card == null)
                return Unauthorized();
            
            if (!_recServerSessionStore.TryGetSessionByCallId(tenant.Id, callId, out IRecordingSession session))
                return ReturnNotFoundError(nameof(callId), callId);
            
            if (request == null || string.IsNullOrEmpty(request.Offer))
                return await ReturnValidationError("Offer must be specified in body");
            
            var answer = await session.Calls.PreviewCall(new AnswerCallRequest
            {
                CallId = callId,
                Type = CallDestinationType.User,
                DestId = card.UserId!.Value,
                Offer = request.Offer
            });
            
            return Ok(new { CallId = callId, Offer = answer });
        }

        /// <summary>
        /// Takes no body; hangs up as this user and echoes the call id back.
        /// </summary>
        [HttpDelete("/api/Mobile/Calls/{callId}")]
        public async Task<IActionResult> EndCall([FromRoute] Guid callId)
        {
            await using var db = await GetDb();
            var card = await GetUserCard(db);
            var tenant = await GetTenant();
            if (card == null)
                return Unauthorized();
            
            if (!_recServerSessionStore.TryGetSessionByCallId(tenant.Id, callId, out IRecordingSession session))
                return ReturnNotFoundError(nameof(callId), callId);

            await session.Calls.HangupCall(callId, CallDestinationType.User, card.UserId!.Value);

            return Ok(new { callId });
        }
        
        /// <summary>
        /// Details are returned only while the user may see the call: it is Opened and the user is
        /// among the ringing recipients, or it is Answered and the destination is this user. Any
        /// other state gives 400.
        /// </summary>
        [HttpGet("/api/Mobile/Calls/{callId}")]
        public async Task<ActionResult<CallInformation>> QueryCallInfo([FromRoute] Guid callId, CancellationToken ct = default)
        {
            await using var db = await GetDb();
            var card = await GetUserCard(db);
            var tenant = await GetTenant();
            if (card == null)
                return Unauthorized();

            if (!_recServerSessionStore.TryGetSessionByCallId(tenant.Id, callId, out var session))
                return ReturnNotFoundError(nameof(callId), callId);

            if (!session.Calls.TryGetCall(callId, out var callSession))
                return ReturnNotFoundError(nameof(callId), callId);

            switch (callSession.State)
            {
                case CallState.Opened:
                    // A recipient group matches only if it is of user type and lists this user's
                    // id.
                    if (callSession.RingingRecipients.Any(e => e.Type == CallDestinationType.User && e.RecipientIds.Contains(card.UserId!.Value)))
                        break;
                    return await ReturnValidationError("Incorrect Call State");
                case CallState.Answered:
                    // DestinationId is a string, so it is compared with the user id's text form;
                    // user 42 matches "42".
                    if (callSession.DestinationType != CallDestinationType.User ||
                        callSession.DestinationId != card.UserId!.Value.ToString())
                        return await ReturnValidationError("Incorrect Call State");
                    break;
                default:
                    // Covers every state other than Opened and Answered.
                    return await ReturnValidationError("Incorrect Call State");
            }

            CallInformation callInformation = new CallInformation
            {
                CallId = callId,
                SourceType = callSession.SourceType,
                SourceId = callSession.SourceId,
                Extension = callSession.Extension,
                CallTime = callSession.CallTime
            };

            // Only intercom calls get a source name and lists of unlockable doors and elevators.
            if (callSession.SourceType == CallSourceType.Intercom)
            {
                // Soft-deleted intercoms are skipped. The match also requires the intercom's
                // integration to belong to this session's recording server, so the same id under
                // another server is not found. The token can cancel the query.
                var intercom = await db.Intercoms
                    .FilterSoftDeleted()
                    .Include(e => e.Doors)
                    .ThenInclude(e => e.Door)
                    .Include(e => e.Elevators)
                    .ThenInclude(e => e.Elevator)
                    .FirstOrDefaultAsync(e => e.Id == callSession.SourceId && e.Integration.RecordingServerId == session.Id, ct);

                if (intercom == null)
                    return await ReturnValidationError("Source intercom not found");

                callInformation.SourceName = intercom.Name;
                // Links to deleted doors or elevators are dropped from the lists the client can
                // act on.
                callInformation.Doors = intercom.Doors.Where(e => !e.Door.Deleted)
                    .Select(e => new CallDoor {Id = e.DoorId, Name = e.Door.Name, Type = e.Door.DoorType}).ToList();
                callInformation.Elevators = intercom.Elevators.Where(e => !e.Elevator.Deleted)
                    .Select(e => new CallElevator {Id = e.ElevatorId, Name = e.Elevator.Name}).ToList();
            }

            return Ok(callInformation);
        }
        
        /// <summary>
        /// The caller must be the answered destination or a ringing recipient; otherwise the
        /// endpoint reports the call as not found rather than forbidden.
        /// </summary>
        [HttpPost("/api/Mobile/Calls/{callId}/Door/{doorId}")]
        public async Task<IActionResult> PulseIntercomDoor([FromRoute]Guid callId, [FromRoute]int doorId)
        {
            await using var db = await GetDb();
            var card = await GetUserCard(db);
            var tenant = await GetTenant();
            if (card == null)
                return Unauthorized();
			
            if (!_recServerSessionStore.TryGetSessionByCallId(tenant.Id, callId, out var session))
                return ReturnNotFoundError(nameof(callId), callId);
			
            if (!session.Calls.TryGetCall(callId, out var callSession))
                return ReturnNotFoundError(nameof(callId), callId);
            var userId = card.UserId!.Value;
            // A null RingingRecipients makes ?.Any yield null, and null != true holds, so that
            // case counts as no match. It passes only through the destination test.
            if (!(callSession.DestinationType == CallDestinationType.User && callSession.DestinationId == userId.ToString()) &&
                callSession.RingingRecipients?.Any(e => e.Type == CallDestinationType.User && e.RecipientIds.Contains(userId)) != true)
                return ReturnNotFoundError(nameof(callId), callId);
            if (callSession.SourceType != CallSourceType.Intercom)
                return await ReturnValidationError("PulseIntercomDoor only supports calls from Intercoms");

            // Loads each linked door with its panel and site, because the background task needs
            // the panel, partition and site time zone.
            var intercom = await db.Intercoms
                .FilterSoftDeleted()
                .Include(e => e.Doors)
                .ThenInclude(e => e.Door)
                .ThenInclude(e => e.ParentPanel)
                .ThenInclude(e => e.Site)
                .FirstOrDefaultAsync(e => e.Id == callSession.SourceId);

            if (intercom == null)
                return await ReturnValidationError($"Could not find source Intercom with id {callSession.SourceId}");

            // The door must be linked to this intercom; any other door id gives 404, even if the
            // door exists.
            var doorAssoc = intercom.Doors.Where(e => e.DoorId == doorId).FirstOrDefault();
                
            if (doorAssoc == null)
                return ReturnNotFoundError(nameof(doorId), doorId);
            var door = doorAssoc.Door;

            // The status child id comes from the dispatcher, not straight from the door id.
            var doorStatus = _statusTracker.GetChild(session.TenantId, StatusEntityCategory.Panel, door.ParentPanelId, StatusEntityCategory.Door, _doorPulseDispatcher.GetStatusChildId(door))
                as DoorStatusEntity;
            // A missing status entity is accepted only for integration doors. The lockdown check
            // below is then skipped because doorStatus is null.
            if (doorStatus == null && !_doorPulseDispatcher.IsIntegrationDoor(door))
                return ReturnNotFoundError(nameof(doorId), doorId);
            
            // A door in lockdown gives 400 and is never pulsed.
            if (doorStatus?.TimeZone == DoorTimeZoneMode.Lockdown)
                return await ReturnValidationError("Door is in a Lockdown state and cannot be unlocked.");
				
            // Not awaited: the response goes out at once, and the delay, pulse and notification
            // happen afterwards. An exception inside this task does not reach the HTTP response.
            Task.Factory.StartNew(async () =>
            {
                // Task.Delay takes milliseconds here; a delay of zero or less pulses at once.
                if (doorAssoc.UnlockDelay > 0)
                    await Task.Delay(doorAssoc.UnlockDelay);

                _doorPulseDispatcher.Pulse(session.TenantId, door);
				
                // The notification carries both UTC and the panel site's local time.
                var tz = SystemTimeZoneHelper.FindTimeZoneByStandardName(door.ParentPanel.Site.TimeZone);
                var dt = TimeZoneInfo.ConvertTime(DateTime.UtcNow, TimeZoneInfo.Utc, tz);
                // Records an INTERCOM_ACCESS_GRANTED event whose USER value is the call extension,
                // linked to the intercom, panel, door, user and call log.
                var notif = new CreateNotificationContext(session.CustomerId, door.ParentPanel.PartitionId, DateTime.UtcNow, dt)
                    .WithStateType(StateIds.INTERCOM_ACCESS_GRANTED).WithStateVal("USER", callSession.Extension)
                    .AddIntercom(intercom.Id)
                    .AddPanel(door.ParentPanel)
                    .AddDoor(door)
                    .AddUser(card.User)
                    .AddCallLog(callId);
                // The apartment is attached only when the call carries one.
                if (callSession.ApartmentId.HasValue)
                    notif.AddApartment(callSession.ApartmentId.Value);
                await _notificationProcessor.Process(session.TenantId, notif.Finalize());
            });
			
            // Delay echoes the configured unlock delay so the client knows when to expect the door
            // to open.
            return Ok(new IntercomUnlockResponse { Id = doorId, Delay = doorAssoc.UnlockDelay });
        }

        /// <summary>
        /// The client names only the elevator. The floor comes from the apartment linked to the
        /// call, so calls without an apartment cannot unlock a floor.
        /// </summary>
        [HttpPost("/api/Mobile/Calls/{callId}/Elevator/{elevatorId}")]
        public async Task<IActionResult> PulseIntercomElevator([FromRoute] Guid callId, [FromRoute] int elevatorId)
        {
            await using var db = await GetDb();
            var card = await GetUserCard(db);
            var tenant = await GetTenant();
            if (card == null)
                return Unauthorized();
			
            if (!_recServerSessionStore.TryGetSessionByCallId(tenant.Id, callId, out var session))
                return ReturnNotFoundError(nameof(callId), callId);
			
            if (!session.Calls.TryGetCall(callId, out var callSession))
                return ReturnNotFoundError(nameof(callId), callId);
            var userId = card.UserId!.Value;
            if (!(callSession.DestinationType == CallDestinationType.User && callSession.DestinationId == userId.ToString()) &&
                callSession.RingingRecipients?.Any(e => e.Type == CallDestinationType.User && e.RecipientIds.Contains(userId)) != true)
                return ReturnNotFoundError(nameof(callId), callId);
            if (callSession.SourceType != CallSourceType.Intercom)
                return await ReturnValidationError("PulseIntercomElevator only supports calls from Intercoms");
            
            var intercom = await db.Intercoms
                .FilterSoftDeleted()
                .Include(e => e.Elevators)
                .ThenInclude(e => e.Elevator)
                .ThenInclude(e => e.ParentPanel)
                .ThenInclude(e => e.Site)
                .FirstOrDefaultAsync(e => e.Id == callSession.SourceId);

            if (intercom == null)
                return await ReturnValidationError($"Could not find source Intercom with id {callSession.SourceId}");

            var elevAssoc = intercom.Elevators.Where(e => e.ElevatorId == elevatorId).FirstOrDefault();
                
            if (elevAssoc == null)
                return ReturnNotFoundError(nameof(elevatorId), elevatorId);
            var elevator = elevAssoc.Elevator;
            
            // Unlike doors, an elevator must have a live status entity; the pattern match also
            // binds it for the floor lookup.
            if (!(_statusTracker.GetChild(session.TenantId, StatusEntityCategory.Panel, elevator.ParentPanelId, 
                    StatusEntityCategory.Elevator, elevator.Id) is ElevatorStatusEntity elevatorStatus))
                return ReturnNotFoundError(nameof(elevatorId), elevatorId);
            
            if (callSession.ApartmentId == null)
                return await ReturnValidationError("Call not associated to a apartment, cannot perform floor lookup");
            
            // Soft-deleted apartments are skipped, so a deleted apartment gives 400.
            var apt = await db.Apartments
                .FilterSoftDeleted()
                .FirstOrDefaultAsync(e => e.Id == callSession.ApartmentId);

            if (apt == null)
                return await ReturnValidationError("Cannot find apartment associated with the call");
            
            // The floor row must match the apartment's floor number and belong to this elevator.
            var floor = await db.Floors
                .FilterSoftDeleted()
                .FirstOrDefaultAsync(e => e.FloorNumber == apt.Floor && e.ParentlId == elevator.Id);
            
            if(floor == null)
                return await ReturnValidationError($"Cannot find corresponding floor {apt.Floor} on elevator {elevator.Name}");

            // get floor, checking if already exists
            var floorStatus = elevatorStatus.GetOrAddChild(_statusTracker, StatusEntityCategory.Floor,
                (floor.ExpanderIndex - 1) * 8 + (floor.RelayIndex - 1)) as FloorStatusEntity;
            
            // The status child id above counts eight relays per expander: expander 2, relay 3
            // gives (2-1)*8+(3-1)=10. Null here means the lookup gave no FloorStatusEntity.
            if(floorStatus == null)
                return await ReturnValidationError($"Cannot find corresponding floor {apt.Floor} on elevator {elevator.Name}");
			
            // A floor in lockdown gives 400 and no override is sent.
            if (floorStatus?.TimeZone == FloorTimeZoneMode.Lockdown)
                return await ReturnValidationError($"Floor {apt.Floor} is in a Lockdown state and cannot be unlocked.");

            
            // Runs after the response is sent, like the door pulse; the response only reports the
            // delay.
            Task.Factory.StartNew(async () =>
            {
                if (elevAssoc.UnlockDelay > 0)
                    await Task.Delay(elevAssoc.UnlockDelay);
				
                // Sends a map from the panel's MAC address to one relay number, built as
                // (ExpanderIndex-1)*8+RelayIndex (expander 2, relay 3 gives 11), with Unlock mode
                // and a Time override of 1.
                _webLink.OverrideFloors(session.TenantId, new() { { elevator.ParentPanel.PanelMacAddress, new() { (floor.ExpanderIndex - 1) * 8 + floor.RelayIndex } } }, FloorTimeZoneMode.Unlock, OverrideTypes.Time, 1);
				
                // Uses the elevator panel's site for the local timestamp.
                var tz = SystemTimeZoneHelper.FindTimeZoneByStandardName(elevator.ParentPanel.Site.TimeZone);
                var dt = TimeZoneInfo.ConvertTime(DateTime.UtcNow, TimeZoneInfo.Utc, tz);
                // Same event as for doors, but it names the floor on its elevator instead of a
                // door.
                var notif = new CreateNotificationContext(session.CustomerId, elevator.ParentPanel.PartitionId, DateTime.UtcNow, dt)
                    .WithStateType(StateIds.INTERCOM_ACCESS_GRANTED).WithStateVal("USER", callSession.Extension)
                    .AddIntercom(intercom.Id)
                    .AddPanel(elevator.ParentPanel)
                    .AddFloor(elevator, floor)
                    .AddUser(card.User)
                    .AddCallLog(callId);
                if (callSession.ApartmentId.HasValue)
                    notif.AddApartment(callSession.ApartmentId.Value);
                await _notificationProcessor.Process(session.TenantId, notif.Finalize());
            });
			
            // Id echoes the requested elevator, not the floor that was unlocked.
            return Ok(new IntercomUnlockResponse { Id = elevatorId, Delay = elevAssoc.UnlockDelay });
        }
    }
}
