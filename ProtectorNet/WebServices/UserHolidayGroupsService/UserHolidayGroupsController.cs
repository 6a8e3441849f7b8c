/*
 * Serves the holiday group endpoints: each action opens the tenant database, loads the admin
 * session and filters rows by the needed permission and by soft deletion. Holiday groups form a
 * fixed pool per partition. Adding revives a soft-deleted row with the new name, and deleting
 * soft-deletes it again and notifies the access-point link. Editing can also move privilege groups
 * between the edited group and a default group. Every change is logged through the admin activity
 * factory before one SaveChangesAsync call at the end of the action, so an early return leaves
 * nothing persisted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Server;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.UserHolidayGroupsService;

[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
public class UserHolidayGroupsController : SydeRo {

	/// <summary>
	/// Used only by the delete action, to report a retired group to the access-point link.
	/// </summary>
	private readonly IDSRAccessPointLink _dsrAccessPointLink;

	public UserHolidayGroupsController(
		IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager,
		IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache, IDSRAccessPointLink dsrAccessPointLink
	) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache) {
		_dsrAccessPointLink = dsrAccessPointLink;
	}

	#region Query
	[HttpGet("/api/UserHolidayGroups")]
	[HttpGet("/api/UserHolidayGroups/ByPrivilege/{permission}")]
	public async Task<ActionResult<GenericPagedResponse<HolidayUserGroup>>> QueryUserHolidayGroups(
		[FromRoute] Permissions? permission, [FromQuery] GenericPagedRequest<HolidayUserGroup> request, [FromQuery] int? partitionId = null, CancellationToken ct = default) {
		using MainDatabaseContext db		= await GetDb();
		HCCustomSession session				= await GetAdminSession();
		// Permission filtering comes first; when the ByPrivilege route supplies a permission it is
		// passed to the filter as well. The request's own filter is applied to the already
		// restricted rows.
		IQueryable<HolidayUserGroup> query	= db.HolidayUserGroups
												.FilterActorByPermission(session, Permissions.View_User_Holiday_Groups, permission)
												.FilterSoftDeleted()
												.OptionalFilter(request.Filter);
		if (partitionId.HasValue) query = query.Where(e => e.PartitionId == partitionId.Value);

		// The projection runs in the database before paging, and Members counts only linked groups
		// whose DeletedOn is null.
		query = query.Select(e => new HolidayUserGroup {
			Id					= e.Id,
			Name				= e.Name,
			Description			= e.Description,
			Members				= e.Groups.Count(e => e.DeletedOn == null),
			PartitionId			= e.PartitionId
		});
		// Name ascending is handed in as the default ordering for the paged response.
		GenericPagedResponse<HolidayUserGroup> response = await DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.Ascending, nameof(HolidayUserGroup.Name)));
		return new OkObjectResult(response);
	}
	#endregion

	#region Find
	[RequiresAccessToAnyPartitionAttribute(Permissions.View_User_Holiday_Groups)]
	[HttpGet("/api/UserHolidayGroups/{id}")]
	[ProducesResponseType((int)HttpStatusCode.OK)]
	[ProducesResponseType(typeof(BaseResponse), (int)HttpStatusCode.NotFound)]
	public async Task<ActionResult<GenericFindResponse<HolidayUserGroup>>> FindUserHolidayGroup([FromRoute] int id, CancellationToken ct = default) {
		using MainDatabaseContext db = await GetDb();
		HCCustomSession session = await GetAdminSession();

		HolidayUserGroup? holidayGroup = await db.HolidayUserGroups
												.FilterActorByPermission(session, Permissions.View_User_Holiday_Groups)
												.FilterSoftDeleted()
												.Where(a => a.Id == id)
												.FirstOrDefaultAsync(ct);
		// A group that is absent, soft-deleted or outside the admin's permissions all give the
		// same not-found result.
		if(holidayGroup == null) return new NotFoundObjectResult(id);

		return new OkObjectResult(new GenericFindResponse<HolidayUserGroup>(holidayGroup));
	}
	#endregion

	#region Find Users
	[RequiresAccessToAnyPartitionAttribute(Permissions.View_User_Holiday_Groups)]
	[HttpGet("/api/UserHolidayGroups/{id}/Members")]
	[ProducesResponseType((int)HttpStatusCode.OK)]
	[ProducesResponseType(typeof(BaseResponse), (int)HttpStatusCode.NotFound)]
	public async Task<ActionResult<GenericListResponse<GenericActor>>> FindUserHolidayGroupMembers([FromRoute] int id, CancellationToken ct = default) {
		using MainDatabaseContext db = await GetDb();
		HCCustomSession session = await GetAdminSession();
		// Existence is checked under the same filters as the find action, so a hidden group
		// returns not-found rather than an empty list.
		if (!await db.HolidayUserGroups
					.FilterActorByPermission(session, Permissions.View_User_Holiday_Groups)
					.FilterSoftDeleted()
					.Where(a => a.Id == id).AnyAsync(ct)
		) return ReturnNotFoundError(nameof(id), id);
		#pragma warning disable CS8602 // We have already checked that the holiday group exists.
		
		// Members are the live privilege groups whose HolidayTimeZoneGroupId points at this group,
		// filtered with both the privilege group and holiday group query permissions.
		List<GenericActor> members = await db.AccessPrivilegeGroups
												.FilterActorByPermission(session, Permissions.View_Access_Privilege_Groups, Permissions.View_User_Holiday_Groups)
												.FilterSoftDeleted()
												.Where(a => a.HolidayTimeZoneGroupId == id)
												.Select(e => new GenericActor() { Id = e.Id, Name = e.Name})
												.ToListAsync(ct);

		#pragma warning restore CS8602
		return new OkObjectResult(new GenericListResponse<GenericActor>(members));
	}
	#endregion

	#region Add
	[RequiresAccessToAnyPartition(Permissions.Add_User_Holiday_Groups)]
	[HttpPost("/api/UserHolidayGroups")]
	[ProducesResponseType((int)HttpStatusCode.OK)]
	[ProducesResponseType(typeof(BaseResponse), (int)HttpStatusCode.NotFound)]
	[ProducesResponseType(typeof(BaseResponse), (int)HttpStatusCode.BadRequest)]
	public async Task<ActionResult<GenericAddResponse>> AddUserHolidayGroup([FromBody] AddUserHolidayGroup request) {
		// The model state is checked before any database work, so malformed bodies never open a
		// context.
		if (!ValidateModelState(out var failResult)) return failResult;

		#pragma warning disable CS8601 // Records all have their BaseRecords filled
		using MainDatabaseContext db = await GetDb();
		HCCustomSession session = await GetAdminSession();
		// Both a null and an empty partition list are rejected, because one group is revived per
		// partition.
		if(request.PartitionIds == null || request.PartitionIds.Count() == 0) return await ReturnValidationError(request, new ValidationResult(Validation.PartitionRequired));

		// Every requested partition must pass the Add permission check; a failure is reported as
		// not-found with the ids.
		if(!await ValidatePartitionSelection(request, session, request.PartitionIds, Permissions.Add_User_Holiday_Groups))
			return ReturnNotFoundError(nameof(request.PartitionIds), request.PartitionIds);

		List<HolidayUserGroup> addedHolidayGroups = new();

		#pragma warning restore CS8601

		// If any partition fails, the action returns before SaveChangesAsync, so groups already
		// revived for earlier partitions are not saved.
		foreach(int partId in request.PartitionIds!) {
			// Names are unique per partition among live groups only, compared case-insensitively:
			// with "Summer" live in partition 3, "summer" is rejected there.
			if(await db.HolidayUserGroups.AnyAsync(a => a.PartitionId == partId && a.DeletedOn == null && a.Name.ToLower() == request.Name.ToLower()))
				return await ReturnValidationError(request, new ValidationResult(Validation.NameInUse, new string[] { nameof(request.Name) }));

			// No row is inserted. The first soft-deleted group in the partition is reused, so a
			// partition whose pool is fully live yields HolidayGroupNoneAvailable.
			HolidayUserGroup? holidayGroup = await db.HolidayUserGroups
													.Where(a => a.PartitionId == partId && a.DeletedOn != null)
													.FirstOrDefaultAsync();
			if (holidayGroup == null) return await ReturnValidationError(request, new ValidationResult(Validation.HolidayGroupNoneAvailable));
			holidayGroup.DeletedOn			= null;
			holidayGroup.Name				= request.Name;
			holidayGroup.Description		= request.Description;
			addedHolidayGroups.Add(holidayGroup);
			
			// One activity entry is recorded for each revived group.
			_adminActivityFactory.Create(db, holidayGroup, ActivityType.Added);
		}

		await db.SaveChangesAsync();
		// Partition linking runs only after the save, once for each revived group with that
		// group's own partition.
		foreach(var group in addedHolidayGroups) await db.InclusivePartitionAdd(session, _privilegeCache, Permissions.Add_User_Holiday_Groups, group.PartitionId, group);
		return new OkObjectResult(new GenericMultiAddResponse() { Ids = addedHolidayGroups.Select(e => e.Id) });
	}
	#endregion

	#region Edit
	[RequiresAccessToAnyPartition(Permissions.Edit_User_Holiday_Groups)]
	[HttpPut("/api/UserHolidayGroups/{id}")]
	[ProducesResponseType((int)HttpStatusCode.OK)]
	[ProducesResponseType(typeof(BaseResponse), (int)HttpStatusCode.NotFound)]
	[ProducesResponseType(typeof(BaseResponse), (int)HttpStatusCode.BadRequest)]
	public async Task<ActionResult<GenericUpdateResponse>> UpdateUserHolidayGroup([FromRoute] int id, [FromBody] UpdateUserHolidayGroup request) {
		using MainDatabaseContext db = await GetDb();
		HCCustomSession session = await GetAdminSession();
		
		// Only a live group the admin may edit can be updated.
		HolidayUserGroup? result = await db.HolidayUserGroups
											.Where(a => a.Id == id)
											.FilterActorByPermission(session, Permissions.Edit_User_Holiday_Groups)
											.FilterSoftDeleted()
											.FirstOrDefaultAsync();
		if (result == null) return ReturnNotFoundError(nameof(id), id);

		#pragma warning disable CS8601 // Records all have their BaseRecords filled
		// Membership changes only when Properties holds a "Members" entry (any case) and
		// DefaultGroupId is given; otherwise membership is left alone.
		if (request.Properties?.FirstOrDefault(e => e.Name.ToLower() == "members") is var membersProp && membersProp != null && request.DefaultGroupId != null) {
			List<int> memberIds = new ();
			try {
				// The value is parsed as comma-separated integers, so "4,7" becomes [4,7]. An
				// empty value gives an empty list, which moves every current member to the default
				// group. Any unparsable part is a validation error.
				if (!String.IsNullOrEmpty(membersProp.Value!.ToString())) memberIds = membersProp.Value!.ToString()!.Split(",").Select(int.Parse).ToList();
			} catch (Exception) {
				return await ReturnValidationError("Members must be comma seperated identifiers");
			}

			// The default group must also be live and editable, because it receives the privilege
			// groups taken out of this one.
			HolidayUserGroup? defaultGroup = await db.HolidayUserGroups.FilterActorByPermission(session, Permissions.Edit_User_Holiday_Groups)
																		.FilterSoftDeleted()
																		.Where(e => e.Id == request.DefaultGroupId!.Value)
																		.FirstOrDefaultAsync();
			if(defaultGroup == null) return ReturnNotFoundError(nameof(request.DefaultGroupId), request.DefaultGroupId!.Value);
			
			// Candidates are the live privilege groups in the edited group's partition, so member
			// ids from other partitions are ignored.
			var apgs = await db.AccessPrivilegeGroups
										.FilterSoftDeleted()
										.Where(e => e.PartitionId == result!.PartitionId)
										.FilterActorByPermission(session, Permissions.View_Access_Privilege_Groups, Permissions.View_User_Holiday_Groups).ToListAsync();
			// Example with edited group 5, default group 2 and members "4,7": APG 4 pointing at
			// group 3 moves to 5, APG 9 pointing at 5 but not listed moves to 2, and APG 7 already
			// at 5 is untouched. Only moved groups get an Edit activity.
			foreach(var apg in apgs) {
				if(memberIds.Contains(apg.Id) && apg.HolidayTimeZoneGroupId != result.Id) {
					apg.HolidayTimeZoneGroupId = result.Id;
					_adminActivityFactory.Create(db, apg, ActivityType.Modified);
				} else if(!memberIds.Contains(apg.Id) && apg.HolidayTimeZoneGroupId == result.Id) {
					apg.HolidayTimeZoneGroupId = defaultGroup.Id;
					_adminActivityFactory.Create(db, apg, ActivityType.Modified);
				}
			}
		}

		// Members is excluded so the binder never sees it. A change to Name is checked by
		// ValidateUniqueName within the group's partition.
		await ModelBinder.ModelBinder.Bind(result, request.Properties!.Where(e => e.Name.ToLower() != "members"), db, ModelBinderCustomCheck<HolidayUserGroup, MainDatabaseContext>.Create(
			e => e.Name, ValidateUniqueName
		));
		#pragma warning restore CS8601

		// On failure, the membership moves above are tracked but never saved, because the save
		// comes later.
		if (!Validate(result)) return await ReturnValidationError(request, LastValidationResults.ToArray());

		_adminActivityFactory.Create(db, result, ActivityType.Modified);
		// One save stores the membership moves, the bound properties and the activity entries, and
		// its count is returned.
		int changeCount = await db.SaveChangesAsync();

		return new OkObjectResult(new GenericUpdateResponse { Changes = changeCount, Id = id });
	}
	#endregion

	#region Delete
	[RequiresAccessToAnyPartition(Permissions.Delete_User_Holiday_Groups)]
	[HttpDelete("/api/UserHolidayGroups/{id}")]
	[ProducesResponseType((int)HttpStatusCode.OK)]
	[ProducesResponseType(typeof(BaseResponse), (int)HttpStatusCode.NotFound)]
	[ProducesResponseType(typeof(BaseResponse), (int)HttpStatusCode.BadRequest)]
	public async Task<ActionResult<GenericDeleteResponse>> DeleteUserHolidayGroup([FromRoute] int id) {
		using MainDatabaseContext db = await GetDb();
		HCCustomSession session = await GetAdminSession();

		HolidayUserGroup? result = await db.HolidayUserGroups
											.Where(a => a.Id == id)
											.FilterActorByPermission(session, Permissions.Delete_User_Holiday_Groups)
											.FilterSoftDeleted()
											.FirstOrDefaultAsync();
		if (result == null) return ReturnNotFoundError(nameof(id), id);

		// A group still referenced by any live privilege group cannot be retired.
		bool inUse = await db.AccessPrivilegeGroups.Where(apg => apg.DeletedOn == null && apg.HolidayTimeZoneGroupId == result.Id).AnyAsync();
		if (inUse) return await ReturnValidationError(id, new ValidationResult(Validation.HolidayGroupInUse, new [] { nameof(result.Id) }));

		// Soft deletion returns the row to the pool that the add action revives.
		result.DoSoftDelete();
		_adminActivityFactory.Create(db, result, ActivityType.Deleted);
		// The link is called before the save, with the tenant, partition and group id.
		_dsrAccessPointLink.DeleteHolidayGroup(session.TenantId, result.PartitionId, result.Id, DSRSourceType.UserHolidayGroup);
		await db.SaveChangesAsync();
		return new OkObjectResult(new GenericDeleteResponse(id));
	}
	#endregion

	// Private methods

	private async Task<ValidationResult?> ValidateUniqueName(MainDatabaseContext db, HolidayUserGroup record, System.Reflection.PropertyInfo property, object? value) {
		// Values that are not strings pass the check.
		if (value is not string newName) return ValidationResult.Success;
		
		newName = newName.ToLower();
		// The check looks only at live groups in the record's partition and ignores case, matching
		// the rule used when adding.
		bool conflicts = await db.HolidayUserGroups.Where(a => a.PartitionId == record.PartitionId && a.Id != record.Id && a.DeletedOn == null && a.Name.ToLower() == newName).AnyAsync();
		if (conflicts) return new(Validation.NameInUse, new[]{ nameof(record.Name) });

		return ValidationResult.Success;
	}

}
