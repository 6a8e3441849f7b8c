/*
 * Route handlers that change an access privilege group's floor, reader and user assignments, and
 * that soft-delete whole groups. Each handler gets the database context and admin session and
 * loads the group through the permission and soft-delete filters. The floor and reader routes also
 * bind the group to the session's customer. If that load finds nothing, the handler answers 404;
 * otherwise it edits the tracked entities, creates an admin activity entry and saves once. Adding
 * a user also refuses directory-synced groups, requires the user to share a partition with the
 * group, checks for conflicts, and notifies linked systems after the save.
 */
using ProtectorNet.AD;
using ProtectorNet.Controllers;
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;
using ProtectorNet.NCE;
using ProtectorNet.Db;
using ProtectorNet.Db.BulkUploads;
using ProtectorNet.Notifications;
using ProtectorNet.STID.Server;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Controllers;
using ProtectorNet.WebAPI.DTOs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Database.SQL;
using ProtectorNet.Notifications.Triggers;
using ProtectorNet.ACE;
using ProtectorNet.Linking.Triggers;
using System.Data;
using ProtectorNet.MultiTenant.Database;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    public partial class AccessPrivilegeGroupsController : SydeRo
    {
        /// <summary>
        /// Upsert of one floor's time zone within the group: a repeat call for the same floor id
        /// overwrites the time zone instead of adding a second row. The route is also behind the
        /// file-import feature flag, so it is not served while that flag is off.
        /// </summary>
        [HttpPut("/api/AccessPrivilegeGroups/{Id}/Floors/{FloorId}/{TimeZoneId}")]
        [RequiresAccessToAnyPartition(Permissions.AddAndEdit)]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status400BadRequest)]
        [FeatureGate(VendorFeatureFlags.FileImport)]
        public async Task<ActionResult<GenericUpdateResponse>> AddOrUpdateFloorAssignment([FromRoute] int id, [FromRoute] int floorId, [FromRoute] int timeZoneId)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // The group must pass the AddAndEdit permission filter, must not be soft-deleted and
            // must belong to the session's customer. Failing any of these gives the same 404
            // below.
            var model = await db.AccessPrivilegeGroups.FilterActorByPermission(session, Permissions.AddAndEdit).FilterSoftDeleted().BindCustomer(session.CustomerId).FirstOrDefaultAsync(a => a.Id == id);
            if (model == null)
            {
                return ReturnNotFoundError(nameof(id), id);
            }

            // Only the first matching assignment is updated. For example, if floor 7 is at time
            // zone 2, a call with time zone 5 changes that row to 5 and adds nothing.
            var checkExists = model.FloorsAssigned.Where(a => a.FloorId == floorId);
            if(checkExists.Any())
            {
                var existing = checkExists.First();
                existing.TimeZoneId = timeZoneId;
            }
            else
            {
                // Adding to the group's collection lets the save below insert the new link row.
                model.FloorsAssigned.Add(new APGFloorAssignment() { APGroupId = model.Id, FloorId = floorId, TimeZoneId = timeZoneId });
            }

            // LastEditedOn is stamped with the server's local time, not UTC.
            model.LastEditedOn = DateTime.Now;
            // The activity entry is created before SaveChangesAsync so it is stored in the same
            // save as the assignment change.
            _adminActivityFactory.Create(db, model, ActivityType.Updated, nameof(model.FloorsAssigned));
            // The number of entries written by this save is passed back to the caller as
            // changeCount.
            int changeCount = await db.SaveChangesAsync();
            return Ok(new GenericUpdateResponse(id, changeCount));
        }

        /// <summary>
        /// Same upsert as the floor route, keyed by reader id and with no feature gate.
        /// </summary>
        [HttpPut("/api/AccessPrivilegeGroups/{Id}/Readers/{ReaderId}/{TimeZoneId}")]
        [RequiresAccessToAnyPartition(Permissions.AddAndEdit)]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status400BadRequest)]
        public async Task<ActionResult<GenericUpdateResponse>> AddOrUpdateReaderAssignment([FromRoute] int id, [FromRoute] int readerId, [FromRoute] int timeZoneId)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            var model = await db.AccessPrivilegeGroups.FilterActorByPermission(session, Permissions.AddAndEdit).FilterSoftDeleted().BindCustomer(session.CustomerId).FirstOrDefaultAsync(a => a.Id == id);
            if (model == null)
            {
                return ReturnNotFoundError(nameof(id), id);
            }

            var checkExists = model.ReadersAssigned.Where(a => a.ReaderId == readerId);
            if (checkExists.Any())
            {
                var existing = checkExists.First();
                existing.TimeZoneId = timeZoneId;
            }
            else
            {
                model.ReadersAssigned.Add(new APGReaderAssignment() { ApgId = model.Id, ReaderId = readerId, TimeZoneId = timeZoneId });
            }

            model.LastEditedOn = DateTime.Now;
            _adminActivityFactory.Create(db, model, ActivityType.Updated, nameof(model.ReadersAssigned));
            int changeCount = await db.SaveChangesAsync();
            return Ok(new GenericUpdateResponse(id, changeCount));
        }

        /// <summary>
        /// Adds one user to a group. It needs the Card permission, and it succeeds without changes
        /// when the user is already a member.
        /// </summary>
        [HttpPut("/api/AccessPrivilegeGroups/{Id}/Users/{UserId}")]
        [RequiresAccessToAnyPartition(Permissions.Card)]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status400BadRequest)]
        public async Task<ActionResult<GenericUpdateResponse>> AddUserAssignment([FromRoute] int id, [FromRoute] int userId)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // Do NOT do bindSites as it will also filter all related users and cards
            var apg = await db.AccessPrivilegeGroups.FilterActorByPermission(session, Permissions.Card).FilterSoftDeleted().FirstOrDefaultAsync(a => a.Id == id);
            if (apg == null)
            {
                return ReturnNotFoundError(nameof(id), id);
            }

            // Membership of LDAP and Entra ID groups is refused with a validation error before any
            // user lookup runs.
            if (apg.GroupSource == ObjectSource.LDAP)
            {
                return await ReturnValidationError(id, new[] { new ValidationResult(Validation.APGCannotChangeLDAPUsers) });
            }
            if (apg.GroupSource == ObjectSource.EntraId)
            {
                return await ReturnValidationError(id, new[] { new ValidationResult(Validation.APGCannotChangeEntraIDUsers) });
            }

            // Look for the user in the database - but do NOT bind sites as it will also filter related cards and readers
            // But we will check sites with permissions
            var user = await db.Users.Include(a=>a.AccessPrivillegeGroups).FilterSoftDeleted().FirstOrDefaultAsync(e => e.Id == userId);

            // If we already have the user assigned...
            if (user != null && user.AccessPrivillegeGroups.Where(a=>a.AccessPrivilegeGroupId == apg.Id).Any())
            {
                // The user is already a member, so the response reports zero changes, nothing is
                // saved and no trigger fires. This lookup has no permission scoping, so the test
                // runs before the scoped query below.
                return Ok(new GenericUpdateResponse(id, 0));
            }

            // The second lookup reaches the user through the customer's partitions, so the
            // permission filter checks Users and Card for each partition and user pair. The user
            // must also belong to at least one partition whose access groups include this group.
            // For example, a user in partitions A and B passes for a group in B, but gets a 404
            // for a group only in C.
            user = await db.Partitions.BindCustomer(session.CustomerId).FilterSoftDeleted()
                                      .Include(e => e.Users).ThenInclude(e => e.User).ThenInclude(e => e.Partitions)
                                      .SelectMany(a => a.Users)
                                      .FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.Users, Permissions.Card)
                                      .Select(a => a.User)
                                      .FilterSoftDeleted()
                                      .Where(a => a.Id == userId
                                               // And the users needs to have at least access to one site in this APG (not necessarily all)
                                               && a.Partitions.SelectMany(b => b.Partition.AccessGroups).Where(b => b.Id == id).Any())
                                      .FirstOrDefaultAsync();

            // A user that is missing, soft-deleted, outside the admin's permissions or sharing no
            // partition with the group always gets the same 404.
            if (user == null)
            {
                return ReturnNotFoundError(nameof(userId), userId);
            }

            // APG -> Floor Assigmne, and APG -> Reader assignment
            // See what floors and readers this APG has - THERE WILL BE NO NEW ONES BEING ADDED (since we are adding users here)
            // So that means it is safe to compute only once, instead of in a loop for however many users we are adding.
            var readerResults = apg.ReadersAssigned.Select(b => b.ReaderId).ToList();
            var floorResults = apg.FloorsAssigned.Select(b => b.FloorId).ToList();

            // User -> [{User -> Partition} -> Site[] -> SiteReaders[] -> Floor, User -> APG -> [Site[] -> Reader ] -> Floor]
            var conflicts = await WillUserConflictWith(db, user, apg.Id);
            // Any conflict blocks the add. The message joins the names of the returned conflicts
            // with commas, for example "Lobby,Garage".
            if (conflicts.Any())
            {
                return await ReturnValidationError(id, new[] { new ValidationResult(string.Format(Validation.APGUserConflict, string.Join(",", conflicts.Select(a => a.Name)))) });
            }

            apg.LastEditedOn = DateTime.Now;
            // The link row is built from navigation properties, so the save fills in both keys.
            apg.Users.Add(new AccessPrivilegeGroupUsers() { User = user, AccessPrivilegeGroup = apg });
            _adminActivityFactory.Create(db, apg, ActivityType.Assign, user);

            int changeCount = await db.SaveChangesAsync();
            // Linked systems are told only after the save returns. The call uses the ApgAssignment
            // trigger and the group's partition.
            await _linkingManager.TriggerDbUser(session.TenantId, session, db, session.CustomerId, apg.PartitionId, user, UserDbTriggers.ApgAssignment, "APGAssignment", apg.Id);
            return Ok(new GenericUpdateResponse(id, changeCount));
        }

        /// <summary>
        /// Soft-deletes a group. Its user links are then removed by direct operations on the
        /// context's database connection.
        /// </summary>
        [HttpDelete("/api/AccessPrivilegeGroups/{Id}")]
        [RequiresAccessToAnyPartition(Permissions.Delete)]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status404NotFound)]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteAccessPrivilegeGroup([FromRoute] int id)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            var record = await db.AccessPrivilegeGroups.FilterActorByPermission(session, Permissions.Delete)
                                                         .FilterSoftDeleted()
                                                         .Where(a => a.Id == id)
                                                         .FirstOrDefaultAsync();
            if (record == null)
            {
                return ReturnNotFoundError(nameof(id), id);
            }

            record.DoSoftDelete();
            _adminActivityFactory.Create(db, record, ActivityType.Deleted);
            // The soft delete is saved first. The cleanup calls below use the raw connection, not
            // the change tracker, so they are not part of this save.
            await db.SaveChangesAsync();

            // Delete join data for APG -> users
            await _databaseOperations.DeleteAccessPrivilegeGroupUsers(db.Database.GetDbConnection(), id);
            // For LDAP groups, users left with no group are removed first, then cards left with no
            // user, because removing users can leave their cards unlinked. After that, the
            // tenant's directory configuration is refreshed.
            if (record.GroupSource == ObjectSource.LDAP)
            {
                // Clean up any LDAP we don't need
                await _databaseOperations.DeleteLdapUsersWithNoAPG(db.Database.GetDbConnection());
                await _databaseOperations.DeleteLdapCardsWithNoUsers(db.Database.GetDbConnection());
                await _adManager.UpdateConfiguration(session.TenantId, false);
            }
            // The response carries only the deleted id, with no change count.
            return Ok(new GenericDeleteResponse(id));
        }

        [HttpDelete("/api/AccessPrivilegeGroups/{Id}/Floors/{FloorId}")]
        [RequiresAccessToAnyPartition(Permissions.AddAndEdit)]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status404NotFound)]
        [FeatureGate(VendorFeatureFlags.FileImport)]
        public async Task<ActionResult<GenericUpdateResponse>> DeleteFloorAssignment([FromRoute] int id, [FromRoute] int floorId)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            var model = await db.AccessPrivilegeGroups.FilterActorByPermission(session, Permissions.AddAndEdit)
                                                      .FilterSoftDeleted()
                                                      .BindCustomer(session.CustomerId)
                                                      .BindRequestBuilder(new APGRequestBuilder())
                                                      .FirstOrDefaultAsync(a => a.Id == id);
            if (model == null)
            {
                return ReturnNotFoundError(nameof(id), id);
            }

            // Only the first assignment with this floor id is removed. The returned count shows
            // whether anything was written.
            var retval = model.FloorsAssigned.Remove(model.FloorsAssigned.Where(a => a.FloorId == floorId).FirstOrDefault());
            _adminActivityFactory.Create(db, model, ActivityType.Updated, nameof(model.FloorsAssigned));
            int changeCount = await db.SaveChangesAsync();
            return Ok(new GenericUpdateResponse(id, changeCount));
        }

        [HttpDelete("/api/AccessPrivilegeGroups/{Id}/Readers/{ReaderId}")]
        [RequiresAccessToAnyPartition(Permissions.AddAndEdit)]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status404NotFound)]
        public async Task<ActionResult<GenericUpdateResponse>> DeleteReaderAssignment([FromRoute] int id, [FromRoute] int readerId)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            var model = await db.AccessPrivilegeGroups.FilterActorByPermission(session, Permissions.AddAndEdit)
                                                      .FilterSoftDeleted()
                                                      .BindCustomer(session.CustomerId)
                                                      .BindRequestBuilder(new APGRequestBuilder())
                                                      .FirstOrDefaultAsync(a => a.Id == id);
            if (model == null)
            {
                return ReturnNotFoundError(nameof(id), id);
            }

            // Only the first assignment with this reader id is removed, as in the floor route.
            var retval = model.ReadersAssigned.Remove(model.ReadersAssigned.Where(a => a.ReaderId == readerId).FirstOrDefault());
            _adminActivityFactory.Create(db, model, ActivityType.Updated, nameof(model.ReadersAssigned));
            int changeCount = await db.SaveChangesAsync();
            return Ok(new GenericUpdateResponse(id, changeCount));
        }
    }
}
