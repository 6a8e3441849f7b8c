/*
 * Handles an unlock request made during an active intercom call by checking, in order, the
 * intercom, the call, the door's link to the intercom, the caller's right to unlock the door, and
 * the door's live status. Each failed check returns a not-found or validation error before
 * anything is sent. Once every check passes, the unlock is dispatched in the background and the
 * response returns at once with the door id and its configured delay.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Cameras.Abstract.Recording;
using ProtectorNet.Db;
using ProtectorNet.DateHelpers;
using ProtectorNet.CommonActors;
using ProtectorNet.Db.Intercoms;
using ProtectorNet.Email;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.Reports;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebServices;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.StatusManager.Abstract;
using System;
using System.Linq;
using System.Threading.Tasks;
using ProtectorNet.WebAPI;
using Microsoft.AspNetCore.Mvc.Abstractions;
using System.Net.Http;
using Microsoft.AspNetCore.Http;


namespace ProtectorNet.WebAPI.Controllers.IntercomService
{
    public partial class IntercomService : SydeRo
    {
        /// <summary>
        /// Unlocks a door associated with an intercom during an active call.
        /// </summary>
        [HttpPost("/api/Intercoms/{id}/Call/{callId}/Door/{doorId}")]
        public async Task<ActionResult<IntercomUnlockResponse>> PulseIntercomDoor([FromRoute] int id, [FromRoute] Guid callId, [FromRoute] int doorId)
        {
            // The tenant and admin session feed the call lookup, the permission filters and the
            // background dispatch.
            var tenant = await GetTenant();

            var session = await GetAdminSession();
            
            using var db = await GetDb();

            // The doors linked to the intercom are loaded with the intercom. A missing,
            // soft-deleted or unpermitted intercom all give the same not-found result.
            var intercom = await db.Intercoms.Include(e => e.Doors).ThenInclude(e => e.Door).ThenInclude(e => e.ParentPanel).ThenInclude(e => e.Site).FilterSoftDeleted().FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, Permissions.View_Intercoms).FirstOrDefaultAsync(x => x.Id == id);
            if (intercom is null)
            {
                return ReturnNotFoundError("id", id);
            }

            // The call must first resolve to a recording session for this tenant, and then to a
            // call inside that session. Either failure is reported against callId.
            if (!_recordingSessionStore.TryGetSessionByCallId(tenant.Id, callId, out var recordingSession))
            {
                return ReturnNotFoundError("callId", callId);
            }
            if (!recordingSession.Calls.TryGetCall(callId, out var callSession) || callSession.SourceId != id)
            {
                return ReturnNotFoundError("callId", callId);
            }

            // The door must be linked to this intercom, and its panel and the panel's site must
            // both lie in the session's partition scope (an empty scope is unrestricted).
            bool InScope(int partitionId) => !session.PartitionScope.Any() || session.PartitionScope.Contains(partitionId);
            var doorAssoc = intercom.Doors.Where(e=>e.Door.Id == doorId
            && InScope(e.Door.ParentPanel.PartitionId)
            && InScope(e.Door.ParentPanel.Site.PartitionId)).FirstOrDefault();
            if (doorAssoc is null)
            {
                return ReturnNotFoundError("doorId", doorId);
            }

            // The door is reloaded on its own under the Access and Unlock permission filter. A
            // linked door the caller cannot unlock is reported as not found.
            var door = await db.Sites.FilterSoftDeleted().SelectMany(e => e.Panels).FilterSoftDeleted().SelectMany(a => a.Doors).Include(e => e.ParentPanel).ThenInclude(e => e.Site).Where(t => t is Door).Select(a => (Door)a).FilterDevicesByPermission<Door, HardwarePanel>(session, Permissions.Pulse_Door).FirstOrDefaultAsync(a => a.Id == doorId);
            if (door is null)
            {
                return ReturnNotFoundError("doorId", doorId);
            }

            // The live status is looked up by tenant, parent panel and the dispatcher's child id
            // for the door.
            var doorEntity = _statusTracker.GetChild(session.TenantId,
                                                 StatusEntityCategory.Panel,
                                                 door.ParentPanelId,
                                                 StatusEntityCategory.Door,
                                                 _doorPulseDispatcher.GetStatusChildId(door)) as DoorStatusEntity;
            // Integration doors may have no status entity and still go ahead.
            if (doorEntity is null && !_doorPulseDispatcher.IsIntegrationDoor(door))
            {
                return ReturnNotFoundError("doorId", doorId);
            }

            // When there is no status entity, the null-conditional makes this comparison false, so
            // the lockdown check is skipped for those doors.
            if (doorEntity?.TimeZone == DoorTimeZoneMode.Lockdown)
            {
                return await ReturnValidationError("Door is in a Lockdown state and cannot be unlocked.");
            }

            // ReSharper disable once MethodSupportsCancellation
            _ = Task.Factory.StartNew(async () =>
            {
                // The request does not await this task, so the outcome of the unlock never reaches
                // the caller.
                await Unlock(session, callSession, intercom, door, doorAssoc, callId);

            });

            // The returned delay comes from the intercom-door link, not from the door itself.
            return Ok(new IntercomUnlockResponse { Id = doorId, Delay = doorAssoc.UnlockDelay });
        }
    }
}
