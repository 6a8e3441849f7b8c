/*
 * Removes a user from a partition and checks that partition names are unique. Delete finds the
 * user through the partitions the session's customer owns and the admin may edit. It refuses the
 * removal when it would leave the user with no live partition. It then drops the membership and
 * every access privilege group tied to that partition, records admin activity, saves, and only
 * afterwards fires the linking trigger. ValidateUniqueName checks a proposed name against the
 * customer's other live partitions, ignoring case.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.AdminActivity;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.TaskManager;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.PartitionsService
{
    public partial class PartitionsController : SydeRo
    {
        [RequiresAccessToAnyPartition(Permissions.Edit_Partitions)]
        [HttpDelete("/api/Partitions/{Id}/Users/{UserId}")]
        public async Task<ActionResult<GenericUpdateResponse>> Delete([FromRoute] int id, [FromRoute] int userId)
        {
            MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();
            // Starting from Partitions applies the customer binding and soft-delete filters first;
            // the includes load the memberships and privilege groups used below. The user matches
            // through any editable partition, not necessarily the one given by id.
            User user = await db.Partitions
                                .BindCustomer(session.CustomerId)
                                .FilterSoftDeleted()
                                .Include(a => a.Users).ThenInclude(a => a.Partition)
                                .Include(a => a.Users).ThenInclude(a => a.User).ThenInclude(a => a.AccessPrivillegeGroups).ThenInclude(a => a.AccessPrivilegeGroup)
                                .Include(a => a.Users).ThenInclude(a => a.User).ThenInclude(a => a.Partitions).ThenInclude(e => e.Partition)
                                .SelectMany(a => a.Users)
                                .FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.Edit_Partitions)
                                .Select(a => a.User)
                                .FilterSoftDeleted()
                                .Where(a => a.Id == userId)
                                .FirstOrDefaultAsync();
            if (user == null) return new NotFoundObjectResult(userId);

            UserPartitions removalUP = user.Partitions.Where(a => a.Partition.Id == id && a.Partition.DeletedOn == null)
                                           .FirstOrDefault();

            if (removalUP == null) return new NotFoundObjectResult(id);
            // Only non-deleted partitions count: a user in A and in a deleted B counts 1, so
            // removing A is refused.
            if (user.Partitions.Where(a => a.Partition.DeletedOn == null).Count() == 1)
            {
                return await ReturnValidationError(Request, new ValidationResult(Validation.UserRequiresPartitions));
            }

            user.Partitions.Remove(removalUP);
            // Loops over a copy so entries can be removed from the user's collection during the
            // loop.
            var apgList = user.AccessPrivillegeGroups.ToList();
            foreach (var apg in apgList)
                if (apg.AccessPrivilegeGroup.PartitionId == removalUP.PartitionId)
                {
                    user.AccessPrivillegeGroups.Remove(apg);
                    _adminActivityFactory.Create(db, apg.AccessPrivilegeGroup, ActivityType.Updated, user);
                }
            
            _adminActivityFactory.Create(db, removalUP.Partition, ActivityType.Updated, user);

            int changeCount = await db.SaveChangesAsync();

            // Runs after SaveChangesAsync, so the removal is already stored when linking reacts.
            await _linkingManager.TriggerDbUser(session.TenantId, session, db, user.CustomerId, removalUP.PartitionId, user, ProtectorNet.Linking.Triggers.UserDbTriggers.Deleted, "PartitionRemoval", id);

            // Id in the response is the partition id, not the user id.
            return new OkObjectResult(new GenericUpdateResponse { Changes = changeCount, Id = id });
        }

        private async Task<ValidationResult> ValidateUniqueName(MainDatabaseContext db, Partition record, System.Reflection.PropertyInfo property, object value)
        {
            var newName = value as string;
            // A null or non-string value skips the check and counts as valid.
            if (newName != null)
            {
                newName = newName.ToLower();
                // Both sides are lower-cased for a case-insensitive match, and the record's own id
                // is excluded so keeping its current name is not a conflict.
                var conflicts = await db.Partitions.Where(a => a.DeletedOn == null && a.Id != record.Id && a.CustomerId == record.CustomerId && a.Name.ToLower() == newName).AnyAsync();
                if (conflicts) return new ValidationResult(Validation.NameInUse, new string[] { "Name" });
            }

            return ValidationResult.Success;
        }
    }
}
