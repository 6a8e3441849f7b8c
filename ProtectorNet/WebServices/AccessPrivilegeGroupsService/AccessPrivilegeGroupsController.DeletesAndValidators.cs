/*
 * Removes access privilege groups, and the user or tag links on them, for an administrator
 * session. Every endpoint first looks the group up through the session's permission filter and a
 * soft-delete filter, so a group the caller cannot see returns 404. Local changes and the audit
 * entry are saved together in one SaveChangesAsync call. Directory, lock and linking services are
 * called after that save, apart from the DSR removal in the group delete, which runs first. The
 * private validators return ValidationResult.Success or an error keyed to the property it
 * concerns.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.CommonActors;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.AD;
using Microsoft.FeatureManagement.Mvc;
using Newtonsoft.Json.Linq;
using ProtectorNet.Assa.Session.Abstract;
using Microsoft.Extensions.Options;
using ProtectorNet.Linking;
using System.Data;
using ProtectorNet.Database.SQL;
using System.Reflection;
using ProtectorNet.Linking.Triggers;
using ProtectorNet.CacheTools;
using ProtectorNet.EntraID;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    public partial class AccessPrivilegeGroupsController : SydeRo
    {
        /// <summary>
        /// Deletes the specified access privilege group.
        /// </summary>
        /// <param name="id">The ID of the access privilege group to delete.</param>
        /// <response code="200">Ok. The action was successful.</response>
        /// <response code="404">Not Found. The specified access privilege group was not found.</response>
        /// <returns>A task that represents the asynchronous operation.</returns>
        [RequiresAccessToAnyPartition(Permissions.Delete_Access_Privilege_Groups)]
        [HttpDelete("/api/AccessPrivilegeGroups/{id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteAccessPrivilegeGroup([FromRoute] int id)
        {
            using MainDatabaseContext db = await GetDb();

            // The session supplies both the permission filters and the tenant and customer IDs
            // passed to the external services.
            var session = await GetAdminSession();

            var record = await db.AccessPrivilegeGroups.FilterActorByPermission(session, Permissions.Delete_Access_Privilege_Groups).FilterSoftDeleted().Where(a => a.Id == id).FirstOrDefaultAsync();
            if (record == null) return ReturnNotFoundError(nameof(id), id);

            // This runs before anything is saved locally, so if it throws, the local database is
            // left unchanged.
            await _dsrAccessPointLink.DeleteAPGFromDSR(session.TenantId, id);

            // Only visits that end or start in the future lose their link to the group; a visit
            // that ended yesterday keeps its link. The query is deferred and is enumerated by
            // RemoveRange.
            var visits = db.Visits.Where(v => (v.UtcEndTime > DateTime.UtcNow) || (v.UtcStartTime > DateTime.UtcNow)).Include(a => a.APGs).SelectMany(x => x.APGs).Where(x => x.AccessPrivilegeGroupId == id);
            db.VisitAPGs.RemoveRange(visits);

            // Room links are removed whatever their time, unlike the visit links.
            var rooms = db.RoomAPGs.Where(r => r.AccessPrivilegeId == id);
            db.RoomAPGs.RemoveRange(rooms);

            // The row stays in the table; the lookups in this controller skip it afterwards
            // through FilterSoftDeleted.
            record.DoSoftDelete();
            _adminActivityFactory.Create(db, record, ActivityType.Deleted);

            // One save commits the visit and room link removals, the soft delete and the audit
            // entry together.
            await db.SaveChangesAsync();

            if (record.GroupSource == ObjectSource.EntraId)
            {
                await _entraIDServer.RemoveAccessPrivilegeGroup(session.TenantId, id);
            }

            // These raw-connection operations run outside the change tracker, after the save above
            // has committed.
            await _databaseOperations.DeleteAccessPrivilegeGroupUsers(db.Database.GetDbConnection(), id);
            // For LDAP groups, users left with no group are pruned before cards with no users, so
            // cards freed by the first step can be caught by the second. The AD configuration is
            // refreshed last.
            if (record.GroupSource == ObjectSource.LDAP)
            {
                await _databaseOperations.DeleteLdapUsersWithNoAPG(db.Database.GetDbConnection());
                await _databaseOperations.DeleteLdapCardsWithNoUsers(db.Database.GetDbConnection());
                await _adManager.UpdateConfiguration(session.TenantId, false);
            }
            return new OkObjectResult(new GenericDeleteResponse(id));
        }

        /// <summary>
        /// Deletes a user assignment from an access privilege group.
        /// </summary>
        /// <param name="id">The ID of the access privilege group.</param>
        /// <param name="userId">The ID of the user to be deleted from the access privilege group.</param>
        /// <response code="200">Ok. The action was successful.</response>
        /// <response code="400">Bad Request. The user is not assigned to the access privilege group.</response>
        /// <response code="404">Not Found. The access privilege group or user was not found.</response>
        /// <returns>The result of the delete user assignment operation.</returns>
        [RequiresAccessToAnyPartition(Permissions.Manage_Access_Privilege_Group_Membership)]
        [HttpDelete("/api/AccessPrivilegeGroups/{id}/Users/{userId}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<GenericUpdateResponse>> DeleteUserAssignment([FromRoute] int id, [FromRoute] int userId)
        {
            using MainDatabaseContext db = await GetDb();

            var session = await GetAdminSession();

            // Removing a member requires Manage on the group itself, checked in addition to the
            // user lookup below.
            var accessGroup = await db.AccessPrivilegeGroups.FilterActorByPermission( session, Permissions.Manage_Access_Privilege_Group_Membership).FilterSoftDeleted().Where(a => a.Id == id).FirstOrDefaultAsync();
            if (accessGroup == null) return ReturnNotFoundError(nameof(id), id);

            // The user is reached through the customer's partitions and filtered by two permission
            // sets. The user's groups and partitions are loaded eagerly so that the assignment
            // check below can run in memory.
            var user = await db.Partitions.BindCustomer(session.CustomerId).FilterSoftDeleted()
                .Include(a => a.Users).ThenInclude(a => a.User).ThenInclude(a => a.AccessPrivillegeGroups).ThenInclude(a => a.AccessPrivilegeGroup)
                .Include(a => a.Users).ThenInclude(a => a.User).ThenInclude(a => a.Partitions)
                .SelectMany(a => a.Users).FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.Manage_Access_Privilege_Group_Membership, Permissions.View_Users)
                .Select(a => a.User).FilterSoftDeleted().Where(a => a.Id == userId).FirstOrDefaultAsync();
            if (user == null) return ReturnNotFoundError(nameof(userId), userId);

            // If the user is not in this group, or the group is deleted, the call returns 200 with
            // a change count of 0. Repeating the call therefore gives the same answer.
            var result = user.AccessPrivillegeGroups.Where(a => a.AccessPrivilegeGroupId == id && !a.AccessPrivilegeGroup.DeletedOn.HasValue).Select(a => a.AccessPrivilegeGroup).FirstOrDefault();
            if (result == null) return new OkObjectResult(new GenericUpdateResponse(id, 0));

            // Membership of groups synced from LDAP or Entra ID cannot be edited here; a
            // validation error is returned instead.
            if (result.GroupSource == ObjectSource.LDAP)
                return await ReturnValidationError(id, new[] { new ValidationResult(Validation.APGCannotChangeLDAPUsers) });

            if (result.GroupSource == ObjectSource.EntraId)
                return await ReturnValidationError(id, new[] { new ValidationResult(Validation.APGCannotChangeEntraIDUsers) });

            // First throws if the group's Users collection holds no entry for this user.
            result.Users.Remove(result.Users.Where(a => a.UserId == user.Id).First());

            result.LastEditedOn = DateTime.Now;

            // The audit entry records the removed user as the related object and is written by the
            // same save.
            _adminActivityFactory.Create(db, result, ActivityType.Modified, user);

            // changeCount is the number of rows Entity Framework wrote in this save.
            int changeCount = await db.SaveChangesAsync();

            // The linking trigger runs only after the save, so it sees the committed membership.
            // It is tagged "APGRemoval" and given the group ID.
            await _linkingManager.TriggerDbUser(session.TenantId, session, db, session.CustomerId, result.PartitionId, user, UserDbTriggers.Updated, "APGRemoval", result.Id);

            var response = await _odysseyDSRLink.DeleteUserFromAuthorization(session.TenantId, user, id);

            return new OkObjectResult(new GenericUpdateResponse(id, changeCount));
        }

        /// <summary>
        /// Deletes a tag assignment from an access privilege group.
        /// </summary>
        /// <param name="id">The ID of the access privilege group.</param>
        /// <param name="tagId">The ID of the tag to be deleted.</param>
        /// <response code="200">Ok. The action was successful.</response>
        /// <response code="404">Not Found. The access privilege group or tag was not found.</response>
        /// <returns>The result of the delete tag assignment operation.</returns>
        [RequiresAccessToAnyPartition(Permissions.Edit_Access_Privilege_Groups)]
        [HttpDelete("/api/AccessPrivilegeGroups/{id}/Tags/{tagId}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [FeatureGate(VendorFeatureFlags.TagBasedAccess)]
        public async Task<ActionResult<GenericUpdateResponse>> DeleteTagAssignment([FromRoute] int id, [FromRoute] int tagId)
        {
            using MainDatabaseContext db = await GetDb();

            var session = await GetAdminSession();

            // Tags are included so that the Remove below works on the loaded collection and the
            // save deletes the link.
            var accessGroup = await db.AccessPrivilegeGroups.FilterActorByPermission(session, Permissions.Edit_Access_Privilege_Groups).FilterSoftDeleted()
                .Where(a => a.Id == id).Include(a => a.Tags).FirstOrDefaultAsync();
            if (accessGroup == null) return ReturnNotFoundError(nameof(id), id);

            // The tag is looked up among the group's loaded tags, so a tag not linked to the group
            // returns 404.
            var tag = accessGroup.Tags.Where(t => t.Id == tagId).SingleOrDefault();
            if (tag == null) return ReturnNotFoundError(nameof(tagId), tagId);

            // Removing the tag from the loaded collection makes the save delete the link.
            accessGroup.Tags.Remove(tag);

            _adminActivityFactory.Create(db, accessGroup, ActivityType.Modified, tag);

            int changeCount = await db.SaveChangesAsync();
            return new OkObjectResult(new GenericUpdateResponse(id, changeCount));
        }

        /// <summary>
        /// Names are compared in lower case against non-deleted groups in the same partition,
        /// excluding the record itself. For example, renaming "Lobby" to "LOBBY" passes, but
        /// "lobby" fails with NameInUse on Name when another group in the same partition already
        /// uses it. A value that is not a string always passes.
        /// </summary>
        private async Task<ValidationResult> ValidateUniqueName(MainDatabaseContext db, AccessPrivilegeGroup record, PropertyInfo property, object value)
        {
            var newName = value as string;
            if (newName != null)
            {
                newName = newName.ToLower();
                var conflicts = await db.AccessPrivilegeGroups.Where(a => a.PartitionId == record.PartitionId && a.DeletedOn == null && a.Name.ToLower() == newName && a.Id != record.Id).AnyAsync();
                if (conflicts) return new ValidationResult(Validation.NameInUse, new[] { nameof(AccessPrivilegeGroup.Name) });
            }
            return ValidationResult.Success!;
        }



        /// <summary>
        /// The selected holiday group must exist in the APG's partition and must not be deleted.
        /// Convert.ToInt32 turns a null value into 0, which is then looked up like any other ID,
        /// and it throws on a non-numeric string. A failure is reported against
        /// HolidayTimeZoneGroupId.
        /// </summary>
        private async Task<ValidationResult> ValidationHolidayTimeZoneSelection(MainDatabaseContext db, AccessPrivilegeGroup apg,
            PropertyInfo property, object value)
        {
            var newId = Convert.ToInt32(value);
            var record = await db.HolidayUserGroups.Where(a => a.Id == newId && a.PartitionId == apg.PartitionId && a.DeletedOn == null).FilterSoftDeleted().FirstOrDefaultAsync();
            if (record == null) return new ValidationResult(Validation.HolidayGroupNotFound, new[] { nameof(AccessPrivilegeGroup.HolidayTimeZoneGroupId) });
            return ValidationResult.Success!;
        }

        /// <summary>
        /// Passes the three ID lists to a single database query over the raw connection and returns
        /// the conflicts it finds.
        /// </summary>
        private async Task<IEnumerable<APGConflict>> WillNewAPGConflict(MainDatabaseContext db, List<int> users, List<int> readers, List<int> floors)
        {
            return await _databaseOperations.QueryNewAPGValidityCheck(db.Database.GetDbConnection(), users, readers, floors);
        }
    }
}
