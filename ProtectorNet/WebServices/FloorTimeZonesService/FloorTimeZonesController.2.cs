/*
 * Serves the floor time zone HTTP API: a paged list, a single lookup with its time spans, adding
 * one copy per requested partition, property updates, replacing the time span set, and soft
 * deletion. Every action first gets the database context and admin session, then narrows records
 * with the permission filter and the soft-delete filter before matching by id. A record the caller
 * may not see therefore gives the same not-found answer as a missing one. Writes create an admin
 * activity entry on the same context before SaveChangesAsync. Names must be unique within a
 * partition among non-deleted records, ignoring case.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Server;
using ProtectorNet.Auth;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.ModelBinder;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.Lang;
using Microsoft.FeatureManagement.Mvc;

using static ProtectorNet.ServiceExtensionHelpers;
using static ProtectorNet.Db.PermissionQueryableHelpers;

namespace ProtectorNet.WebServices.FloorTimeZonesService;

[Authorize(AuthenticationSchemes = "Cookies,apikey")]
[FeatureGate(VendorFeatureFlags.CustomerPortal)]
public class FloorTimeZonesController : SydeRo
{
	/// <summary>
	/// Every dependency goes straight to the base constructor.
	/// </summary>
	public FloorTimeZonesController(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager,
		IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache)
		: base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
	{
	}

	/// <summary>
	/// On the plain route permission stays null; on the ByPrivilege route the route value goes to
	/// FilterActorByPermission together with viewTimeZone.
	/// </summary>
	[HttpGet("/api/FloorTimeZones")]
	[HttpGet("/api/FloorTimeZones/ByPrivilege/{Permission}")]
	public async Task<ActionResult<GenericPagedResponse<FloorTimeZone>>> QueryFloorTimeZones([FromRoute] Permissions? permission, [FromQuery] QueryFloorTimeZones request, CancellationToken ct = default)
	{
		MainDatabaseContext db = await GetDb();
		HCCustomSession session = await GetAdminSession();

		IQueryable<FloorTimeZone> query = db.FloorTimeZones
			.FilterActorByPermission(session, Permissions.viewTimeZone, permission)
			.FilterSoftDeleted()
			.OptionalFilter(request.Filter);

		// The partition filter is applied only when the caller supplies one; otherwise all visible
		// partitions are returned.
		if (request.PartitionId != null)
			query = query.Where(e => e.PartitionId == request.PartitionId.Value);

		// Name ascending is passed as the default ordering for the paged result.
		GenericPagedResponse<FloorTimeZone> response = await DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.Ascending, nameof(FloorTimeZone.Name)));

		return Ok(response);
	}

	[RequiresAccessToAnyPartition(Permissions.viewTimeZone)]
	[HttpGet("/api/FloorTimeZones/{Id}")]
	[ProducesResponseType(200)]
	[ProducesResponseType(typeof(BaseResponse), 404)]
	public async Task<ActionResult<GenericFindResponse<FloorTimeZone>>> FindFloorTimeZones([FromRoute] int id, CancellationToken ct = default)
	{
		MainDatabaseContext db = await GetDb();
		HCCustomSession session = await GetAdminSession();

		// The time spans are eager-loaded here so the single-record response carries them; the
		// list query does not load them.
		FloorTimeZone? timeZone = await db.FloorTimeZones
			.Include(e => e.TimeSpans)
			.FilterActorByPermission(session, Permissions.viewTimeZone)
			.FilterSoftDeleted()
			.Where(e => e.Id == id)
			.FirstOrDefaultAsync(ct);

		if (timeZone == null)
			return ReturnNotFoundError(nameof(id), id);

		return Ok(new GenericFindResponse<FloorTimeZone>(timeZone));
	}

	[RequiresAccessToAnyPartition(Permissions.createTimeZone)]
	[ServiceReturnType(typeof(GenericAddResponse))]
	[HttpPost("/api/FloorTimeZones")]
	[ProducesResponseType(200)]
	[ProducesResponseType(typeof(BaseResponse), 404)]
	[ProducesResponseType(typeof(BaseResponse), 400)]
	public async Task<ActionResult<GenericAddResponse>> AddFloorTimeZone([FromBody] AddFloorTimeZone request)
	{
		// Model-state errors return before any database access.
		if (ValidateModelState(out ActionResult? actionResult) == false)
			return actionResult!;

		MainDatabaseContext db = await GetDb();
		HCCustomSession session = await GetAdminSession();
		// A null or empty partition list is rejected, because each created record needs a
		// partition.
		if (request.PartitionIds == null || request.PartitionIds.Count() == 0)
			return (ActionResult<GenericAddResponse>)await ReturnValidationError(request, new ValidationResult(Validation.PartitionRequired));
		// Partitions the caller cannot create in are reported as not found rather than forbidden.
		if (await ValidatePartitionSelection(request, session, request.PartitionIds, Permissions.createTimeZone) == false)
			return ReturnNotFoundError(nameof(request.PartitionIds), request.PartitionIds);
		List<FloorTimeZone> createdRecords = new List<FloorTimeZone>();
		foreach (var partId in request.PartitionIds)
		{
			// The duplicate check runs for each partition before saving, so the first conflict
			// ends the request with nothing written. For example, with partitions [1, 2] and the
			// name already used in 2, the record built for 1 is never saved.
			if (await db.FloorTimeZones.Where(a => a.PartitionId == partId && a.DeletedOn == null && a.Name.ToLower() == request.Name.ToLower()).AnyAsync())
			{
				return (ActionResult<GenericAddResponse>)await ReturnValidationError(request, new ValidationResult(Validation.NameInUse, new string[1] { nameof(request.Name) }));
			}
			// Each partition gets its own record with its own copies of the requested time spans.
			FloorTimeZone record = new FloorTimeZone(request.Name, request.Description) { PartitionId = partId };
			foreach (FloorTimeSpanRequest ts in request.TimeSpans)
				record.TimeSpans.Add(new FloorTimeSpan(ts.DayOfWeek, ts.StartTime, ts.StopTime, ts.Mode));
			db.FloorTimeZones.Add(record);
			createdRecords.Add(record);
			_adminActivityFactory.Create(db, record, ActivityType.Added);
		}
		// Saving first makes the database assign Ids, which the partition linking and the response
		// below read.
		await db.SaveChangesAsync();
		foreach (FloorTimeZone ftz in createdRecords)
			await db.InclusivePartitionAdd(session, _privilegeCache, Permissions.createTimeZone, ftz.PartitionId, ftz);
		return Ok(new GenericMultiAddResponse() { Ids = createdRecords.Select(e => e.Id) });
	}

	[RequiresAccessToAnyPartition(Permissions.editTimeZone)]
	[HttpPut("/api/FloorTimeZones/{Id}")]
	[ProducesResponseType(200)]
	[ProducesResponseType(typeof(BaseResponse), 400)]
	[ProducesResponseType(typeof(BaseResponse), 404)]
	public async Task<ActionResult<GenericUpdateResponse>> UpdateFloorTimeZone([FromRoute] int id, [FromBody] GenericUpdateRequest request)
	{
		MainDatabaseContext db = await GetDb();
		HCCustomSession session = await GetAdminSession();
		FloorTimeZone? result = await db.FloorTimeZones
			.FilterActorByPermission(session, Permissions.editTimeZone)
			.FilterSoftDeleted()
			.Where(e => e.Id == id)
			.FirstOrDefaultAsync();

		if (result == null)
			return ReturnNotFoundError(nameof(id), id);

		// Bind applies the requested property changes to the tracked entity, and any change to
		// Name runs ValidateUniqueName.
		await ModelBinder.ModelBinder.Bind(result, request.Properties, db, ModelBinderCustomCheck<FloorTimeZone, MainDatabaseContext>.Create(a => a.Name, ValidateUniqueName));

		// Validation runs on the whole entity after binding; a failure returns before
		// SaveChangesAsync, so this request persists none of the bound changes.
		if (Validate(result) == false)
			return await ReturnValidationError(request, LastValidationResults.ToArray());

		_adminActivityFactory.Create(db, result, ActivityType.Updated);
		// changeCount is the number of entries SaveChangesAsync wrote.
		int changeCount = await db.SaveChangesAsync();

		return Ok(new GenericUpdateResponse() { Changes = changeCount, Id = id });
	}

	[RequiresAccessToAnyPartition(Permissions.editTimeZone)]
	[HttpPut("/api/FloorTimeZones/{Id}/TimeSpans")]
	[ProducesResponseType(200)]
	[ProducesResponseType(typeof(BaseResponse), 400)]
	[ProducesResponseType(typeof(BaseResponse), 404)]
	public async Task<ActionResult<GenericUpdateResponse>> EditFloorTimeSpans([FromRoute] int id, [FromBody] UpdateFloorTimeSpans request)
	{
		MainDatabaseContext db = await GetDb();
		HCCustomSession session = await GetAdminSession();

		FloorTimeZone? result = await db.FloorTimeZones
			.Include(e => e.TimeSpans)
			.FilterActorByPermission(session, Permissions.editTimeZone)
			.FilterSoftDeleted()
			.Where(e => e.Id == id)
			.FirstOrDefaultAsync();
		if (result == null)
			return ReturnNotFoundError(nameof(id), id);

		// ToList copies the collection so rows can be marked deleted while iterating. Removing
		// them through the DbSet deletes the old spans instead of leaving them detached, and the
		// new set is then built from scratch.
		foreach (FloorTimeSpan existingTs in result.TimeSpans.ToList())
			db.FloorTimeSpans.Remove(existingTs);
		result.TimeSpans.Clear();
		foreach (FloorTimeSpanRequest tempTs in request.TimeSpans)
			result.TimeSpans.Add(new FloorTimeSpan(tempTs.DayOfWeek, tempTs.StartTime, tempTs.StopTime, tempTs.Mode));

		// The zone is validated with its replacement spans in place, and nothing is saved if
		// validation fails.
		if (Validate(result) == false)
			return await ReturnValidationError(request, LastValidationResults.ToArray());

		_adminActivityFactory.Create(db, result, ActivityType.Updated);
		int changeCount = await db.SaveChangesAsync();

		return Ok(new GenericUpdateResponse() { Changes = changeCount, Id = id });
	}


	[RequiresAccessToAnyPartition(Permissions.removeTimeZone)]
	[HttpDelete("/api/FloorTimeZones/{Id}")]
	[ProducesResponseType(200)]
	[ProducesResponseType(typeof(BaseResponse), 404)]
	[ProducesResponseType(typeof(BaseResponse), 400)]
	public async Task<ActionResult<GenericDeleteResponse>> DeleteFloorTimeZone([FromRoute] int id)
	{
		MainDatabaseContext db = await GetDb();
		HCCustomSession session = await GetAdminSession();

		FloorTimeZone? result = await db.FloorTimeZones
			.FilterActorByPermission(session, Permissions.removeTimeZone)
			.FilterSoftDeleted()
			.Where(e => e.Id == id)
			.FirstOrDefaultAsync();
		if (result == null)
			return ReturnNotFoundError(nameof(id), id);

		// TimeZones cannot be deleted if they are in use

		bool inUse = await db.Floors
			.BindCustomer(session.CustomerId)
			.FilterSoftDeleted()
			.Where(a => a.FloorTimeZoneId == result.Id)
			.AnyAsync();
		if (inUse)
			return (ActionResult<GenericDeleteResponse>)await ReturnValidationError(id, new ValidationResult(Validation.TimeZoneInUse, new string[1] { nameof(FloorTimeZone.Id) }));

		// The row is kept and marked deleted, so FilterSoftDeleted hides it from every query
		// above.
		result.DoSoftDelete();
		_adminActivityFactory.Create(db, result, ActivityType.Deleted);

		await db.SaveChangesAsync();

		return Ok(new GenericDeleteResponse(id));
	}

	/// <summary>
	/// Returns Success for a null or non-string value. Otherwise it looks in the record's current
	/// partition for another non-deleted zone with the same name, ignoring case. The record's own
	/// Id is excluded, so renaming zone 5 from "Lobby" to "LOBBY" compares "lobby" only against
	/// other zones and passes.
	/// </summary>
	private async Task<ValidationResult?> ValidateUniqueName(MainDatabaseContext db, FloorTimeZone record, System.Reflection.PropertyInfo property, object? value)
	{
		string? newName = value as string;
		if (newName != null)
		{
			newName = newName.ToLower();

			bool conflicts = await db.FloorTimeZones.Where(a => a.Id != record.Id && a.PartitionId == record.PartitionId && a.DeletedOn == null && a.Name.ToLower() == newName).AnyAsync();
			if (conflicts)
				return new ValidationResult(Validation.NameInUse, new string[] { nameof(FloorTimeZone.Name) });
		}

		return ValidationResult.Success;
	}
}
