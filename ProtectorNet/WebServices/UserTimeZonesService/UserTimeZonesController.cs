/*
 * Exposes HTTP endpoints that list, read, edit, create and soft-delete user time zones and their
 * weekly time spans, and that show where a time zone is assigned. Each action opens its own tenant
 * database context, loads the admin session, and then narrows its queries by that session's
 * permissions and by soft deletion. The actions that change data follow one order: reject reserved
 * time zones, bind or replace values, validate, record admin activity, and save. Only after the
 * save does an action push the change to the access point link, so the hardware side sees only
 * persisted records.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Reflection;

using ProtectorNet.Database;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.CommonActors;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.ModelBinder;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.Obsidian.Kaba;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.WebServices.UserTimeZonesService
{
	/// <summary>
	/// Any of the three listed authentication schemes can satisfy the request; each action then
	/// adds its own partition permission check.
	/// </summary>
	[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
	public class UserTimeZonesController : SydeRo
	{
		/// <summary>
		/// Used after a successful save to push added, changed or deleted time zones to lock
		/// hardware, keyed by tenant, partition and time zone id.
		/// </summary>
		private readonly IDSRAccessPointLink _dsrAccessPointLink;
		/// <summary>
		/// Consulted only when the time spans of a time zone that is assigned to an Evo Saffire
		/// lockset for access are replaced.
		/// </summary>
		private readonly IKabaEventServer _kabaEventServer;

		//Time Zones with customer identifier 0 or 1 are reserved, off limits for the user to apply changes to those...
		private readonly int[] _defaultCustomerIdentifiers = new int[] { 0, 1 };

		/// <summary>
		/// The first five dependencies go to the base class, which supplies GetDb, GetAdminSession,
		/// validation helpers and _adminActivityFactory; the last two are kept for hardware pushes
		/// and lockset checks.
		/// </summary>
		public UserTimeZonesController(IMultiTenantConfigurationManager multiTenantConfigurationManager,
			ITenantDatabaseLocator dbLocator,
			ILinkingManager linkingManager,
			IAdminActivityFactory adminActivityFactory,
			IPrivilegeCache privilegeCache,
			IDSRAccessPointLink dsrAccessPointLink,
			IKabaEventServer kabaEventServer)
		: base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
		{
			_dsrAccessPointLink = dsrAccessPointLink;
			_kabaEventServer = kabaEventServer;
		}

		/// <summary>
		/// Both routes reach this action; on the plain route permission binds as null, so only the
		/// UserTimeZonePrivileged rule filters what the session can see.
		/// </summary>
		[HttpGet("/api/UserTimeZones")]
		[HttpGet("/api/UserTimeZones/ByPrivilege/{permission}")]
		public async Task<ActionResult<GenericPagedResponse<UserTimeZone>>> QueryUserTimeZones([FromRoute] Permissions? permission, [FromQuery] GenericPagedRequest<UserTimeZone> request
			, [FromQuery] int? partitionId = null, CancellationToken ct = default)
		{
			using var db = await GetDb();
			var session = await GetAdminSession();

			var query = db.UserTimeZones
			.FilterActorByPermission(session, Permissions.View_User_TimeZones, permission)
			.FilterSoftDeleted()
			.OptionalFilter(request.Filter);

			// Optional narrowing to one partition, applied after the permission filter, so it can
			// only shrink the visible set and never widen it.
			if (partitionId != null)
				query = query.Where(e => e.PartitionId == partitionId.Value);

			// Results are sorted by Name ascending unless the paged request gives its own order.
			var results = await DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.Asc, nameof(UserTimeZone.Name)));

			return Ok(results);
		}

		[RequiresAccessToAnyPartition(Permissions.View_User_TimeZones)]
		[HttpGet("api/UserTimeZone/AllReaderAssignments/{id}")]
		public async Task<ActionResult<GenericPagedResponse<APGReaderAssignment>>> GetAllReaderAssignments([FromRoute] int id, [FromQuery] GenericPagedRequest<APGReaderAssignment> request
			, CancellationToken ct = default)
		{
			using var db = await GetDb();
			var session = await GetAdminSession();

			// The time zone must be visible to the caller; an id outside the caller's permissions
			// gets the same not-found reply as an id that does not exist.
			var timeZone = await db.UserTimeZones
			.FilterActorByPermission(session, Permissions.View_User_TimeZones, null)
			.FilterSoftDeleted()
			.Where(a => a.Id == id).FirstOrDefaultAsync(ct);

			if (timeZone == null)
				return ReturnNotFoundError(nameof(id), id);

			// Loads into memory the ids of the access privilege groups the session can see, so the
			// assignment query below can filter with a plain Contains list.
			var apgQuery = await db.AccessPrivilegeGroups
			.FilterActorByPermission(session, Permissions.View_Access_Privilege_Groups, null)
			.FilterSoftDeleted()
			.Select(e => e.Id)
			.ToListAsync();

			// Only doors on panels that are not deleted and that have an inside reader count,
			// because the assignment query matches on reader id.
			var readerQuery = await db.AllDoors.AsNoTracking()
			.FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.View_Doors, null)
			.Where(a => a.ParentPanel.DeletedOn == null && a.InsideReaderId != null)
			.FilterSoftDeleted()
			.ToListAsync();

			// Maps each inside reader id to its door id, and ToDictionary throws if two doors
			// share a reader id. In the projection below, ReaderId becomes the door id; for
			// example, reader 7 on door 42 is returned with ReaderId 42.
			var readerDictionary = readerQuery.ToDictionary(e => e.InsideReaderId, e => e.Id);
			var readerIds = readerQuery.Select(e => e.InsideReaderId).ToList();

			// An assignment is returned only when the time zone matches and both its privilege
			// group and its reader are in the caller's visible sets.
			var query = db.APGReaderAssignments
				.Where(e => e.UserTimeZoneId == timeZone.Id && apgQuery.Contains(e.AccessPrivilegeGroupId) && readerIds.Contains(e.ReaderId))
				.Include(e => e.Reader)
				.Include(e => e.AccessPrivilegeGroup)
				.OptionalFilter(request.Filter)
				.Select(e => new APGReaderAssignment()
				{
					UserTimeZoneId = e.UserTimeZoneId,
					AccessPrivilegeGroup = e.AccessPrivilegeGroup,
					ReaderId = readerDictionary[e.ReaderId],
					Reader = e.Reader,
					AccessPrivilegeGroupId = e.AccessPrivilegeGroupId,
				});

			var results = await DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.Asc, "AccessPrivilegeGroupId"));

			return Ok(results);
		}

		[RequiresAccessToAnyPartition(Permissions.View_User_TimeZones)]
		[HttpGet("api/UserTimeZone/AllFloorAssignments/{id}")]
		public async Task<ActionResult<GenericPagedResponse<APGFloorAssignment>>> GetAllFloorAssignments([FromRoute] int id, [FromQuery] GenericPagedRequest<APGFloorAssignment> request, CancellationToken ct = default)
		{
			using var db = await GetDb();
			var session = await GetAdminSession();
			var timeZone = await db.UserTimeZones
			.FilterActorByPermission(session, Permissions.View_User_TimeZones, null)
			.FilterSoftDeleted()
			.Where(a => a.Id == id).FirstOrDefaultAsync(ct);

			if (timeZone == null)
				return ReturnNotFoundError(nameof(id), id);

			var apgQuery = await db.AccessPrivilegeGroups
			.FilterActorByPermission(session, Permissions.View_Access_Privilege_Groups, null)
			.FilterSoftDeleted()
			.Select(e => e.Id)
			.ToListAsync();


			// Floor ids are collected from visible, non-deleted elevators, and floors that are
			// soft-deleted themselves are dropped as well.
			var floorQuery = await db.Elevators
				.FilterSoftDeleted()
				.FilterDevicesByPermission<Elevator, ElevatorPanel>(session, Permissions.View_Elevators, null)
				.SelectMany(a => a.Floors)
				.FilterSoftDeleted()
				.Select(e => e.Id)
				.ToListAsync();

			// Unlike reader assignments, floor assignments are returned as stored, with no
			// remapping of FloorId.
			var query = db.APGFloorAssignments
				.Where(e => e.UserTimeZoneId == timeZone.Id && apgQuery.Contains(e.AccessPrivilegeGroupId) && floorQuery.Contains(e.FloorId))
				.Include(e => e.Floor)
				.Include(e => e.AccessPrivilegeGroup)
				.OptionalFilter(request.Filter);

			var results = await DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.Asc, "AccessPrivilegeGroupId"));

			return Ok(results);
		}

		[RequiresAccessToAnyPartition(Permissions.View_User_TimeZones)]
		[HttpGet("/api/UserTimeZones/{id}")]
		[ProducesResponseType(200)]
		[ProducesResponseType(typeof(BaseResponse), 404)]
		public async Task<ActionResult<GenericFindResponse<UserTimeZone>>> FindUserTimeZone([FromRoute] int id, CancellationToken ct = default)
		{
			using var db = await GetDb();
			var session = await GetAdminSession();

			// TimeSpans is loaded eagerly so that the returned time zone carries its full weekly
			// schedule.
			var timeZone = await db.UserTimeZones.Include(e => e.TimeSpans)
				.FilterActorByPermission(session, Permissions.View_User_TimeZones, null)
				.FilterSoftDeleted()
				.Where(a => a.Id == id)
				.FirstOrDefaultAsync(ct);
			if (timeZone == null)
				return ReturnNotFoundError(nameof(id), id);

			return Ok(new GenericFindResponse<UserTimeZone>(timeZone));
		}

		[RequiresAccessToAnyPartition(Permissions.Edit_User_TimeZones)]
		[HttpPut("/api/UserTimeZones/{id}")]
		[ProducesResponseType(200)]
		[ProducesResponseType(typeof(BaseResponse), 404)]
		[ProducesResponseType(typeof(BaseResponse), 400)]
		public async Task<ActionResult<GenericUpdateResponse>> UpdateUserTimeZone([FromRoute] int id, [FromBody] GenericUpdateRequest request)
		{
			using var db = await GetDb();
			var session = await GetAdminSession();

			var result = await db.UserTimeZones.FilterActorByPermission(session, Permissions.Edit_User_TimeZones, null).FilterSoftDeleted().Where(e => e.Id == id).FirstOrDefaultAsync();
			if (result == null)
				return ReturnNotFoundError(nameof(id), id);

			// Reserved time zones are rejected before binding, so no request property ever touches
			// them.
			if (_defaultCustomerIdentifiers.Contains(result.CustomerIdentifier))
				return await ReturnValidationError(request, new ValidationResult(string.Format(Lang.Validation.UserTimeZoneReserved, result.Name), new[] { nameof(UserTimeZone.Id) }));

			// Copies request.Properties onto the tracked entity. A change to Name also runs
			// ValidateUniqueName, so a rename that clashes in the same partition fails during
			// binding.
			await ModelBinder.ModelBinder.Bind<UserTimeZone, MainDatabaseContext>(result, request.Properties, db, ModelBinderCustomCheck<UserTimeZone, MainDatabaseContext>.Create(a => a.Name, ValidateUniqueName));

			// Validation runs on the bound entity before anything is saved; if it fails, the
			// tracked changes are discarded along with the context.
			if (Validate(result) == false)
				return await ReturnValidationError(request, LastValidationResults.ToArray());

			_adminActivityFactory.Create(db, result, ActivityType.Modified);

			var changeCount = await db.SaveChangesAsync();

			return Ok(new GenericUpdateResponse() { Changes = changeCount, Id = id });
		}

		[RequiresAccessToAnyPartition(Permissions.Edit_User_TimeZones)]
		[HttpPut("/api/UserTimeZones/{id}/TimeSpans")]
		[ProducesResponseType(200)]
		[ProducesResponseType(typeof(BaseResponse), 400)]
		[ProducesResponseType(typeof(BaseResponse), 404)]
		public async Task<ActionResult<GenericUpdateResponse>> UpdateUserTimeSpans([FromRoute] int id, [FromBody] UpdateUserTimeSpans request)
		{
			using var db = await GetDb();
			var session = await GetAdminSession();
			// Here a missing or invisible time zone yields a validation error, not the not-found
			// reply used by the other actions.
			var result = await db.UserTimeZones.Include(e => e.TimeSpans).FilterActorByPermission(session, Permissions.Edit_User_TimeZones, null).FilterSoftDeleted().Where(a => a.Id == id).FirstOrDefaultAsync();

			if (result == null)
				return await ReturnValidationError(request, new ValidationResult(Lang.Validation.UserTimeZoneNotFound, new[] { nameof(UserTimeZone.Id) }));

			if (_defaultCustomerIdentifiers.Contains(result.CustomerIdentifier))
				return await ReturnValidationError(request, new ValidationResult(string.Format(Lang.Validation.UserTimeZoneReserved, result.Name), new[] { nameof(UserTimeZone.Id) }));

			// Old span rows are removed from the set and the collection is cleared, so the new
			// list fully replaces the schedule instead of being appended to it.
			foreach (var existingTs in result.TimeSpans.ToList())
				db.UserTimeSpans.Remove(existingTs);
			result.TimeSpans.Clear();
			foreach (var tempTs in request.TimeSpans)
				result.TimeSpans.Add(new UserTimeSpan(tempTs.DayOfWeek, tempTs.StartTime, tempTs.StopTime, tempTs.Mode));

			// Validation runs on the rebuilt schedule before the lockset check and before any
			// save.
			if (Validate(result) == false)
				return await ReturnValidationError(request, LastValidationResults.ToArray());

			// The block rule applies only if at least one access-type Evo Saffire reader
			// assignment uses this time zone; otherwise any valid schedule is accepted.
			var evoAssignments = await db.EvoSaffireReaderAssignments.Where(e => e.UserTimeZoneId == result.Id && e.RequestType == EvoSaffirePermissionRequestType.Assign)
			.FirstOrDefaultAsync();

			if (evoAssignments != null)
			{
				bool isBlock = _kabaEventServer.CheckIfTimezoneIsBlock(result);
				if (!isBlock)
					return await ReturnValidationError((result), new ValidationResult("This User Time Zone is being used for an Evo Saffire Lockset. Please ensure that all timespans for each day are in a block"));
			}


			// LastUpdated is set only after every check has passed, just before the save.
			result.LastUpdated = DateTime.UtcNow;

			_adminActivityFactory.Create(db, result, ActivityType.Modified);

			var changeCount = await db.SaveChangesAsync();

			// The hardware push happens after the save and passes true here, while Post passes
			// false for newly revived time zones.
			await _dsrAccessPointLink.AddOrModifyUserTimeZone(session.TenantId, result.Id, result.PartitionId, true);

			return Ok(new GenericUpdateResponse() { Changes = changeCount, Id = id });
		}

		[RequiresAccessToAnyPartition(Permissions.Delete_User_TimeZones)]
		[HttpDelete("/api/UserTimeZones/{id}")]
		[ProducesResponseType(200)]
		[ProducesResponseType(typeof(BaseResponse), 404)]
		[ProducesResponseType(typeof(BaseResponse), 400)]
		public async Task<ActionResult<GenericDeleteResponse>> Delete([FromRoute] int id)
		{
			using var db = await GetDb();
			var session = await GetAdminSession();
			var result = await db.UserTimeZones.FilterActorByPermission(session, Permissions.Delete_User_TimeZones, null).FilterSoftDeleted().Where(e => e.Id == id).FirstOrDefaultAsync();

			if (result == null)
				return ReturnNotFoundError(nameof(id), id);

			if (_defaultCustomerIdentifiers.Contains(result.CustomerIdentifier))
				return await ReturnValidationError(id, new ValidationResult(string.Format(Lang.Validation.UserTimeZoneReserved, result.Name), new[] { nameof(UserTimeZone.Id) }));

			// Deletion is refused while any non-deleted privilege group still assigns this time
			// zone to a reader or to a floor. The floor query runs only if the reader query finds
			// nothing.
			if (await (from apg in db.AccessPrivilegeGroups
					   from apga in apg.ReadersAssigned
					   where apg.DeletedOn == null && apga.UserTimeZoneId == result.Id
					   select apg).AnyAsync() ||
				await (from apg in db.AccessPrivilegeGroups
					   from apga in apg.FloorsAssigned
					   where apg.DeletedOn == null && apga.UserTimeZoneId == result.Id
					   select apg).AnyAsync())
			{
				return await ReturnValidationError(id, new ValidationResult(Lang.Validation.TimeZoneInUse, new[] { nameof(UserTimeZone.Id) }));
			}

			// A soft delete keeps the row. Post later draws on soft-deleted rows in the same
			// partition to create new time zones.
			result.DoSoftDelete();

			_adminActivityFactory.Create(db, result, ActivityType.Deleted);

			await db.SaveChangesAsync();

			// Called after the save so the hardware link removes only a time zone whose deletion
			// has been stored.
			_dsrAccessPointLink.DeleteUserTimeZone(session.TenantId, result.PartitionId, result.Id);

			return Ok(new GenericDeleteResponse(id));
		}

		[RequiresAccessToAnyPartition(Permissions.Add_User_TimeZones)]
		[HttpPost("/api/UserTimeZones")]
		[ProducesResponseType(200)]
		[ProducesResponseType(typeof(BaseResponse), 404)]
		[ProducesResponseType(typeof(BaseResponse), 400)]
		public async Task<ActionResult<GenericAddResponse>> Post([FromBody] AddUserTimeZone request)
		{
			// Model state is checked before a database context is opened, so malformed bodies fail
			// cheaply.
			if (!ValidateModelState(out var modelError))
				return modelError;

			using var db = await GetDb();
			var session = await GetAdminSession();

			// At least one partition is required; one time zone is produced for each listed
			// partition.
			if (request.PartitionIds == null || request.PartitionIds.Count() == 0)
				return await ReturnValidationError(request, new ValidationResult(Lang.Validation.PartitionRequired));

			if (!await ValidatePartitionSelection(request, session, request.PartitionIds, Permissions.Add_User_TimeZones))
				return ReturnNotFoundError(nameof(request.PartitionIds), request.PartitionIds);

			var result = new List<UserTimeZone>();

			foreach (var partId in request.PartitionIds)
			{
				// The name check ignores case and looks only at live time zones in the same
				// partition, so "Lobby" clashes with "lobby" there but not in another partition.
				var exists = await db.UserTimeZones.AnyAsync(a => a.PartitionId == partId && a.DeletedOn == null && a.Name.ToLower() == request.Name.ToLower());
				if (exists)
					return await ReturnValidationError(request, new ValidationResult(Lang.Validation.NameInUse, new[] { "Name" }));

				// No new row is created here. The first soft-deleted time zone in the partition is
				// taken and revived, and if the partition has none, creation fails with
				// UserTimeZoneNotFound.
				var evoTimeZoneExist = await db.UserTimeZones.Include("TimeSpans").Where(a => a.DeletedOn != null && a.PartitionId == partId).FirstOrDefaultAsync();

				// An early return inside the loop skips SaveChangesAsync, so time zones already
				// revived for earlier partitions in this request are not stored either.
				if (evoTimeZoneExist == null)
					return await ReturnValidationError(request, new ValidationResult(Lang.Validation.UserTimeZoneNotFound, Array.Empty<string>()));

				// The revived row's old span rows are deleted so that only the requested schedule
				// remains.
				foreach (var oldTs in evoTimeZoneExist.TimeSpans.ToList())
					db.UserTimeSpans.Remove(oldTs);

				evoTimeZoneExist.TimeSpans.Clear();

				foreach (var ts in request.TimeSpans)
					evoTimeZoneExist.TimeSpans.Add(new UserTimeSpan(ts.DayOfWeek,
						ts.StartTime,
						ts.StopTime,
						ts.Mode));

				// Clearing DeletedOn revives the row; its id and any other stored fields stay as
				// they were.
				evoTimeZoneExist.DeletedOn = null;
				evoTimeZoneExist.Name = request.Name;
				evoTimeZoneExist.Description = request.Description;
				evoTimeZoneExist.LastUpdated = DateTime.UtcNow;
				result.Add(evoTimeZoneExist);

				_adminActivityFactory.Create(db, evoTimeZoneExist, ActivityType.Added);
			}
			// One save stores every revived time zone at once, after all partitions have passed
			// the name and availability checks.
			await db.SaveChangesAsync();

			// Partition linking runs after the save, using each saved time zone's PartitionId.
			foreach (var res in result)
				await db.InclusivePartitionAdd(session, _privilegeCache, Permissions.Add_User_TimeZones, res.PartitionId, res);

			foreach (var res in result)
				await _dsrAccessPointLink.AddOrModifyUserTimeZone(session.TenantId, res.Id, res.PartitionId, false);

			// Ids are the reused rows' existing ids, one for each requested partition, in request
			// order.
			return Ok(new GenericMultiAddResponse { Ids = result.Select(e => e.Id) });
		}

		/// <summary>
		/// Name check used by the model binder during UpdateUserTimeZone. It matches on lowercase
		/// names within the record's partition and ignores soft-deleted rows.
		/// </summary>
		async Task<ValidationResult?> ValidateUniqueName(MainDatabaseContext db, UserTimeZone record, PropertyInfo property, object? value)
		{
			// A null or non-string value skips the query and counts as success.
			if (value is string newName)
			{
				newName = newName.ToLower();
				var conflicts = await db.UserTimeZones.Where(a => a.Id != record.Id && a.PartitionId == record.PartitionId && a.DeletedOn == null && a.Name.ToLower() == newName).AnyAsync();
				if (conflicts)
					return new ValidationResult(Lang.Validation.NameInUse, new[] { nameof(UserTimeZone.Name) });
			}
			// Returning Success lets the binder accept the value; a non-null failure result
			// carries NameInUse on the Name member.
			return ValidationResult.Success;
		}

	}
}
