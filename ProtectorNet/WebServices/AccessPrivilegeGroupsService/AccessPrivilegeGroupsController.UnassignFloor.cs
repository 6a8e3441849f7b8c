/*
 * Handles an HTTP DELETE that unassigns one elevator floor from an access privilege group, and is
 * reachable only while the Elevators feature flag is on. It loads the group with its floor
 * assignments, then finds the floor by walking sites, elevator panels and elevators, dropping
 * soft-deleted or non-editable rows at each level. A missing group or floor returns 404, and a
 * floor that is not assigned returns 200 with zero changes.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    public partial class AccessPrivilegeGroupsController : SydeRo
    {
        [FeatureGate(VendorFeatureFlags.Elevators)]
        [HttpDelete("/api/AccessPrivilegeGroups/{id}/Floors/{floorId}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [RequiresAccessToAnyPartitionAttribute(Permissions.Edit_Access_Privilege_Groups)]
        public async Task<ActionResult<GenericUpdateResponse>> DeleteFloorAssignment([FromRoute] int id, [FromRoute] int floorId)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // Eager-loading the assignments and their floors lets the lookup and activity call
            // below use them without further queries.
            var apg = await db.AccessPrivilegeGroups
                .Include(a => a.FloorsAssigned)
                .ThenInclude(a => a.Floor)
                .FilterActorByPermission(session, Permissions.Edit_Access_Privilege_Groups)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync(a => a.Id == id);

            if (apg == null)
                return ReturnNotFoundError(nameof(id), id);

            var floor = await db.Sites
                .FilterSoftDeleted()
                .SelectMany(a => a.Panels)
                .Where(t => t is ElevatorPanel)
                .Select(a => (ElevatorPanel)a)
                .FilterSoftDeleted()
                .SelectMany(a => a.Elevators)
                .FilterSoftDeleted()
                .FilterActorByPermission(session, e => e.ParentPanel.PartitionId, e => e.Id, Permissions.View_Elevators, Permissions.Edit_Access_Privilege_Groups)
                .SelectMany(a => a.Floors)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync(a => a.Id == floorId);

            if (floor == null)
                return ReturnNotFoundError(nameof(floorId), floorId);

            // Searches the already loaded assignments in memory rather than querying the database.
            var existingAssignment = apg.FloorsAssigned.Where(a => a.FloorId == floorId).FirstOrDefault();

            // A floor that is not assigned is reported as success with 0 changes, so repeating the
            // delete returns 200.
            if (existingAssignment == null)
                return Ok(new GenericUpdateResponse(id, 0));

            // Runs before Remove, while the assignment and its floor are still tracked.
            _adminActivityFactory.Create(db, apg, ActivityType.RemovedChildFromTarget, existingAssignment.Floor);

            db.APGFloorAssignments.Remove(existingAssignment);

            // SaveChangesAsync returns the count of written entries, which includes anything the
            // activity call added to db, so it may exceed 1.
            var result = await db.SaveChangesAsync();
            return Ok(new GenericUpdateResponse(id, result));
        }
    }
}
