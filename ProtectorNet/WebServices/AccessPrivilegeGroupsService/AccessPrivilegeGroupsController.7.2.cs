/*
 * Assigns a time zone to one floor within an access privilege group through a PUT endpoint. It
 * loads the group, the time zone and the elevator floor, each filtered by the admin session's
 * permissions and by soft deletion, and returns not found for whichever is missing. If the group
 * has no assignment for that floor, a database validity check runs first, and any conflicts
 * produce a validation error; otherwise a new assignment is added. An existing assignment is
 * instead removed and re-added with the new time zone. Both paths record an admin activity before
 * a single SaveChangesAsync, and its count goes into the response.
 */
using Microsoft.AspNetCore.Authorization;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.EntityFrameworkCore;
    using ProtectorNet.Database.SQL;
    using ProtectorNet.CommonActors;
    using ProtectorNet.Db;
    using ProtectorNet.Lang;
    using ProtectorNet.AdminActivity;
    using ProtectorNet.WebAPI.Common.DTOs;
    using static Microsoft.AspNetCore.Http.StatusCodes;

    public partial class AccessPrivilegeGroupsController : SydeRo
    {
        #region IndividualUpdates

        /// <summary>
        /// Sets the APGs per Floor per TimeZone
        /// </summary>
        /// <param name="id">The APG ID</param>
        /// <param name="floorId">The ID of the Floor</param>
        /// <param name="timeZoneId">The ID of the TimeZone</param>
        [HttpPut("{id}/setPerFloorTimeZone/{floorId}/{timeZoneId}")]
        [Authorize(AuthenticationSchemes = "Cookies,apikey")]
        [ProducesResponseType(typeof(GenericUpdateResponse), Status200OK)]
        [ProducesResponseType(typeof(GenericUpdateResponse), Status403Forbidden)]
        [ProducesResponseType(typeof(GenericUpdateResponse), Status404NotFound)]
        [ProducesResponseType(typeof(GenericUpdateResponse), Status422UnprocessableEntity)]
        public async Task<ActionResult<GenericUpdateResponse>> SetFloorToTimeZone(int id, int floorId, int timeZoneId)
        {
            var _db = await this.GetDb();

            var session = await this.GetAdminSession();

            var actionPerformed = string.Empty;

            Floor floor = null;

            // Both FloorsAssigned branches are eager-loaded so the existing assignment's Floor and
            // UserTimeZone are in memory for the change log. The Update permission filter means a
            // group the session cannot update is reported as not found.
            var apg = await _db.AccessPrivilegeGroups
                .Include(a => a.Users)
                .Include(a => a.FloorsAssigned)
                .ThenInclude(a => a.UserTimeZone)
                .Include(a => a.FloorsAssigned)
                .ThenInclude(a => a.Floor)
                .FilterActorByPermission(session, Permissions.Update)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync(a => a.Id == id);

            if (apg == null) return this.ReturnNotFoundError(nameof(id), id);

            var timeZone = await _db.UserTimeZones.FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.ReadTimeZones, Permissions.Update)
                .FirstOrDefaultAsync(a => a.Id == timeZoneId);

            if (timeZone == null) return this.ReturnNotFoundError(nameof(timeZoneId), timeZoneId);

            // This searches the already loaded assignments in memory; if several share the floor
            // id, only the first is used.
            var apgFloorAssignment = apg.FloorsAssigned.Where(a => a.FloorId == floorId).FirstOrDefault();

            // The floor is reached only through a non-deleted site, elevator panel, elevator and
            // floor. Permission is checked on the elevator's parent panel partition, so a floor
            // under a deleted or inaccessible elevator reads as not found even if its row exists.
            var dbFloor = await _db.Sites.FilterSoftDeleted()
                .SelectMany(a => a.Panels)
                .Where(t => t is ElevatorPanel)
                .Select(a => (ElevatorPanel)a)
                .FilterSoftDeleted()
                .SelectMany(a => a.Elevators)
                .FilterSoftDeleted()
                .FilterActorByPermission(session, (Elevator e) => e.ParentPanel.PartitionId, e => e.Id, Permissions.ReadElevators, Permissions.Update)
                .SelectMany(a => a.Floors)
                .FilterSoftDeleted()
                .Where(a => a.Id == floorId)
                .FirstOrDefaultAsync();

            if (dbFloor == null) return this.ReturnNotFoundError(nameof(floorId), floorId);

            if (apgFloorAssignment == null)
            {
                // The conflict check runs only when adding a new floor, not when changing the time
                // zone of an existing one. The Name of each returned item is joined with commas
                // into the message.
                var errors = await _databaseOperations
                    .QueryFloorToAPGValidityCheck(_db.Database.GetDbConnection(), dbFloor.Id, apg.Id);

                if (errors.Any())
                {
                    return await this.ReturnValidationError(id, new ValidationResult[] { new ValidationResult(string.Format(Validation.APGFloorConflict, string.Join(",", errors.Select(a => a.Name)))) });
                }

                var newFloorAssignment = new APGFloorAssignment()
                {
                    Floor = dbFloor,
                    UserTimeZone = timeZone,
                    AccessPrivilegeGroup = apg,
                };

                _db.APGFloorAssignments.Add(newFloorAssignment);

                // The activity is created before saving, so anything it adds to the same context
                // is written in the same SaveChangesAsync as the assignment.
                this._adminActivityFactory.Create(_db, apg, ActivityType.AddedFloorToAPG, dbFloor, timeZone.Name);
                // SaveChangesAsync returns the number of rows written, which is passed on as the
                // update count.
                var insertResult = await _db.SaveChangesAsync();

                return new OkObjectResult(new GenericUpdateResponse(id, insertResult));
            }
            
            // The old floor and time zone name are captured before removal so the log can show the
            // previous value.
            floor = apgFloorAssignment.Floor;
            actionPerformed = apgFloorAssignment.UserTimeZone.Name; 

            // The row is replaced rather than edited. The new entity sets FloorId directly instead
            // of the Floor navigation. The delete and insert are saved together, so the count
            // includes both.
            _db.APGFloorAssignments.Remove(apgFloorAssignment);
            _db.APGFloorAssignments.Add(new APGFloorAssignment()
            {
                FloorId = apgFloorAssignment.FloorId,
                UserTimeZone = timeZone,
                AccessPrivilegeGroup = apg,
            });

            this._adminActivityFactory.Create(_db, apg, ActivityType.FloorAccessChanged, floor, actionPerformed, timeZone.Name);
            var result = await _db.SaveChangesAsync();

            return new OkObjectResult(new GenericUpdateResponse(id, result));

        }
        #endregion
    }
}
