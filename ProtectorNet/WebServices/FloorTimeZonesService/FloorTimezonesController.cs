/*
 * Serves the floor time schedule endpoints under /api/FloorTimeZones: list, fetch one, add, rename
 * or edit properties, replace time spans, and delete. Every action opens its own tenant database
 * context through GetDb and gets the admin session. The session limits queries to records the
 * caller may view, edit or remove, and soft-deleted rows are filtered out. Writes stage the entity
 * change and an admin activity entry in the same context, so one SaveChangesAsync commits both.
 * Uniqueness checks compare names case-insensitively within one partition and ignore soft-deleted
 * rows.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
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
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using Validation = ProtectorNet.Lang.Validation;

namespace ProtectorNet.WebServices.FloorTimeZonesService;

[Microsoft.AspNetCore.Authorization.Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
[FeatureGate(VendorFeatureFlags.Elevators)]
public class FloorTimeZonesController : SydeRo
{
	public FloorTimeZonesController(
		IMultiTenantConfigurationManager multiTenantConfigurationManager,
		ITenantDatabaseLocator dbLocator,
		ProtectorNet.ACE.Server.ILinkingManager linkingManager,
		IAdminActivityFactory adminActivityFactory,
		IPrivilegeCache privilegeCache)
		: base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
	{
	}


	/// <summary>
	/// The second route carries an optional permission that is passed to FilterActorByPermission
	/// alongside View. The plain route leaves it null.
	/// </summary>
	[HttpGet("/api/FloorTimeZones")]
	[HttpGet("/api/FloorTimeZones/ByPrivilege/" + "{permission}")]
	public async Task<ActionResult<GenericPagedResponse<FloorTimeZone>>> QueryFloorTimeZones(
		[FromRoute]Permissions? permission,
		[FromQuery] QueryFloorTimeZones request, 
		CancellationToken ct = default)
	{
		using var db = await GetDb();

		var session = await GetAdminSession();

		var query = db.FloorTimeZones
				.FilterActorByPermission(session, Permissions.View_Floor_TimeZones, permission)
				.FilterSoftDeleted()
				.OptionalFilter(request.Filter);

		// The partition filter is added only when a partition is given. Without one, results span
		// every partition the session can see.
		if (request.PartitionId != null)
			query = query.Where(e => e.PartitionId == request.PartitionId.Value);
 
		// Ascending Name is passed as the default ordering for the paged response.
		var response = await DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.Ascending, "Name"));
		return Ok(response);
	}

	[RequiresAccessToAnyPartition(Permissions.View_Floor_TimeZones)]
	[HttpGet("/api/FloorTimeZones/" + "{id}")]
	[ProducesResponseType(200)]
	[ProducesResponseType(typeof(BaseResponse), 404)]
	public async Task<ActionResult<GenericFindResponse<FloorTimeZone>>> FindFloorTimeZones(
		[FromRoute] int id, 
		CancellationToken ct = default)
	{
		using var db = await GetDb();

		var session = await GetAdminSession();

		// TimeSpans are included here so the single-record response carries the schedule's spans,
		// which the list query does not load.
		var timeZone = await db.FloorTimeZones
				.Include(e => e.TimeSpans)
				.FilterActorByPermission(session, Permissions.View_Floor_TimeZones)
				.FilterSoftDeleted()
				.Where(e => e.Id == id)
				.FirstOrDefaultAsync(ct);
 
		// A missing id, a soft-deleted row and a row the caller lacks View on all give the same
		// not-found response.
		if(timeZone == null)
			return ReturnNotFoundError(nameof(id), id);

		return Ok(new GenericFindResponse<FloorTimeZone>(timeZone));
	}

	[RequiresAccessToAnyPartition(Permissions.Add_Floor_TimeZones)]
	[ServiceReturnType(typeof(GenericAddResponse))]
	[HttpPost("/api/FloorTimeZones")]
	[ProducesResponseType(200)]
	[ProducesResponseType(typeof(BaseResponse), 404)]
	[ProducesResponseType(typeof(BaseResponse), 400)]
	public async Task<ActionResult<GenericAddResponse>> AddFloorTimeZone(
		[FromBody]AddFloorTimeZone request)
	{
		if (!ValidateModelState(out var validationErrorResult))
			return validationErrorResult;

		using var db = await GetDb();

		var session = await GetAdminSession();
		// A null or empty partition list is rejected before any partition or name checks run.
		if(request.PartitionIds == null ||request.PartitionIds.Count() == 0)
		{
			return await ReturnValidationError(request, new [] {new ValidationResult(Validation.PartitionRequired)});
		}

		if (!await ValidatePartitionSelection(request, session, request.PartitionIds, Permissions.Add_Floor_TimeZones))
			return ReturnNotFoundError(nameof(request.PartitionIds), request.PartitionIds);

		var newTimeZones = new List<FloorTimeZone>();

		// One separate record is built per partition, with the same name, description and spans.
		// For example, partitions [3, 7] give two new rows and two returned Ids.
		foreach (var partId in request.PartitionIds)
		{
			// A clash in any partition returns early. No record from earlier iterations has been
			// saved yet, because saving happens only after the loop.
			if (await db.FloorTimeZones.AnyAsync(a =>
					a.PartitionId == partId && a.DeletedOn == null && a.Name.ToLower() == request.Name.ToLower(),
					default))
			{
				return await ReturnValidationError(request,new[] { new ValidationResult(Validation.NameInUse, new[] { nameof(request.Name) }) });
			}
			var timeZone = new FloorTimeZone(request.Name, request.Description)
			{
				PartitionId = partId
			};
			foreach (var tempTs in request.TimeSpans)
				timeZone.TimeSpans.Add(new FloorTimeSpan(tempTs.DayOfWeek, tempTs.StartTime, tempTs.StopTime, tempTs.Mode));

			db.FloorTimeZones.Add(timeZone);
			newTimeZones.Add(timeZone);
			// The activity entry is staged in the same context, so it is saved together with the
			// new record.
			_adminActivityFactory.Create(db, timeZone, ActivityType.Added);

		}
		
		// The records are saved first, and each Id read for the response comes after this save.
		// InclusivePartitionAdd then runs once per saved record.
		await db.SaveChangesAsync();
		foreach(var added in newTimeZones)
			await db.InclusivePartitionAdd((IAdminSession)session, _privilegeCache, Permissions.Add_Floor_TimeZones, added.PartitionId, added);


		return Ok(new GenericMultiAddResponse { Ids = newTimeZones.Select(e => e.Id) });
	}


	[RequiresAccessToAnyPartition(Permissions.Edit_Floor_TimeZones)]
	[HttpPut("/api/FloorTimeZones/" + "{id}")]
	[ProducesResponseType(200)]
	[ProducesResponseType(typeof(BaseResponse), 400)]
	[ProducesResponseType(typeof(BaseResponse), 404)]
	public async Task<ActionResult<GenericUpdateResponse>> UpdateFloorTimeZone(
		[FromRoute]int id, 
		[FromBody]GenericUpdateRequest request)
	{
		using var db = await GetDb();

		var session = await GetAdminSession();
		var result = await db.FloorTimeZones
				.FilterActorByPermission(session, Permissions.Edit_Floor_TimeZones)
				.FilterSoftDeleted()
				.Where(e => e.Id == id)
				.FirstOrDefaultAsync();

		if (result == null)
			return ReturnNotFoundError(nameof(id), id);

		// Bind copies only the properties listed in the request. The custom check makes any Name
		// change go through ValidateUniqueName.
		await ModelBinder.ModelBinder.Bind(result, request.Properties, db,
			ModelBinderCustomCheck<FloorTimeZone,MainDatabaseContext>.Create(a => a.Name,ValidateUniqueName));

		// On failure the method returns without saving, so the bound changes are lost when the
		// context is disposed.
		if (!Validate(result))
		{
			return await ReturnValidationError(request, LastValidationResults!.ToArray());
		}

		_adminActivityFactory.Create(db,result,ActivityType.Modified);

		var changeCount = await db.SaveChangesAsync();

		return Ok(new GenericUpdateResponse
		{
			Changes = changeCount,
			Id = id
		});
	}

	[RequiresAccessToAnyPartition(Permissions.Edit_Floor_TimeZones)]
	[HttpPut("/api/FloorTimeZones/" + "{id}/TimeSpans")]
	[ProducesResponseType(200)]
	[ProducesResponseType(typeof(BaseResponse), 400)]
	[ProducesResponseType(typeof(BaseResponse), 404)]
	public async Task<ActionResult<GenericUpdateResponse>> EditFloorTimeSpans(
		[FromRoute] int id,
		[FromBody] UpdateFloorTimeSpans request)
	{
		using var db = await GetDb();

		var session = await GetAdminSession();
		var result = await db.FloorTimeZones
				.Include(e => e.TimeSpans)
				.FilterActorByPermission(session, Permissions.Edit_Floor_TimeZones)
				.FilterSoftDeleted()
				.Where(e => e.Id == id)
				.FirstOrDefaultAsync();

		if (result == null)
			return ReturnNotFoundError(nameof(id), id);

		// Every existing span is marked for deletion and the collection is cleared, so the request
		// replaces the whole set. An empty TimeSpans list leaves the schedule with no spans unless
		// Validate rejects that.
		foreach (var existingTs in result.TimeSpans.ToList())
			db.FloorTimeSpans.Remove(existingTs);

		result.TimeSpans.Clear();
		foreach (var tempTs in request.TimeSpans)
			result.TimeSpans.Add(new FloorTimeSpan(tempTs.DayOfWeek, tempTs.StartTime, tempTs.StopTime, tempTs.Mode));

		// Validation runs on the rebuilt entity. On failure the removals and additions are never
		// saved.
		if (!Validate(result))
		{
			return await ReturnValidationError(request, LastValidationResults!.ToArray());
		}

		_adminActivityFactory.Create(db, result, ActivityType.Modified);

		var changeCount = await db.SaveChangesAsync();

		return Ok(new GenericUpdateResponse
		{
			Changes = changeCount,
			Id = id
		});
	}

	[RequiresAccessToAnyPartition(Permissions.Delete_Floor_TimeZones)]
	[HttpDelete("/api/FloorTimeZones/" + "{id}")]
	[ProducesResponseType(200)]
	[ProducesResponseType(typeof(BaseResponse), 404)]
	[ProducesResponseType(typeof(BaseResponse), 400)]
	public async Task<ActionResult<GenericDeleteResponse>> DeleteFloorTimeZone([FromRoute] int id)
	{
		using var db = await GetDb();

		var session = await GetAdminSession();
		var result = await db.FloorTimeZones
				.FilterActorByPermission(session, Permissions.Delete_Floor_TimeZones)
				.FilterSoftDeleted()
				.Where(e => e.Id == id)
				.FirstOrDefaultAsync();

		if (result == null)
			return ReturnNotFoundError(nameof(id), id);

		// A schedule still referenced by any non-deleted floor of the session's customer cannot be
		// deleted. The caller gets a validation error on Id instead.
		var inUse = await db.Floors
				.BindCustomer(session.CustomerId)
				.FilterSoftDeleted()
				.AnyAsync(a => a.FloorTimeZoneId == result.Id);

		if (inUse)
		{
			return await ReturnValidationError(id, new[] { new ValidationResult(Validation.TimeZoneInUse, new[] { "Id" }) });
		}

		// The row is soft-deleted rather than removed, so list, find and uniqueness queries
		// exclude it from then on.
		result.DoSoftDelete();
		_adminActivityFactory.Create(db, result, ActivityType.Deleted);
		await db.SaveChangesAsync();

		return Ok(new GenericDeleteResponse(id));
	}


	/// <summary>
	/// Uniqueness check used by Bind for Name. A null or non-string value passes. Otherwise the
	/// lowercased value is compared against live names in the record's partition. For example,
	/// "Lobby" against an existing "LOBBY" returns NameInUse.
	/// </summary>
	private async Task<ValidationResult?> ValidateUniqueName(MainDatabaseContext db, FloorTimeZone record, PropertyInfo property, object? value)
	{
		var newName = value as string;
		if (newName != null)
		{
			newName = newName.ToLower();

			var conflicts = await db.FloorTimeZones
				.Where(a => a.PartitionId == record.PartitionId && a.Id != record.Id &&
					a.DeletedOn == null && 
					a.Name.ToLower() == newName)
				.AnyAsync();

			if (conflicts)
				return new ValidationResult(Validation.NameInUse, new[] { nameof(FloorTimeZone.Name) });
		}
		return ValidationResult.Success;
	}
}
