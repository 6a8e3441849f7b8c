/*
 * Handles PATCH requests that attach a reader or a floor to an access privilege group. Each action
 * opens a database context and the admin session, loads the group under the session's permission
 * filter, then loads the named child, which must share the group's partition, and answers
 * not-found when any lookup comes back empty. A reader assignment is created or, when the reader
 * is already on the group, replaced with one that carries the new time zone; a floor assignment is
 * added as a new row. Each change also passes the context to the admin activity factory before a
 * single SaveChangesAsync call.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Database.SQL;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Common.RequestValidator;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json;
using System.Threading.Tasks;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    public partial class AccessPrivilegeGroupsController : SydeRo
    {
        /// <summary>
        /// Assign a <see cref="Reader"/> to an <see cref="AccessPrivilegeGroup"/>.
        /// </summary>
        /// <param name="id">Id of the <see cref="AccessPrivilegeGroup"/>.</param>
        /// <param name="readerId">Id of the <see cref="Reader"/> to associate.</param>
        /// <param name="timeZoneId">Id of the <see cref="UserTimeZone"/> to associate.</param>
        /// <returns><see cref="GenericUpdateResponse"/> with the results of the update operation.</returns>
        [HttpPatch("{id}/AssignReader/{readerId}/{timeZoneId?}")]
        [DenyUseForDistributor]
        [RequestValidator(typeof(GrantReaderAccessByTZRequestValidator))]
        public async Task<ActionResult<GenericUpdateResponse>> AssignReader([NumExistsValidator(typeof(AccessPrivilegeGroupsController), "id")] int id, [NumExistsValidator(typeof(ReadersController), "readerId")] int readerId, [NumExistsValidator(typeof(UserTimeZonesController), "timeZoneId")] int timeZoneId)
        {
            // The context is disposed at the end of the method, and every query and the final save
            // in this action run on it.
            using var db = await GetDb();
            var session = await GetAdminSession();

            // ReadersAssigned is eagerly loaded with each assignment's time zone and reader
            // because the replacement branch below reads the old time zone name and reader from
            // the existing assignment.
            var accessGroup = await db.AccessPrivilegeGroups
                .Include(a => a.ReadersAssigned).ThenInclude(e => e.UserTimeZone)
                .Include(a => a.ReadersAssigned).ThenInclude(e => e.Reader)
                .FilterActorByPermission(session, Permissions.Edit_Access_Privilege_Groups, Permissions.View_Access_Privilege_Groups)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync(a => a.Id == id);

            if (accessGroup == null)
            {
                return ReturnNotFoundError(nameof(id), id);
            }

            // The time zone must belong to the same partition as the group; one from another
            // partition is reported as not found rather than as a separate error.
            var timeZone = await db.UserTimeZones
                .Where(a => a.Id == timeZoneId && a.PartitionId == accessGroup.PartitionId)
                .FilterActorByPermission(session, Permissions.Edit_Access_Privilege_Groups, Permissions.View_Access_Privilege_Groups)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync();

            if (timeZone == null)
            {
                return ReturnNotFoundError(nameof(timeZoneId), timeZoneId);
            }

            // This searches only the assignments loaded with the group, in memory; its result
            // decides below between creating a new assignment and replacing the current one.
            var existingAssignment = accessGroup.ReadersAssigned.Where(a => a.ReaderId == readerId).FirstOrDefault();

            // Readers are reached through sites and their panels, keeping only panels that are
            // DoorPanel or SchlageGateway and dropping soft-deleted rows at each level, so a
            // reader under any other panel type, or under a removed site or panel, counts as not
            // found. The reader's parent panel must also sit in the group's partition.
            var reader = await db.Sites
                .FilterSoftDeleted()
                .SelectMany(a => a.Panels)
                .Where(e => e is DoorPanel || e is SchlageGateway)
                .FilterSoftDeleted()
                .SelectMany(a => a.Readers)
                .FilterSoftDeleted()
                .FilterDoorReaderByPermission(session, Permissions.Edit_Access_Privilege_Groups, Permissions.View_Access_Privilege_Groups)
                .Where(a => a.Id == readerId && a.ParentPanel.PartitionId == accessGroup.PartitionId)
                .FirstOrDefaultAsync();

            if (reader == null)
            {
                return ReturnNotFoundError(nameof(readerId), readerId);
            }

            if (existingAssignment == null)
            {
                // The conflict check uses the raw connection of the same context and runs only for
                // a reader not yet on the group; any rows it returns abort the request, with their
                // names joined by commas into the localized conflict message together with the
                // reader's name.
                var existingConflicts = await _databaseOperations.QueryReaderToAPGValidityCheck(
                    db.Database.GetDbConnection(),
                    reader.Id, accessGroup.Id);

                if (existingConflicts.Any())
                {
                    return await ReturnValidationError(id, new System.ComponentModel.DataAnnotations.ValidationResult(string.Format(ProtectorNet.Lang.Validation.APGReaderConflict, string.Join(",", existingConflicts.Select(a => a.Name)), reader.Name)));
                }

                // Navigation properties are set rather than ids, so EF Core fills the foreign keys
                // from the tracked reader, time zone and group when saving.
                existingAssignment = new APGReaderAssignment()
                {
                    Reader = reader,
                    UserTimeZone = timeZone,
                    AccessPrivilegeGroup = accessGroup
                };
                db.APGReaderAssignments.Add(existingAssignment);
                // The time zone name is passed as the extra detail of the activity entry.
                _adminActivityFactory.Create<AccessPrivilegeGroup, Reader>(db, accessGroup, ActivityType.AddedChildToTarget, reader, new string[] { timeZone.Name });

                // The _engageLink call is awaited before SaveChangesAsync, so it runs before the
                // assignment is written.
                await _engageLink.AddEngageLockAPG(session.TenantId, id, timeZoneId, reader);
                // SaveChangesAsync returns the number of entries EF Core wrote, which becomes the
                // update count in GenericUpdateResponse.
                var result = await db.SaveChangesAsync();
                return Ok(new GenericUpdateResponse(id, result));
            }
            else
            {
                // The old time zone name and reader are captured before the assignment is removed,
                // for the activity entry below.
                var oldTimeZoneName = existingAssignment.UserTimeZone.Name;
                var oldReader = existingAssignment.Reader;
                // Rather than editing the time zone on the existing row, the row is deleted and a
                // fresh one added with the same ReaderId and the new time zone; this happens even
                // when the time zone is unchanged, and the conflict check above is not run on this
                // path.
                db.APGReaderAssignments.Remove(existingAssignment);
                db.APGReaderAssignments.Add(new APGReaderAssignment()
                {
                    ReaderId = existingAssignment.ReaderId,
                    UserTimeZone = timeZone,
                    AccessPrivilegeGroup = accessGroup
                });

                // ModifiedChild records the old and the new time zone names, in that order.
                _adminActivityFactory.Create<AccessPrivilegeGroup, Reader>(db, accessGroup, ActivityType.ModifiedChild, oldReader, new string[] { oldTimeZoneName, timeZone.Name });

                await _engageLink.AddEngageLockAPG(session.TenantId, id, timeZoneId, reader);
                var result = await db.SaveChangesAsync();
                return Ok(new GenericUpdateResponse(id, result));
            }
        }

        /// <summary>
        /// Associate an <see cref="AccessPrivilegeGroup"/> with a <see cref="Floor"/>.
        /// </summary>
        /// <param name="id">Id of the <see cref="AccessPrivilegeGroup"/>.</param>
        /// <param name="floorId">Id of the <see cref="Floor"/> to associate.</param>
        /// <returns><see cref="GenericUpdateResponse"/> with the results of the update operation.</returns>
        [HttpPatch("{id}/AssignFloor/{floorId}")]
        [DenyUseForDistributor]
        [FeatureGate("Elevator")]
        public async Task<ActionResult<GenericUpdateResponse>> AssignFloor([NumExistsValidator(typeof(AccessPrivilegeGroupsController), "id")] int id, [NumExistsValidator(typeof(SitesController), "floorId")] int floorId)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // Only the group row itself is loaded; no assignments are included because nothing
            // here inspects existing floor assignments.
            var existingAccessPrivilegeGroup = await db.AccessPrivilegeGroups
                .FilterActorByPermission(session, Permissions.Edit_Access_Privilege_Groups, Permissions.View_Access_Privilege_Groups).FirstOrDefaultAsync(a => a.Id == id);

            if (existingAccessPrivilegeGroup == null)
            {
                return ReturnNotFoundError(nameof(id), id);
            }

            // The floor is filtered by View_Access_Privilege_Groups alone and must be in the
            // group's partition; a floor elsewhere yields not-found.
            var existingFloor = await db.Floors
                .FilterActorByPermission(session, Permissions.View_Access_Privilege_Groups)
                .FirstOrDefaultAsync(a => a.Id == floorId && a.PartitionId == existingAccessPrivilegeGroup.PartitionId);

            if (existingFloor == null)
            {
                return ReturnNotFoundError(nameof(floorId), floorId);
            }

            // Keys are set directly from the route values and the partition is copied from the
            // group; each call adds a row, with no lookup of an existing assignment for the same
            // floor.
            APGFloorAssignment newAssignment = new APGFloorAssignment()
            {
                AccessPrivilegeGroupId = id,
                FloorId = floorId,
                PartitionId = existingAccessPrivilegeGroup.PartitionId
            };

            db.APGFloorAssignments.Add(newAssignment);
            _adminActivityFactory.Create<AccessPrivilegeGroup, Floor>(db, existingAccessPrivilegeGroup, ActivityType.AddedChildToTarget, existingFloor);

            // The update count again comes from SaveChangesAsync and covers every entry written in
            // this save.
            var result = await db.SaveChangesAsync();
            return Ok(new GenericUpdateResponse(id, result));
        }
    }
}
