/*
 * Adds or changes the schedule under which one door reader belongs to an access group, and answers
 * with the number of saved rows. The group, schedule and reader each pass permission and
 * soft-delete filters and must share the group's partition, or the call returns not found. A
 * model-specific schedule rule can end the call with a validation error, and so can conflict
 * rules, which apply to new assignments only. Accepted changes are logged as admin activity, sent
 * to two lock links and then saved together.
 */
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    public partial class AccessPrivilegeGroupsController : SydeRo
    {
        /// <summary>
        /// Returns 404 for the first route value that cannot be resolved, 400 for a broken rule,
        /// and otherwise 200 with the group id and the SaveChangesAsync count.
        /// </summary>
        [HttpPut("/api/AccessPrivilegeGroups/{id}/Readers/{readerId}/{timeZoneId}")]
        [RequiresAccessToAnyPartition(Permissions.Edit_Access_Privilege_Groups)]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<GenericUpdateResponse>> AddOrUpdateReaderAssignment([FromRoute] int id, [FromRoute] int readerId, [FromRoute] int timeZoneId)
        {
            using (var db = await GetDb())
            {
                var adminSession = await GetAdminSession();
                // Loads the group with its assignments, their schedules and readers, and its
                // partition, because later steps read all of them; a group the admin may not edit
                // looks the same as a missing one.
                var accessGroup = await ProtectorNet.Db.PermissionQueryableHelpers.FilterActorByPermission(db.AccessPrivilegeGroups
                    .Include(e => e.ReadersAssigned).ThenInclude(e => e.UserTimeZone)
                    .Include(e => e.ReadersAssigned).ThenInclude(e => e.Reader)
                    .Include(e => e.Partition), adminSession, Permissions.Edit_Access_Privilege_Groups).FilterSoftDeleted().FirstOrDefaultAsync(a => a.Id == id);
                if (accessGroup == null)
                    return ReturnNotFoundError("id", id);
                // A schedule from another partition also gives not found, even when its id is
                // valid.
                var utz = await ProtectorNet.Db.PermissionQueryableHelpers.FilterActorByPermission(from a in db.UserTimeZones.Include(e => e.TimeSpans)
                        where a.Id == timeZoneId && a.PartitionId == accessGroup.PartitionId
                                                                   select a,
                    adminSession, Permissions.View_User_TimeZones, Permissions.Edit_Access_Privilege_Groups).FilterSoftDeleted().FirstOrDefaultAsync();

                if (utz == null)
                    return ReturnNotFoundError("timeZoneId", timeZoneId);

                // A match here picks the update path below; the assignments come from the group
                // loaded above, so no extra query runs.
                var existingAssignment =
                    accessGroup.ReadersAssigned.Where(e => e.ReaderId == readerId)
                        .FirstOrDefault();

                IQueryable<Db.HardwarePanel> tempPanels = db.Sites.FilterSoftDeleted().SelectMany(a => a.Panels);

                // Only readers on the four listed panel types qualify; panel and reader must be
                // undeleted, sit on an undeleted site, pass the permission filter and belong to
                // the group's partition.
                var reader = await Db.PermissionQueryableHelpers.FilterDoorReaderByPermission(tempPanels
                        .Where(e => e is DoorPanel || e is SchlageGateway || e is AssaDSR || e is LocksetIntegrationGateway)
                        .FilterSoftDeleted()
                        .SelectMany(a => a.Readers)
                        .FilterSoftDeleted(), adminSession,
                    Permissions.View_Doors, Permissions.Edit_Access_Privilege_Groups)
                    .Include(e => e.ParentPanel)
                    .Where(a => a.Id == readerId && a.ParentPanel.PartitionId == accessGroup.PartitionId)
                    .FirstOrDefaultAsync();

                if (reader == null)
                    return ReturnNotFoundError("readerId", readerId);


                // For this one panel model the schedule must be a block, as judged by the event
                // server; readers on other models skip the check.
                if (reader.ParentPanel.PanelModel == "Evo-Saffire")
                {
                    var utzBlock = await db.UserTimeZones.Include(e => e.TimeSpans)
                        .Where(e => e.Id == utz.Id)
                        .FirstOrDefaultAsync();
                    var isTimezoneBlock = _kabaEventServer.CheckIfTimezoneIsBlock(utz);

                    if (!isTimezoneBlock)
                    {
                        return await ReturnValidationError(utz,
                            new ValidationResult("Evo Saffire Locksets Can Only Be Paired With Schedules that are In a Block")
                        );
                    }
                }

                // Conflict checks run only when the reader is new to this group, so changing the
                // schedule of an existing assignment skips them.
                if (existingAssignment == null)
                {
                    //ensure no other assignment for the reader is on the same timezone
                    var conflictingAPGs = await _databaseOperations.QueryReaderToAPGValidityCheck(db.Database.GetDbConnection(),
                        reader.Id,
                        accessGroup.Id);

                    // Any conflict is rejected unless the partition merges conflicts and this
                    // group has no start or expiry. For example, with merging on and both dates
                    // null, conflicting groups are accepted only if none of them has a start, an
                    // expiry or another holiday group.
                    if (!accessGroup.Partition.MergeAPGConflicts || accessGroup.StartedOn != null ||
                        accessGroup.ExpiresOn != null)
                    {
                        if (conflictingAPGs.Any())
                        {
                            return await ReturnValidationError(id,
                                new ValidationResult(string.Format(Lang.Validation.APGReaderConflict,
                                    string.Join(", ", conflictingAPGs.Select(a => a.Name)), reader.Name)));
                        }
                    }
                    else
                    {
                        // Activation conflicts are checked first, so holiday conflicts are
                        // reported only when no conflicting group has dates.
                        var hasActivationConflicts = conflictingAPGs.Where(e => e.StartedOn != null || e.ExpiresOn != null);

                        if (hasActivationConflicts.Any())
                        {
                            return await ReturnValidationError(id,
                                new ValidationResult(string.Format(Lang.Validation.APGExpiryConflictEdit,
                                    string.Join(", ", hasActivationConflicts.Select(a => a.Name)))));
                        }

                        var holidaysConflicts = conflictingAPGs.Where(a => a.HolidayTimezoneGroupId != accessGroup.HolidayTimeZoneGroupId);
                        if (holidaysConflicts.Any())
                        {
                            return await ReturnValidationError(id,
                                new ValidationResult(string.Format(Lang.Validation.APGHolidayConflictEdit,
                                    string.Join(", ", holidaysConflicts.Select(a => a.Name)))));
                        }
                    }

                    var newAssignment = new APGReaderAssignment
                        { Reader = reader, UserTimeZone = utz, AccessPrivilegeGroup = accessGroup };

                    db.APGReaderAssignments.Add(newAssignment);

                    //add to admin activity
                    _adminActivityFactory.Create(db, accessGroup, ActivityType.Added, reader,
                        utz.Name);

                    //Send Engage Command 
                    await _engageLink.AddEngageLockAPG(adminSession.TenantId, id, timeZoneId, reader);

                    //Send ACaccess commands
                    await _dsrAccessPointLink.AddAccessPointAPG(adminSession.TenantId, id, timeZoneId, reader);

                    // Nothing is written to the database before this call, which saves the
                    // assignment and the activity record together after both lock links have been
                    // called.
                    var changes = await db.SaveChangesAsync();

                    return Ok(new GenericUpdateResponse(id, changes));
                }                    
                else
                {
                    // The old name is read before the row is removed, so the activity record can
                    // show both the old and the new schedule names.
                    var oldTZName = existingAssignment.UserTimeZone.Name; //save prior TZ name
                    var oldReader = existingAssignment.Reader;
                    // The assignment is replaced rather than edited: the old row is marked for
                    // deletion and a new row with the same reader id and the new schedule is
                    // added, and the save below writes both.
                    db.APGReaderAssignments.Remove(existingAssignment);
                    db.APGReaderAssignments.Add(new APGReaderAssignment
                    {
                        ReaderId = existingAssignment.ReaderId,
                        UserTimeZone = utz,
                        AccessPrivilegeGroup = accessGroup,
                    });
                    _adminActivityFactory.Create(db, accessGroup, ActivityType.Modified, oldReader, oldTZName, utz.Name);
                    
                    // These are the same link calls as the add path, now carrying the new
                    // schedule.
                    await _engageLink.AddEngageLockAPG(adminSession.TenantId, id, timeZoneId, reader);

                    await _dsrAccessPointLink.AddAccessPointAPG(adminSession.TenantId, id, timeZoneId, reader);

                    var assignmentChanges = await db.SaveChangesAsync();

                    return Ok(new GenericUpdateResponse(id, assignmentChanges));
                }
            }
        }

    }
}
