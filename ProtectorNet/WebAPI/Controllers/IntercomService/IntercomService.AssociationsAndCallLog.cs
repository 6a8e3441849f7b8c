/*
 * Holds the association, call-log and helper members of the intercom controller. Each action reads
 * the admin session, opens a database context and loads the intercom, which must be live and pass
 * the Edit_Intercoms permission filter; a miss returns not-found for the id that failed. It then
 * loads the target elevator, door or call log the same way before changing or removing it and
 * saving. GetRecordingSession and GeneratePassword serve the create and delete actions in the
 * other files.
 */
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using Newtonsoft.Json;
using ProtectorNet.ACE;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Cameras.Abstract.Recording;
using ProtectorNet.Cameras.Common.Enums;
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.Cameras.Recording;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Db.Intercoms;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Intercoms.Abstract;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.UserControllers;
using ProtectorNet.WebAPI.UserControllers.UserCallService;
using ProtectorNet.WebServices;
using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography;
using ProtectorNet.ModelBinder;
using ProtectorNet.WebAPI.Common;
using Microsoft.AspNetCore.Authentication.Cookies;
using System.Linq.Expressions;

namespace ProtectorNet.WebAPI.Controllers.IntercomService
{
    public partial class IntercomService : SydeRo
    {
        /// <summary>
        /// Works as an upsert: one call creates the association when the elevator is not yet
        /// linked, and otherwise overwrites its delay and code.
        /// </summary>
        [HttpPut("/api/Intercoms/{id}/Elevators/{elevatorId}")]
        [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status404NotFound)]
        public async Task<ActionResult<GenericUpdateResponse>> AddOrUpdateElevatorAssociation([FromRoute]int id, [FromRoute]int elevatorId,
            [FromBody]DeviceAssociationConfig request)
        {
            var session = await GetAdminSession();

            using (var db =  await GetDb())
            {
                // Elevators is included so the existing association can be found in memory and a
                // new one can be added through the tracked collection.
                var intercom = await db.Intercoms
                    .Include(e => e.Elevators)
                    .FilterSoftDeleted()
                    .FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, Permissions.Edit_Intercoms)
                    .FirstOrDefaultAsync(x => x.Id == id);

                if (intercom == null)
                    return ReturnNotFoundError(nameof(id), id);

                // The elevator must pass both the View_Elevators and Edit_Elevators filters and
                // sit under a panel that is not deleted; failing either gives the same not-found
                // response.
                var elevator = await db.Elevators.FilterSoftDeleted()
                    .FilterDevicesByPermission<Elevator, ElevatorPanel>(session, Permissions.View_Elevators, Permissions.Edit_Elevators)
                    .Where(e => e.Id == elevatorId && e.ParentPanel.DeletedOn == null)
                    .FirstOrDefaultAsync();

                if (elevator == null)
                    return ReturnNotFoundError(nameof(elevatorId), elevatorId);

                // Matching is by ElevatorId, so an elevator already linked to this intercom is
                // updated in place rather than linked a second time.
                var existing = intercom.Elevators.FirstOrDefault(e => e.ElevatorId == elevatorId);

                if (existing == null)
                {
                    existing = new IntercomElevatorAssociation()
                    {
                        ElevatorId = elevatorId, 
                        UnlockDelay = request.UnlockDelay, 
                        DTMFCode = request.Code
                    };

                    // Adding to the tracked collection is enough for SaveChangesAsync to insert
                    // the row with this intercom's key.
                    intercom.Elevators.Add(existing);
                    
                }
                else
                {
                    existing.UnlockDelay = request.UnlockDelay;
                    existing.DTMFCode = request.Code;

                }

                var update = new GenericUpdateResponse();
                // Changes is the row count that SaveChangesAsync returns, for example 1 when a new
                // association is inserted.
                update.Changes = await db.SaveChangesAsync();
                update.Id = intercom.Id;
                return Ok(update);
            }
            
        }

        /// <summary>
        /// Removing a link that does not exist is not an error; both paths return Ok with the
        /// intercom id.
        /// </summary>
        [HttpDelete("/api/Intercoms/{id}/Doors/{doorId}")]
        [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status404NotFound)]
        public async Task<ActionResult<GenericDeleteResponse>> RemoveDoorAssociation([FromRoute] int id, [FromRoute] int doorId)
        {
            var session = await GetAdminSession();

            using (var db = await GetDb())
            {
                var intercom = await db.Intercoms.Include(e => e.Doors)
                    .FilterSoftDeleted()
                    .FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, ProtectorNet.Db.Permissions.Edit_Intercoms)
                    .FirstOrDefaultAsync(x => x.Id == id);

                if (intercom == null)
                    return ReturnNotFoundError(nameof(id), id);

                // The door is looked up in AllDoors under the View_Doors and Edit_Doors filters,
                // and its parent panel must not be deleted.
                var door = await db.AllDoors.FilterSoftDeleted().FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.View_Doors, Permissions.Edit_Doors)
                                            .Where(e => e.Id == doorId && e.ParentPanel.DeletedOn == null)
                                            .FirstOrDefaultAsync();
                if (door == null)
                    return ReturnNotFoundError(nameof(doorId), doorId);

                var existing = intercom.Doors.FirstOrDefault(e => e.DoorId == door.Id);

                // Nothing is saved on this path, and the response matches the one after a real
                // removal, so the caller cannot tell the two apart.
                if (existing == null)
                    return Ok(new GenericDeleteResponse() { Id = intercom.Id});

                intercom.Doors.Remove(existing);
                // Marking the entry Deleted makes the save remove the association row itself,
                // whatever the relationship would otherwise do with a child taken out of the
                // collection.
                db.Entry(existing).State = EntityState.Deleted;
                await db.SaveChangesAsync();

                return Ok(new GenericDeleteResponse() { Id = intercom.Id });
            }

        }

        /// <summary>
        /// Mirrors RemoveDoorAssociation for elevators, with the same not-found checks and the same
        /// Ok when no link exists.
        /// </summary>
        [HttpDelete("/api/Intercoms/{id}/Elevators/{elevatorId}")]
        [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status404NotFound)]
        public async Task<ActionResult<GenericDeleteResponse>> RemoveElevatorAssociation([FromRoute] int id, [FromRoute] int elevatorId)
        {
            var session = await GetAdminSession();

            using (var db = await GetDb())
            {
                var intercom = await db.Intercoms.Include(e=> e.Elevators)
                    .FilterSoftDeleted()
                    .FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, ProtectorNet.Db.Permissions.Edit_Intercoms)
                    .FirstOrDefaultAsync(x => x.Id == id);

                if (intercom == null)
                    return ReturnNotFoundError(nameof(id), id);

                var elevator = await db.Elevators.FilterSoftDeleted()
                    .FilterDevicesByPermission<Elevator, ElevatorPanel>(session, Permissions.View_Elevators, Permissions.Edit_Elevators)
                    .Where(e => e.Id == elevatorId && e.ParentPanel.DeletedOn == null)
                    .FirstOrDefaultAsync();
                if (elevator == null)
                    return ReturnNotFoundError(nameof(elevatorId), elevatorId);

                var existing = intercom.Elevators.FirstOrDefault(e => e.ElevatorId == elevator.Id);

                if (existing == null)
                    return Ok(new GenericDeleteResponse() { Id = intercom.Id });

                intercom.Elevators.Remove(existing);
                db.Entry(existing).State = EntityState.Deleted;
                await db.SaveChangesAsync();

                return Ok(new GenericDeleteResponse() { Id = intercom.Id });
            }
        }


        /// <summary>
        /// Removes the call log row outright through Remove, after checking that the intercom is
        /// live and the caller may edit it.
        /// </summary>
        [HttpDelete("/api/Intercoms/{id}/CallLogs/{callId}")]
        [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status404NotFound)]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteCallLog([FromRoute] int id, [FromRoute] Guid callId)
        {
            var session = await GetAdminSession();

            using (var db = await GetDb())
            {
                var intercom = await db.Intercoms
                    .FilterSoftDeleted()
                    .FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, ProtectorNet.Db.Permissions.Edit_Intercoms)
                    .FirstOrDefaultAsync(x => x.Id == id);

                if (intercom == null)
                    return ReturnNotFoundError(nameof(id), id);

                // All three conditions must hold, so a call id that belongs to another intercom or
                // to a non-intercom source comes back as not-found for callId.
                var callLog = await db.CallLogs.Where(e => e.SourceType == CallSourceType.Intercom && e.SourceId == intercom.Id && e.Id == callId).FirstOrDefaultAsync();

                if (callLog == null)
                    return ReturnNotFoundError(nameof(callId), callId);

                db.CallLogs.Remove(callLog);
                await db.SaveChangesAsync();
                
                return Ok(new GenericDeleteResponse() { Id = intercom.Id });
            }
        }

        /// <summary>
        /// Returns null both when the store has no session for this tenant and server and when the
        /// stored session is not a RecordingSession, so callers must handle null.
        /// </summary>
        private RecordingSession GetRecordingSession(Guid tenantId, int recordingServerId)
        {
            if (_recordingSessionStore.TryGetSession(tenantId, recordingServerId, out var recordingSession))
            {
                if (recordingSession is RecordingSession rs)
                    return rs;

                return null;
            }

            return null;
        }

        private string GeneratePassword(int length = 24)
        {
            // 64 random bytes encode to 88 Base64 characters, the last two being '=' padding, so
            // lengths up to 86 give only random characters and a length above 88 makes Substring
            // throw. With the default 24, the result comes from the first 18 bytes.
            return Convert.ToBase64String(RandomNumberGenerator.GetBytes(64)).Substring(0, length);
        }
    }
}
