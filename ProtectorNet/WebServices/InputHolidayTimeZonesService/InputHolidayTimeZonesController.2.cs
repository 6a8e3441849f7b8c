/*
 * Exposes a REST API over holiday input group time zones in the tenant database: a paged list, a
 * single lookup with its time spans, creation in one or more partitions, patching of fields,
 * replacement of the span list, and soft deletion. Every action first gets the database and the
 * admin session, then narrows the entity set by the caller's permission and drops soft-deleted
 * rows. A record outside the caller's rights or already deleted therefore answers exactly like a
 * missing id. Each write creates an admin activity entry before SaveChangesAsync. Names must be
 * unique per partition, compared case-insensitively, both on add and on patch.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Server;
using ProtectorNet.Db;
using ProtectorNet.Database.SQL.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Database;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.Notifications.MessageGenerator;
using ProtectorNet.STID.Server;
using ProtectorNet.TaskManager;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.InputHolidayTimeZonesService
{
	/// <summary>
	/// Either cookie or API key authentication is accepted for every action in this controller.
	/// </summary>
	[Authorize(AuthenticationSchemes = "Cookies,apikey")]
	public class InputHolidayTimeZonesController : SydeRo
	{
		public InputHolidayTimeZonesController(
			IMultiTenantConfigurationManager multiTenantConfigurationManager,
			ITenantDatabaseLocator dbLocator,
			ILinkingManager linkingManager,
			IAdminActivityFactory adminActivityFactory,
			IPrivilegeCache privilegeCache) :
			base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
		{
		}

		/// <summary>
		/// Two routes share this action. On the plain route permission binds as null, so
		/// FilterActorByPermission gets only the view permission. The ByPrivilege route also passes
		/// the permission taken from the URL.
		/// </summary>
		[HttpGet]
		[Route("/api/InputHolidayTimeZones")]
		[Route("/api/InputHolidayTimeZones/ByPrivilege/{Permission}")]
		public async Task<ActionResult<GenericPagedResponse<HolidayInputGroupTimeZone>>> Get(
			[FromRoute] Permissions? permission,
			[FromQuery] GenericPagedRequest<HolidayInputGroupTimeZone> request,
			[FromQuery] int? partitionId = null,
			CancellationToken ct = default)
		{
			var db = await GetDb();
			var session = await GetAdminSession();

			var query = db.HolidayInputGroupTimeZones
				.FilterActorByPermission(session, Permissions.View_Input_Holiday_TimeZones, permission)
				.FilterSoftDeleted()
				.OptionalFilter(request.Filter);
			// The partition filter is applied after the permission filter, so it can only narrow
			// the visible set, never widen it.
			if (partitionId.HasValue)
				query = query.Where(e => e.PartitionId == partitionId.Value);

			// Name ascending is passed to DefaultPagedResponse as the default ordering for the
			// page.
			var result = await DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.Asc, nameof(HolidayInputGroupTimeZone.Name)));
			return new OkObjectResult(result);
		}

		[RequiresAccessToAnyPartition(Permissions.View_Input_Holiday_TimeZones)]
		[HttpGet]
		[Route("/api/InputHolidayTimeZones/{Id}")]
		[ProducesResponseType(200)]
		[ProducesResponseType(typeof(BaseResponse), 404)]
		public async Task<ActionResult<GenericFindResponse<HolidayInputGroupTimeZone>>> Get(
			[FromRoute] int id, CancellationToken ct = default)
		{
			var db = await GetDb();
			var session = await GetAdminSession();

			// TimeSpans are included here but not in the list query, so only the single-record
			// response carries its spans.
			var timeZone = await db.HolidayInputGroupTimeZones
				.Include(e => e.TimeSpans)
				.FilterActorByPermission(session, Permissions.View_Input_Holiday_TimeZones)
				.FilterSoftDeleted()
				.Where(e => e.Id == id)
				.FirstOrDefaultAsync(ct);

			if (timeZone == null)
				return ReturnNotFoundError(nameof(id), id);

			return new OkObjectResult(new GenericFindResponse<HolidayInputGroupTimeZone>(timeZone));
		}

		[RequiresAccessToAnyPartition(Permissions.Edit_Input_Holiday_TimeZones)]
		[HttpPost]
		[Route("/api/InputHolidayTimeZones")]
		[ProducesResponseType(200)]
		[ProducesResponseType(typeof(BaseResponse), 404)]
		[ProducesResponseType(typeof(BaseResponse), 400)]
		public async Task<ActionResult<GenericAddResponse>> AddInputHolidayTimeZone(
			[FromBody] AddInputHolidayTimeZone request)
		{
			ActionResult actionResult;
			// A model-state failure returns before any database access.
			if (!ValidateModelState(out actionResult))
				return actionResult;

			var db = await GetDb();
			var session = await GetAdminSession();

			// Check PartitionIds is an empty list variable or not.
			if (request.PartitionIds == null || request.PartitionIds.Count() == 0)
				return await ReturnValidationError(request, new ValidationResult(Lang.Validation.PartitionRequired));

			// Verify actor can see given partition.
			if (!await ValidatePartitionSelection(request, session, request.PartitionIds, Permissions.Edit_Input_Holiday_TimeZones))
				return ReturnNotFoundError(nameof(request.PartitionIds), request.PartitionIds);

			// The entities themselves are collected, not their ids, because ids exist only after
			// SaveChangesAsync runs. The response reads Id afterwards.
			var inputTimeZoneIds = new List<HolidayInputGroupTimeZone>();

			// Create new HolidayInputGroup on given partition.
			foreach (var partId in request.PartitionIds)
			{
				// Check if there already exists an input holiday time zone with the same name
				if (await db.HolidayInputGroupTimeZones.AnyAsync(a =>
							 a.PartitionId == partId &&
							 a.DeletedOn == null &&
							 a.Name.ToLower() == request.Name.ToLower()))
					return await ReturnValidationError(request, new ValidationResult(Lang.Validation.NameInUse, new[] { nameof(HolidayInputGroupTimeZone.Name) }));

				// Create a new HolidayInputTimeZone object to hold arrayinfo for a partitions input holiday timezone.
				var newInputHolidayGroup = new HolidayInputGroupTimeZone(request.Name, request.Description)
				{
					PartitionId = partId,
				};

				// Span arrays. Creating a temporary one here to create the timezone array element.
				foreach (var time in request.TimeSpans)
				{
					// Each partition gets its own new span objects built from the request, so no
					// span entity is shared between zones. For example, two partitions and three
					// spans give two zones with three spans each.
					var timeZone = new HolidayInputGroupTimeSpan(time.StartTime, time.StopTime, time.Mode);
					newInputHolidayGroup.TimeSpans.Add(timeZone);
				}
				// Entities added here stay unsaved until after the loop. A name clash in any later
				// partition therefore returns before SaveChangesAsync, and none of the request's
				// zones is saved.
				db.HolidayInputGroupTimeZones.Add(newInputHolidayGroup);
				inputTimeZoneIds.Add(newInputHolidayGroup);

				_adminActivityFactory.Create(db, newInputHolidayGroup, ActivityType.Added);
			}

			// Save all records
			await db.SaveChangesAsync();

			// This runs only after the save, when each zone has its database id, and uses the
			// zone's own partition.
			foreach (var zone in inputTimeZoneIds)
				await db.InclusivePartitionAdd(session, _privilegeCache, Permissions.Edit_Input_Holiday_TimeZones, zone.PartitionId, zone);

			// The response holds one id per created zone, in the order of request.PartitionIds.
			return new OkObjectResult(new GenericMultiAddResponse() { Ids = inputTimeZoneIds.Select(e => e.Id) });
		}

		/// <summary>
		/// Patches a zone's properties with the request's property list. The zone is loaded without
		/// TimeSpans; spans are replaced through the separate TimeSpans route. Name changes pass
		/// through ValidateUniqueName while binding.
		/// </summary>
		[RequiresAccessToAnyPartition(Permissions.Edit_Input_Holiday_TimeZones)]
		[HttpPut]
		[Route("/api/InputHolidayTimeZones/{Id}")]
		[ProducesResponseType(200)]
		[ProducesResponseType(typeof(BaseResponse), 400)]
		[ProducesResponseType(typeof(BaseResponse), 404)]
		public async Task<ActionResult<GenericUpdateResponse>> UpdateInputHolidayTimeZone(
			[FromRoute] int id,
			[FromBody] GenericUpdateRequest request)
		{
			var db = await GetDb();
			var session = await GetAdminSession();

			var result = await db.HolidayInputGroupTimeZones
				.FilterActorByPermission(session, Permissions.Edit_Input_Holiday_TimeZones)
				.FilterSoftDeleted()
				.Where(e => e.Id == id)
				.FirstOrDefaultAsync();

			if (result == null)
				return ReturnNotFoundError(nameof(id), id);

			// Bind JSON patch with our data object.
			await ProtectorNet.ModelBinder.ModelBinder.Bind<HolidayInputGroupTimeZone, MainDatabaseContext>(result, request.Properties, db,
				ModelBinderCustomCheck<HolidayInputGroupTimeZone, MainDatabaseContext>.Create(e => e.Name, ValidateUniqueName)
				);

			// Validate saved object (Validate function returns result to LastValidationResults).
			if (!Validate(result))
				return await ReturnValidationError(request, LastValidationResults.ToArray());

			// Write activity log
			_adminActivityFactory.Create(db, result, ActivityType.Updated);

			// Save changes.
			var changeCount = await db.SaveChangesAsync();
			// Changes is the row count SaveChangesAsync reports, so it covers every entity saved
			// in this call, not only the time zone.
			return new OkObjectResult(new GenericUpdateResponse()
			{
				Changes = changeCount,
				Id = id
			});
		}

		/// <summary>
		/// Replaces the zone's whole span list. Including TimeSpans in the query is needed so the
		/// existing spans are tracked and can be removed.
		/// </summary>
		[RequiresAccessToAnyPartition(Permissions.Edit_Input_Holiday_TimeZones)]
		[HttpPut]
		[Route("/api/InputHolidayTimeZones/{Id}/TimeSpans")]
		[ProducesResponseType(200)]
		[ProducesResponseType(typeof(BaseResponse), 400)]
		[ProducesResponseType(typeof(BaseResponse), 404)]
		public async Task<ActionResult<GenericUpdateResponse>> UpdateInputHolidayTimeSpans(
			[FromRoute] int id,
			[FromBody] UpdateInputHolidayTimeSpans request)
		{
			var db = await GetDb();
			var session = await GetAdminSession();

			var result = await db.HolidayInputGroupTimeZones
				.Include(e => e.TimeSpans)
				.FilterActorByPermission(session, Permissions.Edit_Input_Holiday_TimeZones)
				.FilterSoftDeleted()
				.Where(e => e.Id == id)
				.FirstOrDefaultAsync();

			if (result == null)
				return ReturnNotFoundError(nameof(id), id);

			// Overwrite existing time spans.
			foreach (var existingTs in result.TimeSpans.ToList())
				db.HolidayInputGroupTimeSpans.Remove(existingTs);
			// The removal loop walks a ToList copy so the collection is not modified while it is
			// enumerated. Clear then leaves the navigation holding only the request's spans, which
			// Validate checks. An empty request list leaves the zone with no spans.
			result.TimeSpans.Clear();
			// If validation fails, the method returns before SaveChangesAsync, so neither the
			// removals nor the new spans are saved.
			foreach (var tempTs in request.TimeSpans)
				result.TimeSpans.Add(new HolidayInputGroupTimeSpan(tempTs.StartTime, tempTs.StopTime, tempTs.Mode));

			// Validate saved object (Validate function returns result to LastValidationResults).
			if (!Validate(result))
				return await ReturnValidationError(request, LastValidationResults.ToArray());

			// Write activity log
			_adminActivityFactory.Create(db, result, ActivityType.Updated);

			// Save changes.
			var changeCount = await db.SaveChangesAsync();
			return new OkObjectResult(new GenericUpdateResponse()
			{
				Changes = changeCount,
				Id = id
			});
		}

		/// <summary>
		/// Soft-deletes a zone only if no live holiday refers to it through a HolidayIOGroups entry
		/// whose InputTimeZoneId matches.
		/// </summary>
		[RequiresAccessToAnyPartition(Permissions.Delete_Input_Holiday_TimeZones)]
		[HttpDelete]
		[Route("/api/InputHolidayTimeZones/{Id}")]
		[ProducesResponseType(200)]
		[ProducesResponseType(typeof(BaseResponse), 404)]
		[ProducesResponseType(typeof(BaseResponse), 400)]
		public async Task<ActionResult<GenericDeleteResponse>> Delete(
			[FromRoute] int id)
		{
			var db = await GetDb();
			var session = await GetAdminSession();

			var result = await db.HolidayInputGroupTimeZones
				.FilterActorByPermission(session, Permissions.Delete_Input_Holiday_TimeZones)
				.FilterSoftDeleted()
				.Where(e => e.Id == id)
				.FirstOrDefaultAsync();

			if (result == null)
				return ReturnNotFoundError(nameof(id), id);

			// Validate if holidays are using this record
			var linkedHoliday = await db.Holidays
				.SelectMany(holiday => holiday.HolidayIOGroups, (holiday, h1) => new { holiday, h1 })
				.Where(e => e.holiday.DeletedOn == null && e.h1.InputTimeZoneId == result.Id)
				.Select(e => e.h1)
				.AnyAsync();
			// Only holidays with DeletedOn null are counted, so a link from a soft-deleted holiday
			// does not block deletion.
			if (linkedHoliday)
				return await ReturnValidationError(id, new ValidationResult(Lang.Validation.HolidayTimeZoneInUse, new[] { nameof(HolidayInputGroupTimeZone.Id) }));

			// Mark as deleted
			result.DoSoftDelete();

			// Write activity log
			_adminActivityFactory.Create(db, result, ActivityType.Deleted);

			// Save changes.
			await db.SaveChangesAsync();
			// The zone is only marked deleted, so it stays in the table. FilterSoftDeleted hides
			// it from every later query in this controller.
			return new OkObjectResult(new GenericDeleteResponse(id));
		}

		/// <summary>
		/// This is the model binder's custom check for Name during a patch. It excludes the record
		/// itself by Id, so keeping the current name passes. It only compares against live zones in
		/// the record's partition. For example, renaming to "Main" fails if another live zone in
		/// that partition is named "MAIN".
		/// </summary>
		private async Task<ValidationResult> ValidateUniqueName(MainDatabaseContext db, HolidayInputGroupTimeZone record, System.Reflection.PropertyInfo property, object value)
		{
			// A value that is not a string, including null, becomes null here. The check is then
			// skipped and Success is returned.
			var newName = value as string;
			if (newName != null)
			{
				// The new name is lowercased once here, and the query lowercases each stored name,
				// so the match ignores case on both sides.
				newName = newName.ToLower();
				var conflicts =
					await db.HolidayInputGroupTimeZones
					.Where(a => a.Id != record.Id && a.PartitionId == record.PartitionId && a.DeletedOn == null && a.Name.ToLower() == newName)
					.AnyAsync();

				if (conflicts)
					return new ValidationResult(Lang.Validation.NameInUse, new[] { nameof(HolidayInputGroupTimeZone.Name) });
			}

			return ValidationResult.Success;
		}
	}
}
