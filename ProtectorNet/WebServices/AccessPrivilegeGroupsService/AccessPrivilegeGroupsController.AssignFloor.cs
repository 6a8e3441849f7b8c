/*
 * Assigns an elevator floor to an access privilege group under a time schedule, or replaces the
 * schedule of an existing assignment for that floor. The group, schedule and floor are each loaded
 * through soft-delete and permission filters, and any one that is missing or hidden yields a
 * not-found response. A new assignment first passes a conflict check against other groups. A
 * changed one replaces the old row instead. Both paths record an admin activity on the same
 * context, so a single save commits the assignment and its log entry together.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using ProtectorNet.CommonActors;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.Db;
using ProtectorNet.Reports;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common.DTOs;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using ProtectorNet.Database.SQL;
using Microsoft.AspNetCore.Authorization;
using ProtectorNet.Database;
using Microsoft.FeatureManagement.Mvc;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    
    public partial class AccessPrivilegeGroupsController : SydeRo
    {
        [RequiresAccessToAnyPartition(Permissions.Edit_Access_Privilege_Groups)]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        [HttpPut("/api/AccessPrivilegeGroups/{id}/Floors/{floorId}/{TimeZoneId}")]
        [FeatureGate(VendorFeatureFlags.Elevators)]
        public async Task<ActionResult<GenericUpdateResponse>> AddOrUpdateFloorAssignment([FromRoute] int id, [FromRoute] int floorId, [FromRoute] int timeZoneId)
        {
            using MainDatabaseContext db = await this.GetDb();
            var session = await GetAdminSession();

            string oldTimezone = null;
            // The partition, users and floor assignments, with each assignment's floor and
            // schedule, are eager-loaded because later steps read Partition.MergeAPGConflicts and
            // the existing assignment's Floor and UserTimeZone.Name from this one query.
            var selectAg = db.AccessPrivilegeGroups.Include(a => a.Partition).Include(a => a.Users).Include(a => a.FloorsAssigned)
                .ThenInclude(a => a.Floor).Include(a => a.FloorsAssigned).ThenInclude(a => a.UserTimeZone);
            // A group that exists but is soft-deleted or outside the admin's editor permission
            // gets the same 404 as an unknown id.
            var result = await selectAg.FilterSoftDeleted().FilterActorByPermission(session, Permissions.Edit_Access_Privilege_Groups)
                .FirstOrDefaultAsync(a => a.Id == id);
            if (result == null)
            {
                return ReturnNotFoundError(nameof(id), id);
            }

            // The schedule goes through the same deleted and permission filters, so a schedule the
            // admin cannot see is reported as not found.
            var tmzExists = await db.UserTimeZones.Where(a => a.Id == timeZoneId).FilterSoftDeleted().FilterActorByPermission(session, Permissions.View_User_TimeZones, Permissions.Edit_Access_Privilege_Groups).FirstOrDefaultAsync();
            if (tmzExists == null)
            {
                return ReturnNotFoundError(nameof(timeZoneId), timeZoneId);
            }
            
            //find if the floor with that id exists
            var floorExists = await db.Sites.FilterSoftDeleted()
                .SelectMany(a => a.Panels).Where(t => t is ElevatorPanel).Select(a => (ElevatorPanel)a)
                .FilterSoftDeleted().SelectMany(a => a.Elevators).FilterSoftDeleted()
                .FilterActorByPermission(session, e => e.ParentPanel.PartitionId, e => e.Id, Permissions.View_Elevators, Permissions.Edit_Access_Privilege_Groups).SelectMany(a => a.Floors)
                .FilterSoftDeleted().Where(a => a.Id == floorId).FirstOrDefaultAsync();
            // The floor counts as found only when it is reached through non-deleted sites,
            // elevator panels and elevators that the admin may access by the panel's partition. A
            // floor on a deleted or foreign elevator therefore also returns 404.
            if (floorExists == null)
            {
                return ReturnNotFoundError(nameof(floorId), floorId);
            }
            // This is matched against the assignments already loaded. At most one assignment per
            // floor is looked at, and it decides between the create path and the update path.
            var existingAssignment =
                result.FloorsAssigned.Where(a => a.FloorId == floorId)
                    .FirstOrDefault();
            if(existingAssignment == null)
            {
                // Conflicts are checked only when a floor is newly assigned. A schedule change on
                // an existing assignment skips this check.
                var conflicts = await _databaseOperations.QueryFloorToAPGValidityCheck(db.Database.GetDbConnection(),
                    floorExists.Id, result.Id);
                // after this point , all validations are done, proceed to check if current TMZ would create APG conflicts
                // with other groups the user is part of .
                // Without conflict merging, or when this group has a start or expiry date, any
                // conflicting group rejects the request. With merging and an undated group, only
                // dated or holiday-overlapping conflicts reject. For example, merging on, this
                // group undated and one undated non-holiday conflict lets the assignment through.
                if (!result.Partition.MergeAPGConflicts || result.StartedOn != null || result.ExpiresOn != null)
                {
                    if (result.Partition.MergeAPGConflicts && (result.StartedOn != null || result.ExpiresOn != null)
                                                          && conflicts.Any())
                    {
                        return await ReturnValidationError(id, new ValidationResult(string.Format(Validation.APGExpiryConflictEdit, String.Join(",", conflicts.Select(a => a.Name)))));

                    }else if (conflicts.Any())
                    {
                        return await ReturnValidationError(id, new ValidationResult(string.Format(Validation.APGGroupConflict, String.Join(", ", conflicts.Select(a => a.Name)))));
                    }
                }else if (conflicts.Where(e => e.StartedOn != null || e.ExpiresOn != null).Any())
                {
                    return await ReturnValidationError(id, new [] {new ValidationResult(string.Format(Validation.APGExpiryConflictEdit, String.Join(", ", 
                        conflicts.Where(e => e.StartedOn != null || e.ExpiresOn != null).Select(a => a.Name))))});
                }else if(conflicts.Where(e => e.HolidayTimezoneGroupId != result.HolidayTimeZoneGroupId).Any())
                {
                    return await ReturnValidationError(id, new[] {new ValidationResult(string.Format(Validation.APGHolidayConflictEdit, String.Join(", ", 
                        conflicts.Where(e => e.HolidayTimezoneGroupId != result.HolidayTimeZoneGroupId).Select(a => a.Name))))});
                }

                existingAssignment = new APGFloorAssignment
                {
                    Floor = floorExists, 
                    UserTimeZone = tmzExists,
                    AccessPrivilegeGroup = result
                };
                    
                //there is no existing floor association with any apg
                db.APGFloorAssignments.Add(existingAssignment);
                // The activity is created on the same context, so it is saved or lost together
                // with the assignment.
                _adminActivityFactory.Create(db,result,ActivityType.Added, floorExists ,
                   tmzExists.Name);

            }else
            {
                // The old floor and schedule name are read before Remove so the update activity
                // can show old against new.
                var oldFloor = existingAssignment.Floor;
                oldTimezone = existingAssignment.UserTimeZone.Name;
                //change the existing floor association with the apg
                db.APGFloorAssignments.Remove(existingAssignment);
                // The row is removed and re-added, not edited in place. The replacement keeps the
                // same FloorId and changes only the schedule.
                db.APGFloorAssignments.Add(new APGFloorAssignment()
                {
                    FloorId = existingAssignment.FloorId,
                    UserTimeZone = tmzExists,
                    AccessPrivilegeGroup = result
                });
                _adminActivityFactory.Create(db,result,ActivityType.Updated, 
                  oldFloor ,oldTimezone, tmzExists.Name );
            }

            // The count of written entries from this one save is returned to the caller as the
            // update result.
            var res = await db.SaveChangesAsync();

            return new OkObjectResult(new GenericUpdateResponse(id, res));
        }
    }
}
