/*
 * Releases one elevator floor for the apartment on an active intercom call. The request passes a
 * chain of lookups, each ending in a not-found or validation error on failure: intercom, call
 * session, intercom-elevator link, elevator, live elevator status, apartment, floor and floor
 * status. All database queries share one context, and live relay state comes from the status
 * tracker.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Cameras.Abstract.Recording;
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Db;
using ProtectorNet.Db.Intercoms;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;

namespace ProtectorNet.WebAPI.Controllers.IntercomService;

public partial class IntercomService : SydeRo
{
    [HttpPost("/api/Intercoms/{id}/Call/{callId}/Elevator/{elevatorId}")]
    [ProducesResponseType(typeof( BaseResponse), 404)]
    [ProducesResponseType(typeof( BaseResponse), 400)]
    public async Task<ActionResult<IntercomUnlockResponse>> PulseIntercomElevator([FromRoute] int id, [FromRoute] Guid callId, [FromRoute] int elevatorId)
    {
        var tenant = await GetTenant();
        var session = await GetAdminSession();
        using var db = await GetDb();
        // Loads the intercom with its elevator links, keeping it only if it is not soft-deleted
        // and the session has Watch permission on it.
        var intercom = await db.Intercoms
            .Include(e => e.Elevators)
                .ThenInclude(e => e.Elevator)
            .FilterSoftDeleted()
            .FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, Permissions.View_Intercoms)
            .FirstOrDefaultAsync(x => x.Id == id);

        if (intercom == null)
            return ReturnNotFoundError(nameof(id), id);

        // The call must be held by a recording session of this tenant, and that session must also
        // list the call itself.
        if (!_recordingSessionStore.TryGetSessionByCallId(tenant.Id, callId, out var recordingSession))
            return ReturnNotFoundError(nameof(callId), callId);

        if (!recordingSession.Calls.TryGetCall(callId, out var callSession) || callSession.SourceId != id)
            return ReturnNotFoundError(nameof(callId), callId);


        // The elevator must be linked to this intercom. The link also supplies the unlock delay
        // returned at the end.
        var elevAssoc = intercom.Elevators.FirstOrDefault(e => e.ElevatorId == elevatorId);
        if(elevAssoc == null)
            return ReturnNotFoundError(nameof(elevatorId), elevatorId);

        // Finds the elevator across all elevator panels of non-deleted sites and applies a
        // separate device permission check, so a linked elevator the operator may not use still
        // yields not-found.
        var elevator = await db.Sites
            .FilterSoftDeleted()
            .SelectMany(e => e.Panels)
            .FilterSoftDeleted()   
            .Where(e => e is ElevatorPanel)
            .Cast<ElevatorPanel>()
            .SelectMany(a => a.Elevators)
                .Include(e => e.ParentPanel)
                    .ThenInclude(e => e.Site)
            .FilterDevicesByPermission<Elevator, ElevatorPanel>(session, Permissions.Override_Floor)
            .Where(a => a.Id == elevatorId)
            .FirstOrDefaultAsync();
        if (elevator == null)
            return ReturnNotFoundError(nameof(elevatorId), elevatorId);
        
        // Live status is keyed by tenant, parent panel and elevator. It is null when the tracker
        // holds no elevator entity there.
        var elevStatus = _statusTracker.GetChild(session.TenantId, StatusEntityCategory.Panel, elevator.ParentPanelId, StatusEntityCategory.Elevator, elevator.Id) as ElevatorStatusEntity;
        if(elevStatus == null)
            return ReturnNotFoundError(nameof(elevatorId), elevatorId);

        if(!callSession.ApartmentId.HasValue)
            return await ReturnValidationError("Call not associated to a apartment, cannot perform floor lookup"); 

        var apt = await db.Apartments
            .FilterSoftDeleted()
            .Where(e => e.Id == callSession.ApartmentId.Value)
            .FirstOrDefaultAsync();

        if(apt == null)
            return await ReturnValidationError("Cannot find apartment associated with the call");

        // Matches the apartment's floor number against the floors belonging to this elevator.
        var floor = await db.Floors
            .FilterSoftDeleted()
            .Where(e => e.FloorNumber == apt.Floor && e.ParentlId == elevator.Id)
            .FirstOrDefaultAsync();

        if(floor == null)
            return await ReturnValidationError($"Cannot find corresponding floor {apt.Floor} on elevator {elevator.Name}");

        // Relays are counted eight per expander from zero. For example, expander 2, relay 3 gives
        // (1 * 8) + 3 - 1 = 10.
        var floorStatus = elevStatus.GetOrAddChild(_statusTracker, StatusEntityCategory.Floor, ((floor.ExpanderIndex - 1) * 8) + floor.RelayIndex - 1) as FloorStatusEntity;
        if(floorStatus == null)
            return await ReturnValidationError($"Cannot find corresponding floor {apt.Floor} on elevator {elevator.Name}");

        if(floorStatus.TimeZone == FloorTimeZoneMode.Lockdown)
            return await ReturnValidationError($"Floor {apt.Floor} is in a Lockdown state and cannot be unlocked."); 

        // Unlocks the floor (after the link's delay) on a separate task, so the response does not
        // wait for the change.
        _ = Task.Factory.StartNew(() => Unlock(session, callSession, intercom, elevator, elevAssoc, floor, callId));
        // The delay comes from the intercom-elevator link, not from the elevator or floor.
        return Ok(new IntercomUnlockResponse(){
            Id = elevatorId,
            Delay = elevAssoc.UnlockDelay
        }); 
    }
}
