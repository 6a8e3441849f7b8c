/*
 * Creates a new access group in a partition the admin may add groups to, with its reader, floor,
 * user and tag assignments. Checks run in order, and each failure returns before anything is
 * built: model state, partition, case-insensitive name clash, LDAP or EntraID permission, then
 * holiday group. Conflict checks follow for local groups only, then the LDAP- or EntraID-specific
 * checks, which include a remote Entra group lookup. The code then validates each time zone,
 * reader, floor and user as it builds the assignments and activity entries. SaveLinked is awaited
 * before the per-user linking triggers, the per-reader Engage and DSR links, and
 * InclusivePartitionAdd.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.EntraID;
using ProtectorNet.Lang;
using ProtectorNet.Linking.Triggers;
using ProtectorNet.Obsidian;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService;

public partial class AccessPrivilegeGroupsController : SydeRo
{
    [HttpPost("/api/AccessPrivilegeGroups")]
    [RequiresAccessToAnyPartition(Permissions.Add_Access_Privilege_Groups)]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<AddAccessPrivilegeGroupResponse>> AddAccessPrivilegeGroup([FromBody] AddAccessPrivilegeGroup request)
    {
        if (!ValidateModelState(out ActionResult bad))
            return bad;

        using var db = await GetDb();
        var session = await GetAdminSession();
        // A partition that is deleted, belongs to another customer or lacks the add permission
        // gives 404 on PartitionId.
        var partition = await db.Partitions.FilterSoftDeleted()
            .BindCustomer(session.CustomerId).FilterPartitionByPermission(session, Permissions.Add_Access_Privilege_Groups).FirstOrDefaultAsync(e => e.Id == request.PartitionId);

        if (partition == null)
            return ReturnNotFoundError(nameof(request.PartitionId), request.PartitionId);

        // Both sides are lowercased, so "Lobby" and "LOBBY" clash within one partition. LDAP
        // requests get a different message than other group types.
        if (await db.AccessPrivilegeGroups.FilterSoftDeleted().Where(a => a.PartitionId == request.PartitionId && a.Name.ToLower() == request.Name.ToLower()).AnyAsync())
            return await ReturnValidationError(request,
                new ValidationResult(request.GroupType == ObjectSource.LDAP ? Validation.APGNameConflict : Validation.NameInUse, new[] { nameof(request.Name) }));

        if (request.GroupType == ObjectSource.LDAP && session.HasPermission(Permissions.Manage_LDAP) == false)
        {
            return await ReturnValidationError(request,
                new ValidationResult(Validation.APGLDAPNoPermission));
        }
        if (request.GroupType == ObjectSource.EntraId && session.HasPermission(Permissions.Manage_EntraID) == false)
        {
            return await ReturnValidationError(request,
                new ValidationResult(Validation.APGEntraNoPermission));
        }

        // The holiday group must be visible under both listed permissions and not soft-deleted,
        // otherwise the request returns 404 on HolidayTimeZoneGroupId.
        var holidayGroup = await db.HolidayUserGroups.FilterActorByPermission(session, Permissions.View_User_Holiday_Groups, Permissions.Add_Access_Privilege_Groups).FilterSoftDeleted()
            .FirstOrDefaultAsync(a => a.Id == request.HolidayTimeZoneGroupId);

        if (holidayGroup == null)
            return ReturnNotFoundError(nameof(request.HolidayTimeZoneGroupId), request.HolidayTimeZoneGroupId);

        // Ids are deduplicated, so Users [5, 5, 9] gives two memberships, for 5 and 9.
        var userIds = request.Users.Distinct().ToList();
        var readerIds = request.Readers.Select(a => a.ReaderId).Distinct().ToList();
        var floorIds = request.Floors.Select(a => a.FloorId).Distinct().ToList();
        // LDAP and EntraId groups skip the conflict check entirely.
        if ((request.GroupType != ObjectSource.LDAP) && (request.GroupType != ObjectSource.EntraId))
        {
            var conflicts = await WillNewAPGConflict(db, userIds, readerIds, floorIds);
            // Without merging, or with a date on the new group, any conflict rejects the request.
            // Merging with dates gives the expiry-conflict message, and no merging gives the
            // general group-conflict message.
            if (partition.MergeAPGConflicts == false || request.StartedOn != null || request.ExpiresOn != null)
            {
                if ((partition.MergeAPGConflicts && (request.StartedOn != null || request.ExpiresOn != null)) &&
                    conflicts.Any())
                {
                    return await ReturnValidationError(request,
                        new ValidationResult(string.Format(Validation.APGExpiryConflictEdit,
                            string.Join(",", conflicts.Select(a => a.Name)))));
                }

                if (conflicts.Any())
                {
                    return await ReturnValidationError(request,
                        new ValidationResult(string.Format(Validation.APGGroupConflict,
                            string.Join(", ", conflicts.Select(a => a.Name)))));
                }
            }
            else
            {
                // Reached only when the partition merges conflicts and the request has no dates.
                // Dated conflicting groups are rejected first; undated ones are rejected only if
                // their holiday group differs from the requested one.
                var expiryConflicts = conflicts.Where(e => e.StartedOn.HasValue || e.ExpiresOn.HasValue);
                if (expiryConflicts.Any())
                {
                    return await ReturnValidationError(request,
                 new ValidationResult(string.Format(Validation.APGExpiryConflict,
                     string.Join(",", expiryConflicts.Select(a => a.Name)))));
                }
                else
                {
                    var holidayConflicts = conflicts.Where(e => e.HolidayTimezoneGroupId != request.HolidayTimeZoneGroupId);
                    if (holidayConflicts.Any())
                    {
                        return await ReturnValidationError(request,
                     new ValidationResult(string.Format(Validation.APGHolidayConflict,
                         string.Join(", ", holidayConflicts.Select(a => a.Name)))));
                    }
                }
            }
        }

        var grp = new AccessPrivilegeGroup(partition, holidayGroup, request.Name, request.Description)
        {
            GroupSource = request.GroupType,
            StartedOn = request.StartedOn,
            ExpiresOn = request.ExpiresOn
        };

        if (grp.GroupSource == ObjectSource.LDAP)
        {
            grp.LDAPId = request.LDAPGroupId;
            grp.LDAPPath = request.LDAPGroupPath;
            // For LDAP, a group in the same partition with the same name or the same LDAPId blocks
            // creation with NameInUse.
            var groupExists = await db.AccessPrivilegeGroups.FilterSoftDeleted().Where(a =>
                    (a.Name == grp.Name || a.LDAPId == grp.LDAPId) && a.PartitionId == grp.PartitionId)
                .FirstOrDefaultAsync();
            if (groupExists != null)
                return await ReturnValidationError(request, new ValidationResult(Validation.NameInUse));
        }
        if (grp.GroupSource == ObjectSource.EntraId)
        {
            if (request.EntraGroupId == null)
                return await ReturnValidationError(request, new ValidationResult(Validation.EntraIDGroupIDRequired));
            var groupExists = await db.AccessPrivilegeGroups.FilterSoftDeleted().Where(a =>
                    (a.Name == grp.Name || a.EntraID == request.EntraGroupId) && a.PartitionId == grp.PartitionId)
                .FirstOrDefaultAsync();
            if (groupExists != null)
                return await ReturnValidationError(request, new ValidationResult(Validation.NameInUse));
            // The remote Entra lookup runs only after the local duplicate check passes. Its error
            // message is returned as a validation error, and the group is not created.
            var response = await _entraIDServer.GetGroup(session.TenantId, request.EntraGroupId);
            if (response.IsSuccessful == false)
            {
                return await ReturnValidationError(request, new ValidationResult(response.ErrorMessage!));
            }
            grp.EntraID = request.EntraGroupId;
        }

        // Time zone ids come from both readers and floors, so an id can appear twice. Every listed
        // id must match a time zone the admin can see, or the request returns a 400 on TimeZoneId
        // rather than a 404.
        var utzIds = request.Readers.Select(a => a.TimeZoneId).Distinct().ToList();
        utzIds.AddRange(request.Floors.Select(a => a.TimeZoneId).Distinct().ToList());
        var utz = await db.UserTimeZones.FilterActorByPermission(session, Permissions.View_User_TimeZones, Permissions.Add_Access_Privilege_Groups).FilterSoftDeleted()
            .Where(a => utzIds.Contains(a.Id)).ToListAsync();
        foreach (var utzId in utzIds)
        {
            if (utz.Any(a => a.Id == utzId) == false)
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.UserTimeZoneNotFound, new[] { "TimeZoneId" }));
            }
        }

        // Readers count only when they sit under non-deleted sites and panels of the four listed
        // panel types and pass the door permission filter.
        var actualDevices = await db.Sites.FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted().
            Where(e => e is DoorPanel || e is SchlageGateway || e is AssaDSR || e is LocksetIntegrationGateway)
            .SelectMany(a => a.Readers).FilterSoftDeleted().FilterDoorReaderByPermission(session, Permissions.View_Doors, Permissions.Add_Access_Privilege_Groups).
            Where(e => readerIds.Contains(e.Id)).ToListAsync();
        foreach (var rId in readerIds)
        {
            if (actualDevices.Any(e => e.Id == rId) == false)
            {
                // No SaveChanges call on db has run yet, so returning here stores none of the
                // assignments built so far.
                return ReturnNotFoundError(nameof(ReaderAssignment.ReaderId), rId);
            }

            // When a reader id is sent twice, the first entry's time zone wins. For example,
            // reader 3 with tz 1 and again with tz 2 gives one assignment using tz 1, but tz 2
            // must still pass the time zone check above.
            var utzId = request.Readers.Where(a => a.ReaderId == rId).Select(a => a.TimeZoneId).First();
            var assigned = new APGReaderAssignment()
            {
                ReaderId = rId,
                UserTimeZoneId = utzId
            };
            db.APGReaderAssignments.Add(assigned);
            // The null-forgiving operator relies on the loop above, which has already confirmed
            // that every utzId is in utz.
            _adminActivityFactory.Create(db, grp, ActivityType.AddedChildToTargetWithTZ,
                actualDevices.FirstOrDefault(e => e.Id == rId), utz.FirstOrDefault(e => e.Id == utzId)!.Name);

            grp.ReadersAssigned.Add(assigned);

        }
        var actualElevators = db.Sites.FilterSoftDeleted().SelectMany(a => a.Panels).
            Where(t => t is ElevatorPanel).Select(a => (ElevatorPanel)a).FilterSoftDeleted()
            .SelectMany(a => a.Elevators).FilterSoftDeleted().FilterActorByPermission(session,
            e => e.ParentPanel.PartitionId, e => e.Id, Permissions.View_Elevators, Permissions.Add_Access_Privilege_Groups);
        var actualFloors = await actualElevators.SelectMany(a => a.Floors).FilterSoftDeleted().ToListAsync();
        foreach (var fId in floorIds)
        {
            if (actualFloors.Any(a => a.Id == fId) == false)
            {
                return ReturnNotFoundError(nameof(FloorAssignment.FloorId), fId);
            }

            var utzId = request.Floors.Where(a => a.FloorId == fId).Select(a => a.TimeZoneId).First();
            var assigned = new APGFloorAssignment()
            {
                FloorId = fId,
                UserTimeZoneId = utzId
            };
            db.APGFloorAssignments.Add(assigned);
            _adminActivityFactory.Create(db, grp, ActivityType.AddedChildToTargetWithTZ,
                actualFloors.FirstOrDefault(a => a.Id == fId), utz.FirstOrDefault(a => a.Id == utzId)!.Name);

            grp.FloorsAssigned.Add(assigned);


        }

        // Only users linked to this same partition and visible under both permissions count. Any
        // other user id gives 404 on UserId.
        var allUsers = await db.Partitions.FilterSoftDeleted().Where(e => e.Id == partition.Id)
            .SelectMany(e => e.Users).FilterActorByPermission(session,
            e => e.PartitionId, e => e.UserId, Permissions.Manage_Access_Privilege_Group_Membership, Permissions.View_Users)
            .Where(e => userIds.Contains(e.UserId)).Select(e => e.User)
            .ToListAsync();
        foreach (var userId in userIds)
        {
            if (allUsers.Any(a => a.Id == userId) == false)
            {
                return ReturnNotFoundError(nameof(UserPartitions.UserId), userId);
            }
            grp.Users.Add(new AccessPrivilegeGroupUsers()
            {
                AccessPrivilegeGroup = grp,
                User = allUsers.First(e => e.Id == userId)
            });

            _adminActivityFactory.Create(db, grp, ActivityType.AddedChildToTarget, allUsers.FirstOrDefault(a => a.Id == userId));

        }

        // Tag ids with no matching non-deleted tag are skipped silently rather than rejected.
        if (request.Tags.Count > 0)
        {
            var existingTags = db.Tags.FilterSoftDeleted()
         .Where(t => request.Tags.Contains(t.Id));
            foreach (var tag in existingTags)
            {
                grp.Tags.Add(tag);
            }
        }

        // Local server time is used for LastEditedOn.
        grp.LastEditedOn = DateTime.Now;
        db.AccessPrivilegeGroups.Add(grp);
        // The group and everything attached to it are added first, and SaveLinked is awaited
        // before the loops below pass grp.Id to the linking calls.
        await _adminActivityFactory.SaveLinked(db, grp, ActivityType.Added);
        // Each distinct user gets one linking trigger, using the entity loaded in allUsers.
        foreach (var userId in userIds)
        {
            await _linkingManager.TriggerDbUser(session.TenantId, session, db, session.CustomerId, partition.Id, allUsers.First(e => e.Id == userId),
            UserDbTriggers.Updated, "APGAssignment", grp.Id);
        }

        // Each reader assignment is announced to both the Engage and the DSR links with its time
        // zone.
        foreach (var assignment in grp.ReadersAssigned)
        {
            await _engageLink.AddEngageLockAPG(session.TenantId, grp.Id, assignment.UserTimeZoneId, assignment.Reader);
            await _dsrAccessPointLink.AddAccessPointAPG(session.TenantId, grp.Id, assignment.UserTimeZoneId, assignment.Reader);
        }

        await db.InclusivePartitionAdd(session, _privilegeCache, Permissions.Add_Access_Privilege_Groups, grp.PartitionId, grp);

        // LDAPRefreshNeeded is true only for LDAP groups whose customer has a recorded
        // LastLDAPSync. AddEntraGroupResponse simply marks EntraId groups.
        return Ok(new AddAccessPrivilegeGroupResponse()
        {
            Id = grp.Id,
            LDAPRefreshNeeded = grp.GroupSource == ObjectSource.LDAP && db.Customers.Where(a => a.Id == session.CustomerId && a.LastLDAPSync != null).Any(),
            AddEntraGroupResponse = grp.GroupSource == ObjectSource.EntraId
        });
    }
}
