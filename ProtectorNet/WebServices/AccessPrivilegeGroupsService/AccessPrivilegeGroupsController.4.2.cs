/*
 * Removes a user from an access privilege group and provides two property validators plus a
 * conflict check for a proposed group. The delete action loads the group and the user through
 * permission filters and returns not-found when either is missing. It then drops the membership,
 * stamps the group, records admin activity and saves, and fires the user linking trigger only
 * after the save. The validators take the context, the record and a proposed value, and return
 * ValidationResult.Success when nothing clashes.
 */
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.ACE;
using ProtectorNet.AdminActivity;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.DateHelpers;
using ProtectorNet.Lang;
using ProtectorNet.Linking.Triggers;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.PanelChangeTracker.Abstract;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Database.SQL;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using ProtectorNet.Context;
using ProtectorNet.ModelBinder;
using ProtectorNet.Database;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using ProtectorNet.WebAPI.Common;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.WebAPI.Common.Attributes;
using Microsoft.AspNetCore.Authorization;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    public partial class AccessPrivilegeGroupsController : SydeRo
    {
        [HttpDelete("/api/AccessPrivilegeGroups/{Id}/Users/{UserId}")]
        [RequiresAccessToAnyPartition(Permissions.CanUpdateAccessPrivilegeGroups)]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<GenericUpdateResponse>> DeleteUserAssignment([FromRoute] int id, [FromRoute] int userId)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // The group counts as found only if the session holds CanUpdateAccessPrivilegeGroups
            // for it and it is not soft-deleted.
            var accessGroup = await db
                .AccessPrivilegeGroups
                .FilterActorByPermission(session, Permissions.CanUpdateAccessPrivilegeGroups)
                .FilterSoftDeleted()
                .Where(a => a.Id == id)
                .FirstOrDefaultAsync();
            if (accessGroup == null)
            {
                return ReturnNotFoundError(nameof(id), id);
            }

            // The user is reached through the partition links of the session's customer, and each
            // link must pass both CanUpdatePartitions and CanUpdateAccessPrivilegeGroups. The
            // includes load the user's group memberships and partitions, so the membership lookup
            // below runs in memory.
            var user = await db
                .Partitions
                .BindCustomer(session.CustomerId)
                .FilterSoftDeleted()
                .Include(p => p.Users)
                .ThenInclude(u => u.User)
                .ThenInclude(u => u.AccessPrivillegeGroups)
                .ThenInclude(u => u.AccessPrivilegeGroup)
                .Include(p => p.Users)
                .ThenInclude(u => u.User)
                .ThenInclude(u => u.Partitions)
                .SelectMany(p => p.Users)
                .FilterActorByPermission(session,
                e => e.PartitionId,
                e => e.UserId,
                Permissions.CanUpdatePartitions,
                Permissions.CanUpdateAccessPrivilegeGroups)
                .Select(a => a.User)
                .FilterSoftDeleted()
                .Where(a => a.Id == userId)
                .FirstOrDefaultAsync();
            if (user == null)
            {
                return ReturnNotFoundError(nameof(userId), userId);
            }

            // A user outside this group, or a group deleted since the first query, both give null
            // here.
            var result = user.AccessPrivillegeGroups.Where(a => a.AccessPrivilegeGroupId == id && !a.AccessPrivilegeGroup.DeletedOn.HasValue)
                .Select(a => a.AccessPrivilegeGroup).FirstOrDefault();
            if (result == null)
            {
                // Removing a user who is not a member succeeds with a change count of 0, so
                // repeating the call still returns 200.
                return new OkObjectResult(new GenericUpdateResponse(id, 0));
            }

            // Membership of directory-synced groups comes from LDAP or Entra ID, so a local removal
            // is refused with a validation error and nothing is changed.
            if (result.GroupSource == ObjectSource.LDAP)
            {
                return await ReturnValidationError(id, new ValidationResult(Validation.APGCannotChangeLDAPUsers));
            }
            if (result.GroupSource == ObjectSource.EntraId)
            {
                return await ReturnValidationError(id, new ValidationResult(Validation.APGCannotChangeEntraIDUsers));
            }

            // The link entity was loaded through the user's memberships, so EF relationship fix-up
            // places the same instance in result.Users and First finds it.
            result.Users.Remove(result.Users.Where(a => a.UserId == user.Id).First());
            result.LastEditedOn = DateTime.Now;
            _adminActivityFactory.Create(db, result, ActivityType.Updated, user);
            // The response reports every row written by this save, including the group edit and
            // whatever the activity call added to the context.
            var changeCount = await db.SaveChangesAsync();
            // The trigger runs after the save, so linked actions see the removal already stored.
            // It is tagged "APGRemoval" and carries the group id.
            await _linkingManager.TriggerDbUser(session.TenantId, session, db, session.CustomerId, result.PartitionId, user,
                UserDbTriggers.APG, "APGRemoval", result.Id);
            return new OkObjectResult(new GenericUpdateResponse(id, changeCount));
        }

        private async Task<ValidationResult> ValidateUniqueName(MainDatabaseContext db, AccessPrivilegeGroup record, PropertyInfo property, object value)
        {
            if (value is string newName)
            {
                // Both sides are lowered, so "Lobby" clashes with an existing "LOBBY". A value
                // that is not a string skips the check and passes.
                newName = newName.ToLower();
                // Uniqueness applies only among undeleted groups in the same partition, and the
                // record itself is excluded so that saving its current name passes.
                bool conflicts = await db.AccessPrivilegeGroups.Where(a => a.PartitionId == record.PartitionId &&
                    a.DeletedOn == null && a.Name.ToLower() == newName && a.Id != record.Id).AnyAsync();
                if (conflicts)
                {
                    return new ValidationResult(Validation.NameInUse, new[] { nameof(record.Name) });
                }
            }
            return ValidationResult.Success;
        }

        private async Task<ValidationResult> ValidationHolidayTimeZoneSelection(MainDatabaseContext db, AccessPrivilegeGroup apg, PropertyInfo property, object value)
        {
            // Convert.ToInt32 turns null into 0 and throws on text that is not numeric.
            var newId = Convert.ToInt32(value);
            // The holiday group must belong to the same partition as the access privilege group
            // and must not be deleted.
            var record = await db.HolidayUserGroups
                .FilterSoftDeleted()
                .Where(a => a.Id == newId && a.PartitionId == apg.PartitionId && a.DeletedOn == null)
                .FirstOrDefaultAsync();
            if (record == null)
            {
                return new ValidationResult(Validation.HolidayGroupNotFound, new[] { nameof(apg.HolidayTimeZoneGroupId) });
            }
            return ValidationResult.Success;
        }

        private async Task<IEnumerable<APGConflict>> WillNewAPGConflict(MainDatabaseContext db, List<int> users, List<int> readers, List<int> floors)
        {
            var conflicts = new List<APGConflict>();
            // The check runs as a query on the context's underlying connection, and its rows
            // become the returned conflicts.
            conflicts.AddRange(await _databaseOperations.QueryNewAPGValidityCheck(db.Database.GetDbConnection(), users, readers, floors));
            return conflicts;
        }
    }
}
