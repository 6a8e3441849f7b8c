/*
 * Serves HTTP endpoints for holidays in a multi-tenant access-control database: paged and single
 * lookups, lists of door, floor, user and I/O groups with any time zone already linked to a given
 * holiday, linking and unlinking those groups, editing, soft deletion and creation. Every action
 * opens the tenant database and the admin session through the base class. It then loads the
 * holiday, group or time zone through permission and soft-delete filters and stops with not-found
 * or a validation error when a lookup misses. Any admin activity is recorded on the same context
 * before SaveChangesAsync. Door and user assignment changes, deletion and creation are pushed to
 * connected locks through IDSRAccessPointLink, always after the save, while creation splits one
 * request into one holiday per partition that its groups belong to.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.WebAPI.Common;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Holidays;
using ProtectorNet.Holidays.DTO;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Common.DTOs;
using Microsoft.FeatureManagement.Mvc;

namespace ProtectorNet.WebServices.HolidaysService
{
	/// <summary>
	/// Requests must authenticate through one of the three listed schemes. Per-action attributes
	/// such as RequiresAccessToAnyPartition add their permission checks on top of this.
	/// </summary>
	[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
	public class HolidaysController : SydeRo
	{
		/// <summary>
		/// Supplies the preset initial dates returned by GetPresetIntialDates; no other action here
		/// uses it.
		/// </summary>
		private readonly IHolidayGenerator _holidayGenerator;
		/// <summary>
		/// Sends holiday changes to connected locks. Every call to it in this class comes after
		/// SaveChangesAsync, so only state that has been stored is sent.
		/// </summary>
		private readonly IDSRAccessPointLink _dsrAccessPointLink;
		/// <summary>
		/// The services for tenant configuration, database lookup, linking, activity logging and
		/// privilege caching go straight to the base class; only the holiday generator and the lock
		/// link are kept here.
		/// </summary>
		public HolidaysController(
			IHolidayGenerator holidayGenerator,
			IMultiTenantConfigurationManager multiTenantConfigurationManager,
			ITenantDatabaseLocator dbLocator,
			ILinkingManager linkingManager,
			IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache,
			IDSRAccessPointLink dsrAccessPointLink) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
		{
			_holidayGenerator = holidayGenerator;
			_dsrAccessPointLink = dsrAccessPointLink;
		}
		
		/// <summary>
		/// Carries no permission attribute, so any caller that passes the class-level
		/// authentication can read the presets, and the tenant database is never opened.
		/// </summary>
		[HttpGet("api/Holidays/Preset/GetInitialDates")]
		public async Task<IActionResult> GetPresetIntialDates()
		{
			// The generator's list is wrapped unchanged in a find response.
			var response = new GenericFindResponse<List<PresetInitialDates>>(_holidayGenerator.GetPresetInitialDates());
			return new OkObjectResult(response);	
		}
		
		/// <summary>
		/// Two routes share this action. The plain route leaves permission null, while the
		/// ByPrivilege route binds it from the path and passes it to FilterActorByPermission
		/// together with QueryHoliday.
		/// </summary>
		[RequiresAccessToAnyPartition(Permissions.View_Holidays)]
		[HttpGet("/api/Holidays")]
		[HttpGet("/api/Holidays/ByPrivilege/{permission}")]
		public async Task<ActionResult<GenericPagedResponse<Holiday>>> QueryHolidays([FromRoute]Permissions? permission, [FromQuery] GenericPagedPartitionRequest<Holiday> request, CancellationToken ct = default)
		{
			using var db = await GetDb();
			var session = await GetAdminSession();
			// Nothing runs yet: the permission, soft-delete and optional request filters are
			// composed so that the partition filter and paging below join the same database query.
			var query = db.Holidays.FilterActorByPermission(session, Permissions.View_Holidays, permission)
				.FilterSoftDeleted()
				.OptionalFilter(request.Filter);
				
			// Without a PartitionId the list covers every partition the earlier filters let
			// through.
			if (request.PartitionId.HasValue)
				query = query.Where(e => e.PartitionId == request.PartitionId.Value);
				
			// DefaultPagedResponse executes the query with the request's paging; "Name" ascending
			// is given as the default order.
			var response = await DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.Ascending, "Name"));
			return new OkObjectResult(response);
		}

		[RequiresAccessToAnyPartition(Permissions.View_Holidays)]
		[HttpGet("/api/Holidays/{id}")]
		[ProducesResponseType(200)]
		[ProducesResponseType(typeof(BaseResponse), 404)]
		public async Task<ActionResult<GenericFindResponse<Holiday>>> FindHoliday([FromRoute] int id, CancellationToken ct = default)
		{
			using var db = await GetDb();
			var session = await GetAdminSession();
			// The id match comes first and the permission and soft-delete filters follow, so a
			// holiday that exists but is filtered out gives the same 404 as one that does not
			// exist.
			var record = await db.Holidays
				.Where(a => a.Id == id)
				.FilterActorByPermission(session, Permissions.View_Holidays)
				.FilterSoftDeleted()
				.FirstOrDefaultAsync(ct);
				
			// ReturnNotFoundError names the route parameter "id". The modify actions instead
			// return a bare NotFoundObjectResult carrying the value.
			if (record == null)
				return ReturnNotFoundError("id", id);

			var result = new GenericFindResponse<Holiday>(record);
			return new OkObjectResult(result);
		}
		
		/// <summary>
		/// Lists every floor group in the holiday's partition and marks the ones linked to this
		/// holiday. The route is only served when the EliteAccess feature flag is enabled.
		/// </summary>
		[RequiresAccessToAnyPartition(Permissions.View_Holidays)]
		[HttpGet("/api/Holidays/{holidayId}/AvailableFloorHolidayGroups")]
		[ProducesResponseType(200)]
		[ProducesResponseType(typeof(BaseResponse), 404)]
		[FeatureGate(VendorFeatureFlags.Elevators)]
		public async Task<ActionResult<GetAvailableResponse>> QueryAvailableFloorHolidayGroups([FromRoute] int holidayId, CancellationToken ct = default)
		{
			using var db = await GetDb();
			var session = await GetAdminSession();

			// The holiday is loaded first because its PartitionId limits the group list and its Id
			// drives the time zone subquery below.
			var holiday = await db.Holidays.FilterActorByPermission(session, Permissions.View_Holidays)
				.FilterSoftDeleted()
				.Where(a => a.Id == holidayId)
				.OrderBy(a => a.Name)
				.FirstOrDefaultAsync(ct);

			if (holiday == null)
				return ReturnNotFoundError("holidayId", holidayId);

			// The group query is filtered with its own query permission plus QueryHoliday. For
			// each group the TimeZoneId subquery takes the time zone of this holiday's assignment,
			// or the type's default when there is none, so linked and unlinked groups come back in
			// one list. Example: groups A and B in partition 2, with only A linked under time zone
			// 5, return A with 5 and B with the default.
			var floorGroups = await db.HolidayFloorGroups
				.FilterActorByPermission(session, Permissions.View_Floor_Holiday_Groups, Permissions.View_Holidays)
				.FilterSoftDeleted()
				.Distinct()
				.Where(a => a.PartitionId == holiday.PartitionId)
				.OrderBy(a => a.Name)
				.Select(b => new AvailableGroupInfo()
				{
					Name = b.Name,
					Id = b.Id,
					PartitionId = b.PartitionId,
					TimeZoneId = b.HolidayFloorGroupAssignments.Where(a => a.HolidayId == holiday.Id && a.FloorGroupId == b.Id).Select(c => c.TimeZoneId).FirstOrDefault()
				}).ToListAsync(ct);

			var response = new GetAvailableResponse(floorGroups);
			return new OkObjectResult(response);
		}
		
		/// <summary>
		/// Follows the floor listing, but I/O groups carry separate input and output time zones
		/// plus the assignment's own Id. Each of these comes from its own subquery over the same
		/// holiday and group match. This route has no feature gate.
		/// </summary>
		[RequiresAccessToAnyPartition(Permissions.View_Holidays)]
		[HttpGet("/api/Holidays/{holidayId}/AvailableIOHolidayGroups")]
		[ProducesResponseType(200)]
		[ProducesResponseType(typeof(BaseResponse), 404)]
		public async Task<ActionResult<GetIOAvailableResponse>> QueryAvailableIOHolidayGroups([FromRoute] int holidayId, CancellationToken ct = default)
		{
			using var db = await GetDb();
			var session = await GetAdminSession();

			var holiday = await db.Holidays.FilterActorByPermission(session, Permissions.View_Holidays)
				.FilterSoftDeleted()
				.Where(a => a.Id == holidayId)
				.OrderBy(a => a.Name)
				.FirstOrDefaultAsync(ct);

			if (holiday == null)
				return ReturnNotFoundError("holidayId", holidayId);

			// Each of the three values falls back to its default when the group is unassigned. A
			// linked group that has only an output time zone therefore returns a default input id
			// beside a real AssignmentId.
			var deviceGroups = await db.HolidayDeviceGroups
				.FilterActorByPermission(session, Permissions.View_Device_Holiday_Groups, Permissions.View_Holidays)
				.FilterSoftDeleted()
				.Distinct()
				.Where(a => a.PartitionId == holiday.PartitionId)
				.OrderBy(a => a.Name)
				.Select(b => new AvailableIOGroupInfo()
				{
					Name = b.Name,
					Id = b.Id,
					PartitionId = b.PartitionId,
					AssignmentId = b.HolidayIOGroupAssignments.Where(a => a.HolidayId == holiday.Id && a.DeviceGroupId == b.Id).Select(c=>c.Id).FirstOrDefault(),
					InputTimeZoneId = b.HolidayIOGroupAssignments.Where(a => a.HolidayId == holiday.Id && a.DeviceGroupId == b.Id).Select(c=>c.InputTimeZoneId).FirstOrDefault(),
					OutputTimeZoneId = b.HolidayIOGroupAssignments.Where(a => a.HolidayId == holiday.Id && a.DeviceGroupId == b.Id).Select(c=>c.OutputTimeZoneId).FirstOrDefault()
				}).ToListAsync();

			var response = new GetIOAvailableResponse(deviceGroups);
			return new OkObjectResult(response);
		}

		/// <summary>
		/// Mirrors the floor listing for door groups and has no feature gate.
		/// </summary>
		[RequiresAccessToAnyPartition(Permissions.View_Holidays)]
		[HttpGet("/api/Holidays/{holidayId}/AvailableDoorHolidayGroups")]
		[ProducesResponseType(200)]
		[ProducesResponseType(typeof(BaseResponse), 404)]
		public async Task<ActionResult<GetAvailableResponse>> QueryAvailableDoorHolidayGroups([FromRoute] int holidayId, CancellationToken ct = default)
		{
			using var db = await GetDb();
			var session = await GetAdminSession();

			var holiday = await db.Holidays.FilterActorByPermission(session, Permissions.View_Holidays)
				.FilterSoftDeleted()
				.Where(a => a.Id == holidayId)
				.OrderBy(a => a.Name)
				.FirstOrDefaultAsync(ct);

			if (holiday == null)
				return ReturnNotFoundError("holidayId", holidayId);

			var doorGroups = await db.HolidayDoorGroups
				.FilterActorByPermission(session, Permissions.View_Door_Holiday_Groups, Permissions.View_Holidays)
				.FilterSoftDeleted()
				.Distinct()
				.Where(a => a.PartitionId == holiday.PartitionId)
				.OrderBy(a => a.Name)
				.Select(b => new AvailableGroupInfo()
				{
					Name = b.Name,
					Id = b.Id,
					PartitionId = b.PartitionId,
					TimeZoneId = b.HolidayDoorGroupAssignments.Where(a => a.HolidayId == holiday.Id && a.DoorGroupId == b.Id).Select(c => c.TimeZoneId).FirstOrDefault()
				}).ToListAsync();

			var response = new GetAvailableResponse(doorGroups);
			return new OkObjectResult(response);
		}

		/// <summary>
		/// Same listing for user groups, whose assignments are reached through HolidayAssignments.
		/// </summary>
		[RequiresAccessToAnyPartition(Permissions.View_Holidays)]
		[HttpGet("/api/Holidays/{holidayId}/AvailableUserHolidayGroups")]
		[ProducesResponseType(200)]
		[ProducesResponseType(typeof(BaseResponse), 404)]
		public async Task<ActionResult<GetAvailableResponse>> Get([FromRoute] int holidayId, CancellationToken ct = default)
		{
			using var db = await GetDb();
			var session = await GetAdminSession();

			var holiday = await db.Holidays.FilterActorByPermission(session, Permissions.View_Holidays)
				.FilterSoftDeleted()
				.Where(a => a.Id == holidayId)
				.OrderBy(a => a.Name)
				.FirstOrDefaultAsync(ct);

			if (holiday == null)
				return ReturnNotFoundError("holidayId", holidayId);

			var userGroups = await db.HolidayUserGroups
				.FilterActorByPermission(session, Permissions.View_User_Holiday_Groups, Permissions.View_Holidays)
				.FilterSoftDeleted()
				.Distinct()
				.Where(a => a.PartitionId == holiday.PartitionId)
				.OrderBy(a => a.Name)
				.Select(b => new AvailableGroupInfo()
				{
					Name = b.Name,
					Id = b.Id,
					PartitionId = b.PartitionId,
					TimeZoneId = b.HolidayAssignments.Where(a => a.HolidayId == holiday.Id && a.UserGroupId == b.Id).Select(c => c.TimeZoneId).FirstOrDefault()
				}).ToListAsync();

			var response = new GetAvailableResponse(userGroups);
			return new OkObjectResult(response);
		}
		
		/// <summary>
		/// Creates or replaces the link between one holiday and one floor group. The holiday must
		/// pass ModifyHoliday, and the group and time zone each pass their own query permission
		/// together with ModifyHoliday. Unlike the door and user variants, nothing is sent to the
		/// locks afterwards.
		/// </summary>
		[RequiresAccessToAnyPartition(Permissions.Edit_Holidays)]
		[HttpPut("/api/Holidays/{holidayId}/UpdateFloorAssignment/{groupId}/{timeZoneId}")]
		[FeatureGate(VendorFeatureFlags.Elevators)]
		public async Task<ActionResult<GenericUpdateResponse>> UpdateFloorAssignment(
			[FromRoute] int holidayId, [FromRoute] int groupId, [FromRoute] int timeZoneId)
		{
			using var db = await GetDb();
			var session = await GetAdminSession();

			var holiday = await db.Holidays.FilterActorByPermission(session, Permissions.Edit_Holidays)
				.FilterSoftDeleted()
				.Where(a => a.Id == holidayId)
				.FirstOrDefaultAsync();
			if (holiday==null)
				return new NotFoundObjectResult(holidayId);

			var group = await db.HolidayFloorGroups
				.FilterActorByPermission(session, Permissions.View_Floor_Holiday_Groups, Permissions.Edit_Holidays)
				.FilterSoftDeleted()
				.Where(a => a.Id == groupId)
				.FirstOrDefaultAsync();
			if (group == null)
				return new NotFoundObjectResult(groupId);

			var tz = await db.HolidayFloorGroupTimeZones
				.FilterActorByPermission(session, Permissions.View_Floor_Holiday_TimeZones, Permissions.Edit_Holidays)
				.FilterSoftDeleted()
				.Where(a => a.Id == timeZoneId)
				.FirstOrDefaultAsync();
			if (tz == null)
				return new NotFoundObjectResult(timeZoneId);

			// TimeZone is included so its current name can be logged as the old value before it is
			// replaced.
			var existingAssignment = await db.HolidayFloorGroupAssignments
				.Include(e=>e.TimeZone)
				.Where(a => a.HolidayId == holiday.Id && a.FloorGroupId == group.Id)
				.FirstOrDefaultAsync();
			
			// Stays empty when a new link is created, so the activity records an empty old value
			// next to the new time zone name.
			var oldTZ = string.Empty;
			if (existingAssignment != null)
			{
				oldTZ = existingAssignment.TimeZone.Name;
				// Setting the navigation lets the change tracker update the assignment's time zone
				// key on save.
				existingAssignment.TimeZone = tz;
			}
			else
				db.HolidayFloorGroupAssignments.Add(new HolidayFloorGroupAssignment(holiday, tz, group));

			// Logged on every call, even when the same time zone is assigned again.
			_adminActivityFactory.Create(db, holiday, ActivityType.ModifiedChildWithTZ, group, oldTZ, tz.Name);
			// The count of written rows is returned as Changes.
			var changeCount = await db.SaveChangesAsync();
			return new OkObjectResult(new GenericUpdateResponse { Changes = changeCount, Id = holidayId });
		}

		
		/// <summary>
		/// A time zone id of zero or less means that side gets no time zone. For example
		/// .../UpdateIOAssignment/3/5/0/9 links group 5 to holiday 3 with no input time zone and
		/// output time zone 9.
		/// </summary>
		[RequiresAccessToAnyPartition(Permissions.Edit_Holidays)]
		[HttpPut("/api/Holidays/{holidayId}/UpdateIOAssignment/{groupId}/{inputTimeZoneId}/{outputTimeZoneId}")]
		public async Task<ActionResult<GenericUpdateResponse>> UpdateIOAssignment(
			[FromRoute] int holidayId, [FromRoute] int groupId, [FromRoute] int inputTimeZoneId,
			[FromRoute] int outputTimeZoneId)
		{
			using var db = await GetDb();
			var session = await GetAdminSession();

			var holiday = await db.Holidays.FilterActorByPermission(session, Permissions.Edit_Holidays)
				.FilterSoftDeleted()
				.Where(a => a.Id == holidayId)
				.FirstOrDefaultAsync();
			if (holiday==null)
				return new NotFoundObjectResult(holidayId);

			var group = await db.HolidayDeviceGroups
				.FilterActorByPermission(session, Permissions.View_Device_Holiday_Groups, Permissions.Edit_Holidays)
				.FilterSoftDeleted()
				.Where(a => a.Id == groupId)
				.FirstOrDefaultAsync();
			if (group == null)
				return new NotFoundObjectResult(groupId);

			// Only a positive id is looked up. A positive id that is not found returns 404 with
			// that id, while zero leaves itz null.
			HolidayInputGroupTimeZone? itz = null;
			if (inputTimeZoneId > 0)
			{
				itz = await db.HolidayInputGroupTimeZones
					.FilterActorByPermission(session, Permissions.View_Input_Holiday_TimeZones, Permissions.Edit_Holidays)
					.FilterSoftDeleted()
					.Where(a => a.Id == inputTimeZoneId)
					.FirstOrDefaultAsync();
				if (itz == null)
					return new NotFoundObjectResult(inputTimeZoneId);
			}

			HolidayOutputGroupTimeZone? otz = null;
			if (outputTimeZoneId > 0)
			{
				otz = await db.HolidayOutputGroupTimeZones
					.FilterActorByPermission(session, Permissions.View_Output_Holiday_TimeZones, Permissions.Edit_Holidays)
					.FilterSoftDeleted()
					.Where(a => a.Id == outputTimeZoneId)
					.FirstOrDefaultAsync();
				if (otz == null)
					return new NotFoundObjectResult(outputTimeZoneId);
			}

			// Both time zones are included so their current names can be logged; either side may
			// be absent.
			var existingAssignment = await db.HolidayIOGroupAssignments
				.Include(e=>e.OutputTimeZone)
				.Include(e=>e.InputTimeZone)
				.Where(a => a.HolidayId == holiday.Id && a.DeviceGroupId == group.Id)
				.FirstOrDefaultAsync();
			
			// Both old names start empty, and become null through ?. when an existing assignment
			// lacks that side.
			var oldOTZ = string.Empty;
			var oldITZ = string.Empty;
			if (existingAssignment != null)
			{
				oldOTZ = existingAssignment.OutputTimeZone?.Name;
				oldITZ = existingAssignment.InputTimeZone?.Name;
				// Foreign keys are written directly, so a null id clears that side of the existing
				// link.
				existingAssignment.InputTimeZoneId = itz?.Id;
				existingAssignment.OutputTimeZoneId = otz?.Id;
			}
			else
				db.HolidayIOGroupAssignments.Add(new HolidayIOGroupAssignment(holiday, itz, otz, group));

			// Two activities are written on every call, one for the input side and one for the
			// output side, even if only one of them changed.
			_adminActivityFactory.Create(db, holiday, ActivityType.ModifiedChildWithTZ, group, oldITZ, itz?.Name);
			_adminActivityFactory.Create(db, holiday, ActivityType.ModifiedChildWithTZ, group, oldOTZ, otz?.Name);
			
			// No lock sync follows for I/O assignments.
			var changeCount = await db.SaveChangesAsync();
			return new OkObjectResult(new GenericUpdateResponse { Changes = changeCount, Id = holidayId });
		}

		/// <summary>
		/// Removes the I/O link. When none exists nothing is removed or logged, SaveChangesAsync
		/// reports zero changes, and the response is still 200.
		/// </summary>
		[RequiresAccessToAnyPartition(Permissions.Edit_Holidays)]
		[HttpPut("/api/Holidays/{holidayId}/RemoveIOAssignment/{groupId}")]
		public async Task<ActionResult<GenericUpdateResponse>> Put(
			[FromRoute] int holidayId, [FromRoute] int groupId)
		{
			using var db = await GetDb();
			var session = await GetAdminSession();

			var holiday = await db.Holidays.FilterActorByPermission(session, Permissions.Edit_Holidays)
				.FilterSoftDeleted()
				.Where(a => a.Id == holidayId)
				.FirstOrDefaultAsync();
			if (holiday==null)
				return new NotFoundObjectResult(holidayId);

			var group = await db.HolidayDeviceGroups
				.FilterActorByPermission(session, Permissions.View_Device_Holiday_Groups, Permissions.Edit_Holidays)
				.FilterSoftDeleted()
				.Where( a => a.Id == groupId)
				.FirstOrDefaultAsync();
			if (group == null)
				return new NotFoundObjectResult(groupId);

			var existingAssignment = await db.HolidayIOGroupAssignments
				.Where(a => a.HolidayId == holiday.Id && a.DeviceGroupId == group.Id)
				.FirstOrDefaultAsync();
			
			if (existingAssignment != null)
			{
				db.HolidayIOGroupAssignments.Remove(existingAssignment);
				_adminActivityFactory.Create(db, holiday, ActivityType.RemovedChildFromTarget, group);
			}
			
			var changeCount = await db.SaveChangesAsync();
			return new OkObjectResult(new GenericUpdateResponse { Changes = changeCount, Id = holidayId });
		}
		
		/// <summary>
		/// Same flow as the floor update, but for door groups, with a lock sync after the save.
		/// </summary>
		[RequiresAccessToAnyPartition(Permissions.Edit_Holidays)]
		[HttpPut("/api/Holidays/{holidayId}/UpdateDoorAssignment/{groupId}/{timeZoneId}")]
		public async Task<ActionResult<GenericUpdateResponse>> UpdateDoorHolidayAssignment(
			[FromRoute] int holidayId, [FromRoute] int groupId, [FromRoute] int timeZoneId)
		{
			using var db = await GetDb();
			var session = await GetAdminSession();

			var holiday = await db.Holidays.FilterActorByPermission(session, Permissions.Edit_Holidays)
				.FilterSoftDeleted()
				.Where(a => a.Id == holidayId)
				.FirstOrDefaultAsync();
			if (holiday==null)
				return new NotFoundObjectResult(holidayId);

			var group = await db.HolidayDoorGroups
				.FilterActorByPermission(session, Permissions.View_Door_Holiday_Groups, Permissions.Edit_Holidays)
				.FilterSoftDeleted()
				.Where(a => a.Id == groupId)
				.FirstOrDefaultAsync();
			if (group == null)
				return new NotFoundObjectResult(groupId);

			var tz = await db.HolidayDoorGroupTimeZones
				.FilterActorByPermission(session, Permissions.View_Door_Holiday_TimeZones, Permissions.Edit_Holidays)
				.FilterSoftDeleted()
				.Where(a => a.Id == timeZoneId)
				.FirstOrDefaultAsync();
			if (tz == null)
				return new NotFoundObjectResult(timeZoneId);

			var existingAssignment = await db.HolidayDoorGroupAssignments
				.Include(e=>e.TimeZone)
				.Where(a => a.HolidayId == holiday.Id && a.DoorGroupId == group.Id)
				.FirstOrDefaultAsync();
			
			var oldTZ = string.Empty;
			if (existingAssignment != null)
			{
				oldTZ = existingAssignment.TimeZone.Name;
				existingAssignment.TimeZone = tz;
			}
			else
				db.HolidayDoorGroupAssignments.Add(new HolidayDoorGroupAssignment(holiday, tz, group));

			_adminActivityFactory.Create(db, holiday, ActivityType.ModifiedChildWithTZ, group, oldTZ, tz.Name);
			var changeCount = await db.SaveChangesAsync();
			// The last argument is false after every assignment update and true after every
			// removal in this class.
			await _dsrAccessPointLink.AddOrModifyHoliday(session.TenantId, holiday, false);
			return new OkObjectResult(new GenericUpdateResponse { Changes = changeCount, Id = holidayId });
		}

		/// <summary>
		/// Removes the floor link; an absent link gives a 200 response with zero changes. No lock
		/// sync follows.
		/// </summary>
		[RequiresAccessToAnyPartition(Permissions.Edit_Holidays)]
		[HttpPut("/api/Holidays/{holidayId}/RemoveFloorAssignment/{groupId}")]
		[FeatureGate(VendorFeatureFlags.Elevators)]
		public async Task<ActionResult<GenericUpdateResponse>> RemoveFloorAssignment(
			[FromRoute] int holidayId, [FromRoute] int groupId)
		{
			using var db = await GetDb();
			var session = await GetAdminSession();

			var holiday = await db.Holidays.FilterActorByPermission(session, Permissions.Edit_Holidays)
				.FilterSoftDeleted()
				.Where(a => a.Id == holidayId)
				.FirstOrDefaultAsync();
			if (holiday==null)
				return new NotFoundObjectResult(holidayId);

			var group = await db.HolidayFloorGroups
				.FilterActorByPermission(session, Permissions.View_Floor_Holiday_Groups, Permissions.Edit_Holidays)
				.FilterSoftDeleted()
				.Where( a => a.Id == groupId)
				.FirstOrDefaultAsync();
			if (group == null)
				return new NotFoundObjectResult(groupId);

			var existingAssignment = await db.HolidayFloorGroupAssignments
				.Where(a => a.HolidayId == holiday.Id && a.FloorGroupId == group.Id)
				.FirstOrDefaultAsync();
			
			if (existingAssignment != null)
			{
				db.HolidayFloorGroupAssignments.Remove(existingAssignment);
				_adminActivityFactory.Create(db, holiday, ActivityType.RemovedChildFromTarget, group);
			}
				
			var changeCount = await db.SaveChangesAsync();
			return new OkObjectResult(new GenericUpdateResponse { Changes = changeCount, Id = holidayId });
		}

		/// <summary>
		/// Removes the door link. The lock link is called even when no assignment existed and
		/// nothing was removed.
		/// </summary>
		[RequiresAccessToAnyPartition(Permissions.Edit_Holidays)]
		[HttpPut("/api/Holidays/{holidayId}/RemoveDoorAssignment/{groupId}")]
		public async Task<ActionResult<GenericUpdateResponse>> RemoveDoorAssignment(
			[FromRoute] int holidayId, [FromRoute] int groupId)
		{
			using var db = await GetDb();
			var session = await GetAdminSession();

			var holiday = await db.Holidays.FilterActorByPermission(session, Permissions.Edit_Holidays)
				.FilterSoftDeleted()
				.Where(a => a.Id == holidayId)
				.FirstOrDefaultAsync();
			if (holiday==null)
				return new NotFoundObjectResult(holidayId);

			var group = await db.HolidayDoorGroups
				.FilterActorByPermission(session, Permissions.View_Door_Holiday_Groups, Permissions.Edit_Holidays)
				.FilterSoftDeleted()
				.Where( a => a.Id == groupId)
				.FirstOrDefaultAsync();
			if (group == null)
				return new NotFoundObjectResult(groupId);

			var existingAssignment = await db.HolidayDoorGroupAssignments
				.Where(a => a.HolidayId == holiday.Id && a.DoorGroupId == group.Id)
				.FirstOrDefaultAsync();
			
			if (existingAssignment != null)
			{
				db.HolidayDoorGroupAssignments.Remove(existingAssignment);
				_adminActivityFactory.Create(db, holiday, ActivityType.RemovedChildFromTarget, group);
			}
				
			var changeCount = await db.SaveChangesAsync();
			await _dsrAccessPointLink.AddOrModifyHoliday(session.TenantId, holiday, true);
			return new OkObjectResult(new GenericUpdateResponse { Changes = changeCount, Id = holidayId });
		}

		/// <summary>
		/// Same flow as the door update, but for user groups and their own time zone set.
		/// </summary>
		[RequiresAccessToAnyPartition(Permissions.Edit_Holidays)]
		[HttpPut("/api/Holidays/{holidayId}/UpdateUserAssignment/{groupId}/{timeZoneId}")]
		public async Task<ActionResult<GenericUpdateResponse>> UpdateUserAssignment(
			[FromRoute] int holidayId, [FromRoute] int groupId, [FromRoute] int timeZoneId)
		{
			using var db = await GetDb();
			var session = await GetAdminSession();

			var holiday = await db.Holidays.FilterActorByPermission(session, Permissions.Edit_Holidays)
				.FilterSoftDeleted()
				.Where(a => a.Id == holidayId)
				.FirstOrDefaultAsync();
			if (holiday==null)
				return new NotFoundObjectResult(holidayId);

			var group = await db.HolidayUserGroups
				.FilterActorByPermission(session, Permissions.View_User_Holiday_Groups, Permissions.Edit_Holidays)
				.FilterSoftDeleted()
				.Where(a => a.Id == groupId)
				.FirstOrDefaultAsync();
			if (group == null)
				return new NotFoundObjectResult(groupId);

			var tz = await db.HolidayUserGroupTimeZones
				.FilterActorByPermission(session, Permissions.View_User_Holiday_TimeZones, Permissions.Edit_Holidays)
				.FilterSoftDeleted()
				.Where(a => a.Id == timeZoneId)
				.FirstOrDefaultAsync();
			if (tz == null)
				return new NotFoundObjectResult(timeZoneId);

			var existingAssignment = await db.HolidayUserGroupAssignments
				.Include(e=>e.TimeZone)
				.Where(a => a.HolidayId == holiday.Id && a.UserGroupId == group.Id)
				.FirstOrDefaultAsync();
			
			var oldTZ = string.Empty;
			if (existingAssignment != null)
			{
				// If the loaded assignment has no TimeZone, the old name logged is null.
				oldTZ = existingAssignment.TimeZone?.Name;
				existingAssignment.TimeZone = tz;
			}
			else
				db.HolidayUserGroupAssignments.Add(new HolidayUserGroupAssignment(holiday, tz, group));

			_adminActivityFactory.Create(db, holiday, ActivityType.ModifiedChildWithTZ, group, oldTZ, tz.Name);
			var changeCount = await db.SaveChangesAsync();
			await _dsrAccessPointLink.AddOrModifyHoliday(session.TenantId, holiday, false);
			return new OkObjectResult(new GenericUpdateResponse { Changes = changeCount, Id = holidayId });
		}

		/// <summary>
		/// Removes the user link. As with doors, the lock link is called whether or not anything
		/// was removed.
		/// </summary>
		[RequiresAccessToAnyPartition(Permissions.Edit_Holidays)]
		[HttpPut("/api/Holidays/{holidayId}/RemoveUserAssignment/{groupId}")]
		public async Task<ActionResult<GenericUpdateResponse>> RemoveUserAssignment(
			[FromRoute] int holidayId, [FromRoute] int groupId)
		{
			using var db = await GetDb();
			var session = await GetAdminSession();

			var holiday = await db.Holidays.FilterActorByPermission(session, Permissions.Edit_Holidays)
				.FilterSoftDeleted()
				.Where(a => a.Id == holidayId)
				.FirstOrDefaultAsync();
			if (holiday==null)
				return new NotFoundObjectResult(holidayId);

			var group = await db.HolidayUserGroups
				.FilterActorByPermission(session, Permissions.View_User_Holiday_Groups, Permissions.Edit_Holidays)
				.FilterSoftDeleted()
				.Where( a => a.Id == groupId)
				.FirstOrDefaultAsync();
			if (group == null)
				return new NotFoundObjectResult(groupId);

			var existingAssignment = await db.HolidayUserGroupAssignments
				.Where(a => a.HolidayId == holiday.Id && a.UserGroupId == group.Id)
				.FirstOrDefaultAsync();
			
			if (existingAssignment != null)
			{
				db.HolidayUserGroupAssignments.Remove(existingAssignment);
				_adminActivityFactory.Create(db, holiday, ActivityType.RemovedChildFromTarget, group);
			}
				
			var changeCount = await db.SaveChangesAsync();
			await _dsrAccessPointLink.AddOrModifyHoliday(session.TenantId, holiday, true);
			return new OkObjectResult(new GenericUpdateResponse { Changes = changeCount, Id = holidayId });
		}
		
		/// <summary>
		/// Edits a holiday from a list of named property values.
		/// </summary>
		[RequiresAccessToAnyPartition(Permissions.Edit_Holidays)]
		[HttpPut("/api/Holidays/{id}")]
		public async Task<ActionResult<GenericUpdateResponse>> Put([FromRoute] int id, [FromBody] GenericUpdateRequest request)
		{
			using var db = await GetDb();
			var session = await GetAdminSession();

			var result = await db.Holidays.FilterActorByPermission(session, Permissions.Edit_Holidays)
				.FilterSoftDeleted()
				.Where(a => a.Id == id)
				.FirstOrDefaultAsync();
			if (result==null)
				return new NotFoundObjectResult(id);

			// ModelBinder writes the supplied values into the tracked entity. Nothing is stored
			// until SaveChangesAsync, so an early return below leaves the database unchanged once
			// the context is disposed.
			await ModelBinder.ModelBinder.Bind<Holiday, MainDatabaseContext>(result, request.Properties, null);

			// The duplicate check runs only when InitialDate is among the supplied properties. It
			// compares calendar dates only, within the same partition, among rows whose DeletedOn
			// is null, and skips this holiday itself. Example: moving holiday 4 to a date already
			// held by holiday 9 in its partition fails, while keeping holiday 4 on its own date
			// passes.
			if (request.Properties.Where(a => a.Name == "InitialDate").Any())
			{
				var testForDuplicates = await db.Holidays
					.Where(a => a.PartitionId == result.PartitionId
					            && a.InitialDate.Date == result.InitialDate.Date
					            && a.DeletedOn == null
					            && a.Id != result.Id)
					.AnyAsync();

				if (testForDuplicates)
				{
					var ret = await ReturnValidationError(request, new ValidationResult[]
					{
						new ValidationResult(string.Format(Validation.HolidayDuplicate, result.InitialDate.ToString("yyyy-MM-dd")), new[] {"InitialDate"})
					});
					return ret;
				}
			}

			// The Modify activity is only created when changes.CurrentValues lists at least one
			// property for this holiday.
			var changes = this.FindChanges<Holiday, int>(db, result.Id, c => c.Entity.Id);
			if (changes.CurrentValues.Properties.Count > 0)
				_adminActivityFactory.Create(db, result, ActivityType.Modified);
			// Validate checks the bound entity. On failure the LastValidationResults it left are
			// returned, and the pending activity is dropped with the context.
			if (Validate(result))
			{
				var changeCount = await db.SaveChangesAsync();
				return new OkObjectResult(new GenericUpdateResponse {Changes = changeCount, Id = id});
			}
			else
			{
				return await ReturnValidationError(request, LastValidationResults.ToArray());
			}
		}
		
		/// <summary>
		/// Soft delete: the holiday is found through DeleteHoliday and marked by DoSoftDelete. The
		/// context's Remove is never called.
		/// </summary>
		[RequiresAccessToAnyPartition(Permissions.Delete_Holidays)]
		[HttpDelete("/api/Holidays/{id}")]
		public async Task<ActionResult<GenericDeleteResponse>> Delete([FromRoute] int id)
		{
			using var db = await GetDb();
			var session = await GetAdminSession();

			var result = await db.Holidays.FilterActorByPermission(session, Permissions.Delete_Holidays)
				.Where(a => a.Id == id)
				.FilterSoftDeleted()
				.FirstOrDefaultAsync();
			if (result==null)
				return new NotFoundObjectResult(id);

			result.DoSoftDelete();
			_adminActivityFactory.Create(db, result, ActivityType.Deleted);
			await db.SaveChangesAsync();
			// The lock link receives the tenant, partition and holiday id rather than the entity.
			await _dsrAccessPointLink.DeleteHoliday(session.TenantId, result.PartitionId, result.Id);
			return new OkObjectResult(new GenericDeleteResponse());
		}

		/// <summary>
		/// Creates one holiday for each partition that contains a requested group, with that
		/// partition's assignments attached.
		/// </summary>
		[RequiresAccessToAnyPartition(Permissions.Add_Holidays)]
		[HttpPost("/api/Holidays")]
		[ProducesResponseType(200)]
		[ProducesResponseType(typeof(BaseResponse), 400)]
		public async Task<ActionResult<GenericAddResponse>> Post([FromBody] AddHoliday request)
		{
			using var db = await GetDb();
			var session = await GetAdminSession();
			// Model-state errors are returned before any group lookups run.
			if (!ValidateModelState(out var ret))
			{
				return ret;
			}

			// Holidays are keyed by partition id. The first group found in a partition creates
			// that partition's Holiday from the request fields, and later groups in the same
			// partition attach to it. Example: door groups in partitions 1 and 2 plus a user group
			// in partition 1 produce two holidays, the one for partition 1 holding two
			// assignments.
			var holidayDictionary = new Dictionary<int, Holiday>();

			// As in the I/O update route, time zone ids of zero or less leave that side null, and
			// a positive id that is not found rejects the request.
			foreach (var iohgIInfo in request.IOGroups)
			{
				var hig = await db.HolidayDeviceGroups.FilterActorByPermission(session, Permissions.View_Device_Holiday_Groups, Permissions.Add_Holidays)
					.FilterSoftDeleted()
					.Where(a => a.Id == iohgIInfo.Id)
					.FirstOrDefaultAsync();

				// Any failed lookup returns a validation error before anything is added to the
				// context.
				if (hig == null)
				{
					return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.NoIOHolidayGroupFound, iohgIInfo.Id)));
				}

				HolidayInputGroupTimeZone? itz = null;
				if (iohgIInfo.InputTimeZoneId > 0)
				{
					itz = await db.HolidayInputGroupTimeZones
						.FilterActorByPermission(session, Permissions.View_Input_Holiday_TimeZones, Permissions.Add_Holidays)
						.FilterSoftDeleted()
						.Where(a => a.Id == iohgIInfo.InputTimeZoneId)
						.FirstOrDefaultAsync();

					if (itz == null)
					{
						return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.NoHolidayInputTimeZoneFound, iohgIInfo.InputTimeZoneId)));
					}
				}

				HolidayOutputGroupTimeZone? otz = null;
				if (iohgIInfo.OutputTimeZoneId > 0)
				{
					otz = await db.HolidayOutputGroupTimeZones
						.FilterActorByPermission(session, Permissions.View_Output_Holiday_TimeZones, Permissions.Add_Holidays)
						.FilterSoftDeleted()
						.Where(a => a.Id == iohgIInfo.OutputTimeZoneId)
						.FirstOrDefaultAsync();

					if (otz == null)
					{
						return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.NoHolidayOutputTimeZoneFound, iohgIInfo.OutputTimeZoneId)));
					}
				}

				if (!holidayDictionary.Keys.Contains(hig.PartitionId))
					holidayDictionary.Add(hig.PartitionId, new Holiday(request.Name, request.InitialDate!.Value, request.WillReoccur, 0, request.Description) { PartitionId = hig.PartitionId });

				holidayDictionary[hig.PartitionId].HolidayIOGroups.Add(new HolidayIOGroupAssignment(holidayDictionary[hig.PartitionId], itz!, otz!, hig));
			}

			// Door groups require a time zone; there is no zero-means-none branch here or for
			// floor and user groups.
			foreach (var dhgInfo in request.DoorGroups)
			{
				var hdg = await db.HolidayDoorGroups.FilterActorByPermission(session, Permissions.View_Door_Holiday_Groups, Permissions.Add_Holidays)
					.FilterSoftDeleted()
					.Where(a => a.Id == dhgInfo.Id)
					.FirstOrDefaultAsync();

				if (hdg == null)
				{
					return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.NoDoorHolidayGroupFound, dhgInfo.Id)));
				}

				var tz = await db.HolidayDoorGroupTimeZones
					.FilterActorByPermission(session, Permissions.View_Door_Holiday_TimeZones, Permissions.Add_Holidays)
					.FilterSoftDeleted()
					.Where(a => a.Id == dhgInfo.TimeZoneId)
					.FirstOrDefaultAsync();

				if (tz == null)
				{
					return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.NoDoorHolidayTimeZoneFound, dhgInfo.TimeZoneId)));
				}

				if (!holidayDictionary.Keys.Contains(hdg.PartitionId))
					holidayDictionary.Add(hdg.PartitionId, new Holiday(request.Name, request.InitialDate!.Value, request.WillReoccur, 0, request.Description) { PartitionId = hdg.PartitionId });

				holidayDictionary[hdg.PartitionId].HolidayDoorGroups.Add(new HolidayDoorGroupAssignment(holidayDictionary[hdg.PartitionId], tz, hdg));
			}
			
			// Floor groups are collected the same way. This action has no feature gate, unlike the
			// floor assignment routes.
			foreach (var fhgInfo in request.FloorGroups)
			{
				var hdg = await db.HolidayFloorGroups.FilterActorByPermission(session, Permissions.View_Floor_Holiday_Groups, Permissions.Add_Holidays)
					.FilterSoftDeleted()
					.Where(a => a.Id == fhgInfo.Id)
					.FirstOrDefaultAsync();

				if (hdg == null)
				{
					return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.NoFloorHolidayGroupFound, fhgInfo.Id)));
				}

				var tz = await db.HolidayFloorGroupTimeZones
					.FilterActorByPermission(session, Permissions.View_Floor_Holiday_TimeZones, Permissions.Add_Holidays)
					.FilterSoftDeleted()
					.Where(a => a.Id == fhgInfo.TimeZoneId)
					.FirstOrDefaultAsync();

				if (tz == null)
				{
					return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.NoFloorHolidayTimeZoneFound, fhgInfo.TimeZoneId)));
				}

				if (!holidayDictionary.Keys.Contains(hdg.PartitionId))
					holidayDictionary.Add(hdg.PartitionId, new Holiday(request.Name, request.InitialDate!.Value, request.WillReoccur, 0, request.Description) { PartitionId = hdg.PartitionId });

				holidayDictionary[hdg.PartitionId].HolidayFloorGroups.Add(new HolidayFloorGroupAssignment(holidayDictionary[hdg.PartitionId], tz, hdg));
			}
			
			foreach (var uhgInfo in request.UserGroups)
			{
				var hug = await db.HolidayUserGroups.FilterActorByPermission(session, Permissions.View_User_Holiday_Groups, Permissions.Add_Holidays)
					.FilterSoftDeleted()
					.Where(a => a.Id == uhgInfo.Id)
					.FirstOrDefaultAsync();

				if (hug == null)
				{
					return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.NoUserHolidayGroupFound, uhgInfo.Id), Array.Empty<string>()));
				}

				var tz = await db.HolidayUserGroupTimeZones
					.FilterActorByPermission(session, Permissions.View_User_Holiday_TimeZones, Permissions.Add_Holidays)
					.FilterSoftDeleted()
					.Where(a => a.Id == uhgInfo.TimeZoneId)
					.FirstOrDefaultAsync();

				if (tz == null)
				{
					return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.NoUserHolidayTimeZoneFound, uhgInfo.TimeZoneId), Array.Empty<string>()));
				}

				if (!holidayDictionary.Keys.Contains(hug.PartitionId))
					holidayDictionary.Add(hug.PartitionId, new Holiday(request.Name, request.InitialDate!.Value, request.WillReoccur, 0, request.Description){PartitionId = hug.PartitionId});

				holidayDictionary[hug.PartitionId].HolidayUserGroups.Add(new HolidayUserGroupAssignment(holidayDictionary[hug.PartitionId], tz, hug));
			}


			// A request without any groups leaves no partition to create a holiday in, so it is
			// refused.
			if (holidayDictionary.Count == 0)
			{
				return await ReturnValidationError(request, new ValidationResult(Validation.PartitionRequired)); 
			}

			// Each partition must pass FilterPartitionByPermission with CreateHoliday. One missing
			// partition or duplicate rejects the whole request, even after earlier holidays were
			// added to the context, because nothing is saved until after this loop.
			foreach (var holiday in holidayDictionary.Values)
			{
				var partition = await db.Partitions.FilterPartitionByPermission(session, Permissions.Add_Holidays)
					.FilterSoftDeleted()
					.Where(e => e.Id == holiday.PartitionId)
					.FirstOrDefaultAsync();

				if (partition == null)
				{
					return await ReturnValidationError(request, new ValidationResult(Validation.PartitionNotFound)); 
				}
				else
				{
					// As in the edit route, this compares only the date parts of the InitialDate
					// values.
					var testForDuplicates = await db.Holidays
						.Where(a => a.PartitionId == holiday.PartitionId && a.InitialDate.Date == holiday.InitialDate.Date && a.DeletedOn == null)
						.AnyAsync();

					if (testForDuplicates)
					{
						return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.HolidayDuplicate, holiday.InitialDate.ToString("yyyy-MM-dd")), new[] { "InitialDate" }));
					}

					// PresetHolidayType is copied only when the request supplies one.
					if (request.PresetHolidayType.HasValue)
						holiday.PresetHolidayType = request.PresetHolidayType;

					db.Holidays.Add(holiday);
					_adminActivityFactory.Create(db, holiday, ActivityType.Added);
				}
			}

			// A single save stores all holidays, assignments and activities together.
			await db.SaveChangesAsync();

			foreach (var holiday in holidayDictionary.Values)
			{
				// Runs after the save, so each holiday passed to InclusivePartitionAdd is already
				// stored. The call also receives the privilege cache and CreateHoliday.
				await db.InclusivePartitionAdd(session, _privilegeCache, Permissions.Add_Holidays, holiday.PartitionId, holiday);
			}

			foreach (var holiday in holidayDictionary.Values)
			{
				// The lock sync comes last, once per created holiday.
				await _dsrAccessPointLink.AddOrModifyHoliday(session.TenantId, holiday, false);
			}

			// The add response carries no id, since one request can create several holidays.
			return new OkObjectResult(new GenericAddResponse { });
		}
	}
}
