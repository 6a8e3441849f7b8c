/*
 * Two PUT endpoints add to an existing access group: one assigns a user, the other attaches a tag.
 * The user path loads the group through the admin's membership permission and refuses LDAP and
 * EntraId groups. It returns early with zero changes when the user already has the group. It then
 * reloads the user through the partitions the admin may manage, runs the conflict rules, adds the
 * join row and saves. The linking trigger and the Odyssey authorization run only after that save.
 * The tag path is feature-gated: it adds the tag to the group's Tags and saves.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using static ProtectorNet.WebAPI.Common.BaseController;
using static ProtectorNet.ServiceExtensionHelpers;
using static ProtectorNet.Db.PermissionQueryableHelpers;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.Linking.Triggers;
using ProtectorNet.Database.SQL;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    public partial class AccessPrivilegeGroupsController : SydeRo
    {
        #region Assignments

        [HttpPut("/api/AccessPrivilegeGroups/{id}/Users/{userId}")]
        [RequiresAccessToAnyPartition(Permissions.Manage_Access_Privilege_Group_Membership)]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status400BadRequest)]
        public async Task<ActionResult<GenericUpdateResponse>> AddUserAssignment([FromRoute] int id, [FromRoute] int userId)
        {
            // The context is disposed when the method returns, so the tracked group and user live
            // only for this request.
            using var db = await GetDb();

            var session = await GetAdminSession();

            // make sure that partition grants access 
            var result = await db.AccessPrivilegeGroups
                .Include(e => e.Partition)
                .FilterActorByPermission(session, Permissions.Manage_Access_Privilege_Group_Membership)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync(a => a.Id == id);

            // A group that exists but is outside the admin's permission gives the same 404 as one
            // that does not exist.
            if (result is null)
                return ReturnNotFoundError(nameof(id), id);

            // LDAP groups cannot be edited or have users added to them
            if (result.GroupSource == ProtectorNet.CommonActors.ObjectSource.LDAP)
                return await ReturnValidationError(id, new ValidationResult(Lang.Validation.APGCannotChangeLDAPUsers));
            // LDAP and EntraId groups are refused before the user is loaded, so their membership
            // cannot be changed here whatever user id is sent.
            if (result.GroupSource == ProtectorNet.CommonActors.ObjectSource.EntraId)
                return await ReturnValidationError(id, new ValidationResult(Lang.Validation.APGCannotChangeEntraIDUsers));

            // This load only serves the "already assigned" shortcut. A null user does not end the
            // request here; the second lookup below decides the 404.
            var user = await db.Users
                .Include(a => a.AccessPrivillegeGroups)
                .Include(a => a.Cards)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync(e => e.Id == userId);

            // nothing to do if user already has this group assigned 
            if (user is not null && user.AccessPrivillegeGroups.Where(a => a.AccessPrivilegeGroupId == result.Id).Any())
                return new OkObjectResult(new GenericUpdateResponse(id, 0));

            // check to make sure that user has access to this apgs partition
            user = await db.Partitions
                .BindCustomer(session.CustomerId)
                .FilterSoftDeleted()
                .Include(e => e.Users)
                    .ThenInclude(e => e.User)
                        .ThenInclude(e => e.Partitions)
                .SelectMany(a => a.Users)
                .Include(e => e.User)
                    .ThenInclude(e => e.Cards)
                .FilterActorByPermission(
                    session,
                    (e) => e.PartitionId,
                    (e) => e.UserId,
                    Permissions.Manage_Access_Privilege_Group_Membership, Permissions.View_Users)
                .Select(a => a.User)
                .FilterSoftDeleted()
                .Where(a => a.Id == userId
                    && a.Partitions.SelectMany(b => b.Partition.AccessGroups).Where(b => b.Id == id).Any())
                .FirstOrDefaultAsync();

            // The second lookup is null when no user with this id sits in a partition that holds
            // this group and that the admin may manage memberships and view users in. A user
            // outside the group's partitions therefore gets 404 rather than a validation error.
            if (user is null)
            {
                return ReturnNotFoundError(nameof(userId), userId);
            }

            // Get details about this users expiry conflicts before added the new assignment so we have them before the collections change
            var readerResults = result.ReadersAssigned.Select(b => b.ReaderId).ToList();
            var floorResults = result.FloorsAssigned.Select(b => b.FloorId).ToList();
            // The returned conflicts are other groups, read here for their Name, StartedOn,
            // ExpiresOn and HolidayTimezoneGroupId.
            var conflicts = await WillUserConflictWith(db, user, result.Id);

            //if merge are set to false, validate that this assignment won't cause holiday / expiry conflicts
            if (!result.Partition.MergeAPGConflicts || (result.StartedOn.HasValue || result.ExpiresOn.HasValue))
            {
                //errors will contains all expiry (pending or active) conflicts, but not changes to time zone/holiday group 
                if (result.Partition.MergeAPGConflicts && (result.StartedOn.HasValue || result.ExpiresOn.HasValue) && conflicts.Any())
                    return await ReturnValidationError(id, new ValidationResult(String.Format(Lang.Validation.APGExpiryConflictEdit, String.Join(",", conflicts.Select(a => a.Name)))));

                //now we'll very strictly error if the assignment is going to either create expiry conflicts or holiday conflicts but we're not merging on either
                else if (conflicts.Any())
                    return await ReturnValidationError(id, new ValidationResult(String.Format(Lang.Validation.APGGroupConflict, String.Join(", ", conflicts.Select(a => a.Name)))));
            }
            //if merge doesn't apply to us and when merge doesn't apply we need to look at merge started / expiedOn
            else
            {
                // Reached only when the partition merges conflicts and this group has neither
                // date. For example, a conflicting group with an ExpiresOn still blocks the
                // assignment, and undated conflicts pass only if they share this group's holiday
                // group.
                var expiryConflicts = conflicts.Where(e => e.StartedOn.HasValue || e.ExpiresOn.HasValue);
                if (expiryConflicts.Any())
                    return await ReturnValidationError(id, new ValidationResult(String.Format(Lang.Validation.APGExpiryConflictEdit, String.Join(", ", expiryConflicts.Select(a => a.Name)))));

                var holidayConflicts = conflicts.Where(e => e.HolidayTimezoneGroupId != result.HolidayTimeZoneGroupId);
                if (holidayConflicts.Any())
                    return await ReturnValidationError(id, new ValidationResult(String.Format(Lang.Validation.APGHolidayConflictEdit, String.Join(", ", holidayConflicts.Select(a => a.Name)))));
            }
            // The timestamp uses local server time, not UTC.
            result.LastEditedOn = DateTime.Now;
            // The group was loaded with tracking, so adding to its Users collection is enough for
            // SaveChangesAsync to insert the join row.
            result.Users.Add(new AccessPrivilegeGroupUsers()
            {
                User = user,
                AccessPrivilegeGroup = result
            });


            // The activity entry is created before SaveChangesAsync, so anything it adds to db is
            // written in the same save and counted in changeCount.
            _adminActivityFactory.Create(db, result, ProtectorNet.CommonActors.ActivityType.Updated, user);

            // changeCount is the number of rows written and is returned to the caller. The early
            // "already assigned" exit reports 0 instead.
            var changeCount = await db.SaveChangesAsync();

            //add user to assignment
            await _linkingManager.TriggerDbUser(session.TenantId, session, db, session.CustomerId, result.PartitionId, user, UserDbTriggers.Updated, "APGAssignment", result.Id);

            //Odyssey Link
            await _odysseyDSRLink.AddUserToAuthorization(session.TenantId, user, id, user.IsSupervisor);


            // The trigger and Odyssey calls above run after the save, so a failure in them leaves
            // the assignment stored.
            return new OkObjectResult(new GenericUpdateResponse(id, changeCount));
        }

        #endregion

        #region Tags

        [HttpPut("/api/AccessPrivilegeGroups/{id}/Tags/{tagId}")]
        [RequiresAccessToAnyPartition(Permissions.Edit_Access_Privilege_Groups)]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status400BadRequest)]
        [Microsoft.FeatureManagement.Mvc.FeatureGate(ProtectorNet.CommonActors.VendorFeatureFlags.TagBasedAccess)]
        public async Task<ActionResult<GenericUpdateResponse>> AddOrUpdateTagAssignment([FromRoute] int id, [FromRoute] int tagId)
        {
            using var db = await GetDb();

            var session = await GetAdminSession();
            // Tags is included so the new tag is added to the loaded collection of this tracked
            // group.
            var result = await db.AccessPrivilegeGroups
                .Include(e => e.Partition)
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.Edit_Access_Privilege_Groups)
                .Include(a => a.Tags)
                .FirstOrDefaultAsync(a => a.Id == id);
            if (result is null)
                return ReturnNotFoundError(nameof(id), id);

            // The tag is looked up by id alone. SingleOrDefault throws if more than one row
            // matches.
            var tag = db.Tags.Where(t => t.Id == tagId).SingleOrDefault();
            if (tag is null)
                return ReturnNotFoundError(nameof(tagId), tagId);

            result.Tags.Add(tag);

            _adminActivityFactory.Create(db, result, ProtectorNet.CommonActors.ActivityType.Updated, tag);

            // The activity entry and the new group-tag link are written in this one save.
            var changeCount = await db.SaveChangesAsync();
            return new OkObjectResult(new GenericUpdateResponse(id, changeCount));
        }

        #endregion
    }
}
