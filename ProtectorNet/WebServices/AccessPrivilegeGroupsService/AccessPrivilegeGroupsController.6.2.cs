/*
 * Handles a POST that creates an access privilege group. It checks the request against the admin
 * session's customer and permissions: the partition, name uniqueness, LDAP rights, the holiday
 * group, time zones, readers, floors and users. It then builds the group with its reader, floor
 * and user assignments and records admin activity for each. Every validation failure returns
 * before SaveLinked is reached. After saving, it fires a linked update per user, a lock call per
 * reader assignment, and the inclusive partition privilege step.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth;
using ProtectorNet.CommonActors;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.Linking.Triggers;

#endregion

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService;

[Route("[controller]")]
[Authorize(AuthenticationSchemes = "Cookies,apikey")]
public partial class AccessPrivilegeGroupsController : SydeRo
{
	/// <summary>
	/// Used to Add group
	/// </summary>
	/// <param name="request">The request</param>
	/// <returns>Task returning the ActionResult with the new group</returns>
	[HttpPost]
	public async Task<ActionResult<AddAccessPrivilegeGroupResponse>> Add(AddAccessPrivilegeGroup request)
	{
		// ValidateModelState reports failure through the ref argument, so the result it builds is
		// returned unchanged.
		ActionResult modelStateResult = null;
		if (!ValidateModelState(ref modelStateResult))
		{
			return modelStateResult;
		}

		MainDatabaseContext mainDatabaseContext = await GetDb();
		HCCustomSession adminSession = await GetAdminSession();
		// The partition must belong to the admin's customer, not be soft deleted, and be readable
		// by the admin; otherwise it is reported as not found rather than forbidden.
		IQueryable<Partition> permittedPartitions = mainDatabaseContext.Partitions.BindCustomer(adminSession.CustomerId).FilterSoftDeleted().FilterPartitionByPermission(adminSession, Permissions.Read);
		Partition thePartition = await permittedPartitions.FirstOrDefaultAsync((Partition e) => e.Id == request.PartitionId, default(CancellationToken));
		if (thePartition == null)
		{
			return ReturnNotFoundError("PartitionId", request.PartitionId);
		}

		DbSet<AccessPrivilegeGroup> accessPrivilegeGroups = mainDatabaseContext.AccessPrivilegeGroups;
		// The name check is case-insensitive and limited to the target partition, so "Lobby" and
		// "lobby" clash there but not in another partition.
		Expression<Func<AccessPrivilegeGroup, bool>> sameNameInPartition = (AccessPrivilegeGroup a) => a.PartitionId == request.PartitionId && a.Name.ToLower() == request.Name.ToLower();
		if (await accessPrivilegeGroups.Where(sameNameInPartition).FilterSoftDeleted().AnyAsync(default(CancellationToken)))
		{
			// LDAP groups get their own conflict message; both variants flag the Name field.
			return await ReturnValidationError(request, new ValidationResult(request.GroupType == ObjectSource.LDAP ? Validation.APGNameConflict : Validation.NameInUse, new string[1] { "Name" }));
		}

		// This permission check runs after the name check, so a name clash is reported first even
		// when the admin lacks LDAP rights.
		if (request.GroupType == ObjectSource.LDAP && !adminSession.HasPermission(Permissions.ManageLdapGroups))
		{
			return await ReturnValidationError(request, new ValidationResult(Validation.APGLDAPNoPermission));
		}

		// The holiday group must be live and visible to the admin with List or Read permission.
		IQueryable<HolidayUserGroup> holidayGroups = (from a in mainDatabaseContext.HolidayUserGroups.FilterActorByPermission(adminSession, Permissions.List, Permissions.Read).FilterSoftDeleted()
			where a.Id == request.HolidayTimeZoneGroupId
			select a);
		HolidayUserGroup holidayTimeZone = await holidayGroups.FirstOrDefaultAsync(default(CancellationToken));
		if (holidayTimeZone == null)
		{
			return ReturnNotFoundError("HolidayTimeZoneGroupId", request.HolidayTimeZoneGroupId);
		}
		// User ids are de-duplicated, so a repeated id adds the user to the group once
		// and triggers the linked update once.
		List<int> userIds = request.Users.Distinct().ToList();
		// Readers and floors are deduplicated by id. If the same reader is sent twice with
		// different time zones, the lookup below keeps the first entry's zone.
		List<int> readerIds = request.Readers.Select((ReaderAssignment a) => a.ReaderId).Distinct().ToList();
		List<int> floorIds = request.Floors.Select((FloorAssignment a) => a.FloorId).Distinct().ToList();
		if (request.GroupType != ObjectSource.LDAP)
		{
			// Conflict checking is skipped for LDAP groups. For other groups, all conflicting
			// group names are joined with commas into one message.
			IEnumerable<APGConflict> conflicts = await WillNewAPGConflict(mainDatabaseContext, userIds, readerIds, floorIds);
			if (conflicts.Any())
			{
				return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.APGGroupConflict, string.Join(",", conflicts.Select((APGConflict a) => a.Name)))));
			}
		}
		AccessPrivilegeGroup accessPrivilegeGroup = new AccessPrivilegeGroup(thePartition, holidayTimeZone, request.Name, request.Description)
		{
			GroupSource = request.GroupType,
			StartedOn = request.StartedOn,
			ExpiresOn = request.ExpiresOn
		};
		// For LDAP groups, a second check also matches an existing live group in the partition by
		// exact name or by the same LDAP id.
		if (accessPrivilegeGroup.GroupSource == ObjectSource.LDAP)
		{
			accessPrivilegeGroup.LDAPId = request.LDAPGroupId;
			accessPrivilegeGroup.LDAPPath = request.LDAPGroupPath;
			IQueryable<AccessPrivilegeGroup> liveGroups = mainDatabaseContext.AccessPrivilegeGroups.FilterSoftDeleted();
			Expression<Func<AccessPrivilegeGroup, bool>> sameLdapGroup = (AccessPrivilegeGroup a) => (a.Name == accessPrivilegeGroup.Name || a.LDAPId == accessPrivilegeGroup.LDAPId) && a.PartitionId == accessPrivilegeGroup.PartitionId;
			if (await liveGroups.Where(sameLdapGroup).FirstOrDefaultAsync(default(CancellationToken)) != null)
			{
				return await ReturnValidationError(request, new ValidationResult(Validation.NameInUse));
			}
		}
		// Reader zones and floor zones are each deduplicated separately and then concatenated. For
		// example, reader zone 5 and floor zone 5 give [5, 5], and the check loop simply tests 5
		// twice.
		List<int> utzIds = request.Readers.Select((ReaderAssignment a) => a.TimeZoneId).Distinct().ToList();
		utzIds.AddRange(request.Floors.Select((FloorAssignment a) => a.TimeZoneId).Distinct());
		IQueryable<UserTimeZone> permittedTimeZones = mainDatabaseContext.UserTimeZones.FilterActorByPermission(adminSession, Permissions.AssignTimeZones, Permissions.Read).FilterSoftDeleted();
		Expression<Func<UserTimeZone, bool>> requestedTimeZones = (UserTimeZone a) => utzIds.Contains(a.Id);
		// Any requested zone that is soft deleted or lacks the AssignTimeZones/Read permission is
		// missing from this list, which fails the whole request.
		List<UserTimeZone> allUTZ = await permittedTimeZones.Where(requestedTimeZones).ToListAsync(default(CancellationToken));
		foreach (int utzId in utzIds)
		{
			if (!allUTZ.Any((UserTimeZone u) => u.Id == utzId))
			{
				return await ReturnValidationError(request, new ValidationResult(Validation.UserTimeZoneNotFound, new string[1] { "TimeZoneId" }));
			}
		}
		// Only readers on live DoorPanel or SchlageGateway panels at live sites, and permitted for
		// AssignDoorTimeZones or Read, can be assigned.
		IQueryable<Reader> permittedReaders = mainDatabaseContext.Sites.FilterSoftDeleted().SelectMany((Site a) => a.Panels)
			.FilterSoftDeleted()
			.Where((HardwarePanel e) => e is DoorPanel || e is SchlageGateway)
			.SelectMany((HardwarePanel a) => a.Readers)
			.FilterSoftDeleted()
			.FilterDoorReaderByPermission(adminSession, Permissions.AssignDoorTimeZones, Permissions.Read);
		Expression<Func<Reader, bool>> requestedReaders = (Reader e) => readerIds.Contains(e.Id);
		List<Reader> allTargetedPanelReaders = await permittedReaders.Where(requestedReaders).ToListAsync(default(CancellationToken));
		foreach (int readerId in readerIds)
		{
			if (!allTargetedPanelReaders.Any((Reader e) => e.Id == readerId))
			{
				return ReturnNotFoundError("ReaderId", readerId);
			}
			// First cannot throw here, because readerId came from request.Readers.
			int readerUtzId = request.Readers.Where((ReaderAssignment a) => a.ReaderId == readerId).Select((ReaderAssignment a) => a.TimeZoneId).First();
			APGReaderAssignment targetedReader = new APGReaderAssignment
			{
				ReaderId = readerId,
				UserTimeZoneId = readerUtzId
			};
			// Each assignment is added both to the context set and to the group's ReadersAssigned,
			// which the lock loop after saving iterates. The activity record names the reader and
			// its zone, which the earlier zone loop confirmed exists.
			mainDatabaseContext.APGReaderAssignments.Add(targetedReader);
			_adminActivityFactory.Create(mainDatabaseContext, accessPrivilegeGroup, ActivityType.Assigned, allTargetedPanelReaders.FirstOrDefault((Reader a) => a.Id == targetedReader.ReaderId), allUTZ.FirstOrDefault((UserTimeZone a) => a.Id == readerUtzId).Name);
			accessPrivilegeGroup.ReadersAssigned.Add(targetedReader);
		}
		// Floors come from live elevators on live elevator panels. Permission is checked per
		// elevator, using the parent panel's partition.
		IQueryable<Floor> permittedFloors = mainDatabaseContext.Sites.FilterSoftDeleted().SelectMany((Site a) => a.Panels).Where((HardwarePanel t) => t is ElevatorPanel)
			.Select((HardwarePanel a) => (ElevatorPanel)a)
			.FilterSoftDeleted()
			.SelectMany((ElevatorPanel a) => a.Elevators)
			.FilterSoftDeleted()
			.FilterActorByPermission(adminSession, (Elevator e) => e.ParentPanel.PartitionId, (Elevator e) => e.Id, Permissions.AssignFloorTimeZones, Permissions.Read)
			.SelectMany((Elevator a) => a.Floors)
			.FilterSoftDeleted();
		// All permitted floors are loaded without filtering by floorIds and are matched in memory
		// below.
		List<Floor> allTargetedPanelFloors = await permittedFloors.ToListAsync(default(CancellationToken));
		foreach (int floorId in floorIds)
		{
			if (!allTargetedPanelFloors.Any((Floor e) => e.Id == floorId))
			{
				return ReturnNotFoundError("FloorId", floorId);
			}
			// As with readers, the first matching entry's zone is used for a floor repeated in the
			// request.
			int floorUtzId = request.Floors.Where((FloorAssignment a) => a.FloorId == floorId).Select((FloorAssignment a) => a.TimeZoneId).First();
			APGFloorAssignment targetedFloor = new APGFloorAssignment
			{
				FloorId = floorId,
				UserTimeZoneId = floorUtzId
			};
			mainDatabaseContext.APGFloorAssignments.Add(targetedFloor);
			_adminActivityFactory.Create(mainDatabaseContext, accessPrivilegeGroup, ActivityType.Assigned, allTargetedPanelFloors.FirstOrDefault((Floor a) => a.Id == targetedFloor.FloorId), allUTZ.FirstOrDefault((UserTimeZone a) => a.Id == floorUtzId).Name);
			accessPrivilegeGroup.FloorsAssigned.Add(targetedFloor);
		}
		IQueryable<Partition> livePartitions = mainDatabaseContext.Partitions.FilterSoftDeleted();
		// Users must be members of the group's partition, and the admin needs NewHires or Edit
		// permission on them there.
		IQueryable<UserPartitions> permittedUserPartitions = livePartitions.Where((Partition e) => e.Id == thePartition.Id)
			.SelectMany((Partition e) => e.Users)
			.FilterActorByPermission(adminSession, (UserPartitions e) => e.PartitionId, (UserPartitions e) => e.UserId, Permissions.NewHires, Permissions.Edit);
		Expression<Func<UserPartitions, bool>> requestedUsers = (UserPartitions e) => userIds.Contains(e.UserId);
		List<User> allTargetedUserPartitions = await permittedUserPartitions.Where(requestedUsers).Select((UserPartitions e) => e.User).ToListAsync(default(CancellationToken));
		// A user outside the partition or the admin's permissions gives a not-found error.
		// Entities already added to the context are left unsaved.
		foreach (int user in userIds)
		{
			if (!allTargetedUserPartitions.Any((User e) => e.Id == user))
			{
				return ReturnNotFoundError("UserId", user);
			}
			accessPrivilegeGroup.Users.Add(new AccessPrivilegeGroupUsers
			{
				AccessPrivilegeGroup = accessPrivilegeGroup,
				User = allTargetedUserPartitions.Where((User e) => e.Id == user).First()
			});
			_adminActivityFactory.Create(mainDatabaseContext, accessPrivilegeGroup, ActivityType.Added, allTargetedUserPartitions.FirstOrDefault((User a) => a.Id == user));
		}
		// DateTime.Now records local server time, not UTC.
		accessPrivilegeGroup.LastEditedOn = DateTime.Now;
		mainDatabaseContext.AccessPrivilegeGroups.Add(accessPrivilegeGroup);
		// The user triggers and lock calls below pass accessPrivilegeGroup.Id, so they follow this
		// save.
		await _adminActivityFactory.SaveLinked(mainDatabaseContext, accessPrivilegeGroup, ActivityType.Added);
		// One linked update fires per distinct user, tagged "APGAssignment" with the new group's
		// id.
		foreach (int linkedUser in userIds)
		{
			await _linkingManager.TriggerDbUser(adminSession.TenantId, adminSession, mainDatabaseContext, adminSession.CustomerId, thePartition.Id, allTargetedUserPartitions.Where((User e) => e.Id == linkedUser).First(), UserDbTriggers.Update, "APGAssignment", accessPrivilegeGroup.Id);
		}
		foreach (APGReaderAssignment assignedReader in accessPrivilegeGroup.ReadersAssigned)
		{
			// Each reader assignment is sent with its user time zone id and the assignment's
			// Reader.
			await _engageLink.AddEngageLockAPG(adminSession.TenantId, accessPrivilegeGroup.Id, assignedReader.UserTimeZoneId, assignedReader.Reader);
		}
		// Registers the new group under the partition in the inclusive privilege handling, using
		// the shared privilege cache.
		await InclusivePrivilegesExtension.InclusivePartitionAdd(mainDatabaseContext, adminSession, _privilegeCache, Permissions.Read, accessPrivilegeGroup.PartitionId, accessPrivilegeGroup);
		// LDAPRefreshNeeded is true only for an LDAP group whose customer has a recorded
		// LastLDAPSync. This Any call runs as a synchronous query.
		return Ok(new AddAccessPrivilegeGroupResponse
		{
			Id = accessPrivilegeGroup.Id,
			LDAPRefreshNeeded = (accessPrivilegeGroup.GroupSource == ObjectSource.LDAP && mainDatabaseContext.Customers.Any((Customer a) => a.Id == adminSession.CustomerId && a.LastLDAPSync != null))
		});
	}
}
