/*
 * Reports which schedule governs a door at a moment, trying a one-time run, then a holiday
 * schedule, then the regular time zone, and returning the first one that matches. The door is
 * found through its site and panel, skipping soft-deleted rows and doors the caller may not view,
 * and the requested instant is converted into the site's local time. Standard doors check one-time
 * runs, door holiday groups and the door's own time zone. Relay and monitored doors first check
 * their output or input configuration, then I/O holiday groups, then that item's time zone. A
 * missing configuration or time zone ends in a validation error, not an empty result.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using ProtectorNet.Config.Abstract;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.Controllers.Gen1.Abstract;
using Microsoft.AspNetCore.Authorization;
using ProtectorNet.Notifications.Abstract;

namespace ProtectorNet.WebServices.DoorsService
{
	/// <summary>
	/// Callers authenticated by any one of the three listed schemes are accepted.
	/// </summary>
	[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
	public partial class DoorsController : SydeRo
	{
		/// <summary>
		/// The route id is the door id. Start and end times are the local date's midnight plus the
		/// matched span's minute offsets; for example, a span of 480 to 1020 gives 08:00 to 17:00
		/// on that local day.
		/// </summary>
		[HttpGet("/api/Doors/{id}/TimeSpan")]
		public async Task<ActionResult<GetDoorTimespanResponse>> QueryDoorTimeSpan(
			[FromRoute] int id,
			[FromQuery] GetDoorTimespan request)
		{
			using var db = await GetDb();
			// The admin session feeds the permission filter in the door query below.
			HCCustomSession adminSession = await GetAdminSession();
			
			// Walking site, then panels, then doors lets the soft-delete filter apply at every
			// level, so a door on a deleted panel or site is not found. ParentPanel is included
			// because its SiteId is read after the lookup.
			var door = await db.Sites
				.FilterSoftDeleted()
				.Include(a => a.Panels)
				.ThenInclude(a => a.Doors)
				.ThenInclude(a => a.ParentPanel)
				.SelectMany(a => a.Panels)
				.FilterSoftDeleted()
				.SelectMany(a => a.Doors)
				.Select(a => a)
				.FilterDevicesByPermission<DoorBase, HardwarePanel>(adminSession, Permissions.View_Doors, null)
				.FilterSoftDeleted()
				.FirstOrDefaultAsync(a => a.Id == id);
			// Unknown, deleted and unpermitted doors all get the same error.
			if (door == null) return await ReturnValidationError(request, new ValidationResult(Validation.DoorNotFound));
			
			// The site is looked up again by id only to read its time zone; this lookup has no
			// soft-delete filter.
			var site = await db.Sites.FirstOrDefaultAsync(e => e.Id == door.ParentPanel.SiteId);
			var siteTimeZone = SystemTimeZoneHelper.FindTimeZoneByStandardName(site.TimeZone);
			// A supplied Date is treated as UTC, and an omitted one falls back to the provider's
			// current UTC time. For example, 23:30 UTC in a zone five hours ahead becomes 04:30
			// the next local day, so day-of-week and holiday matching use that next day.
			var date = TimeZoneInfo.ConvertTimeFromUtc(request.Date ?? _timeProvider.UtcNow(), siteTimeZone);
			var mins = (date - date.Date).TotalMinutes;
			var utcDate = request.Date ?? _timeProvider.UtcNow();
			// Shared by all branches; each branch assigns it before reading it.
			Holiday holidays = null;

			// Door types without a case fall through to the final error.
			switch (door.DoorType)
			{
				// The standard-door path reads DoorTimeZoneId through a cast to Door.
				case DoorType.Managed:
					// OTR Check
					var oneTimeRun = await db.DoorOneTimeRunTimeZones
						.FilterSoftDeleted()
						.FirstOrDefaultAsync(e => utcDate >= e.StartTime && utcDate <= e.StopTime && e.DoorId == door.Id);
					// A one-time run is active when the requested UTC instant lies inclusively
					// between its StartTime and StopTime. It outranks everything else, and its
					// stored times are returned as they are rather than rebuilt from local
					// minutes.
					if (oneTimeRun != null)
						return new OkObjectResult(new GetDoorTimespanResponse<DoorTimeZoneMode>()
						{
							ScheduleType = "OTR",
							ScheduleName = oneTimeRun.Name,
							ScheduleDescription = oneTimeRun.Description,
							ScheduleId = oneTimeRun.Id,
							StartTime = oneTimeRun.StartTime,
							EndTime = oneTimeRun.StopTime,
							Mode = oneTimeRun.TimeSpanState,
						});

					// Holidays
					holidays = await db.Holidays
						.Include(nameof(Holiday.HolidayDoorGroups))
						.FilterSoftDeleted()
						.FirstOrDefaultAsync(e => (e.InitialDate.Day == date.Day && e.InitialDate.Month == date.Month) && (e.WillReoccur || e.InitialDate.Year == date.Year));
					// A holiday matches on local day and month, and a non-recurring one must also
					// match the year. Only the first matching holiday is examined, so if it has no
					// group for this door the regular time zone is used.
					if (holidays != null)
					{
						// Door holiday groups identify the door by the door's holiday group, not by door id.
						var group = holidays.HolidayDoorGroups.FirstOrDefault(e => e.DoorGroupId == (door as Door).HolidayTimeZoneGroupId);
						if (group != null)
						{
							var timeZone = await db.HolidayDoorGroupTimeZones
								.Include(a => a.TimeSpans)
								.FirstOrDefaultAsync(e => e.Id == group.TimeZoneId);
							// A holiday time zone's spans are for the holiday itself (no weekday); the one
							// holding the local minute is taken (its stop minute included); if none does, the
							// code falls through to the regular time zone.
							var timeSpan = timeZone.TimeSpans.FirstOrDefault(e => e.StartMinFromMidnight <= mins && mins < e.StopMinFromMidnight + 1);
							if (timeSpan != null)
							{
								return new OkObjectResult(new GetDoorTimespanResponse<DoorTimeZoneMode>()
								{
									ScheduleType = "Holiday",
									ScheduleName = holidays.Name,
									ScheduleDescription = holidays.Description,
									ScheduleId = holidays.Id,
									StartTime = date.Date.AddMinutes(timeSpan.StartMinFromMidnight),
									EndTime = date.Date.AddMinutes(timeSpan.StopMinFromMidnight),
									Mode = timeSpan.TimeSpanState,
								});
							}
						}
					}

					// The regular time zone is the last resort, so its absence is reported as an
					// error.
					var timeZones = await db.DoorTimeZones
						.Include("TimeSpans")
						.FirstOrDefaultAsync(e => e.Id == (door as Door).DoorTimeZoneId);

					if (timeZones == null)
						return await ReturnValidationError(request, new ValidationResult(Validation.DoorTimeZoneNotFound));
					
					// The span of the local weekday that holds the local minute (its stop minute
					// included) is taken.
					var timeZoneSpans = timeZones.TimeSpans.FirstOrDefault(e => e.DayOfWeek == date.DayOfWeek && e.StartMinFromMidnight <= mins && mins < e.StopMinFromMidnight + 1);

					if (timeZoneSpans == null)
						return await ReturnValidationError(request, new ValidationResult(Validation.DoorTimeZoneNotFound));

					return new OkObjectResult(new GetDoorTimespanResponse<DoorTimeZoneMode>()
					{
						ScheduleType = "Timezone",
						ScheduleName = timeZones.Name,
						ScheduleDescription = timeZones.Description,
						ScheduleId = timeZones.Id,
						StartTime = date.Date.AddMinutes(timeZoneSpans.StartMinFromMidnight),
						EndTime = date.Date.AddMinutes(timeZoneSpans.StopMinFromMidnight),
						Mode = timeZoneSpans.TimeSpanState,
					});
				// An unmanaged door is driven by a relay, tied to it by its panel and its index
				// on that panel.
				case DoorType.Unmanaged:
					// Output Configuration Check
				var output = await db.IORelayConfigurationItems
					.Where(e => e.ParentPanelId == door.ParentPanelId && e.DoorIndex == door.IndexOnPanel)
					.FirstOrDefaultAsync();
				// The item must exist and be configured as a system output door, or the request
				// fails.
				if (output == null || output.RelayUsage != IORelayUsage.Door)
					return await ReturnValidationError(request, new ValidationResult(Validation.OutputNotFound));
				
					// Holidays
				holidays = await db.Holidays
					.Include(nameof(Holiday.HolidayIOGroups))
					.FilterSoftDeleted()
					.FirstOrDefaultAsync(e => (e.InitialDate.Day == date.Day && e.InitialDate.Month == date.Month) && (e.WillReoccur || e.InitialDate.Year == date.Year));
				// Uses the same date rule as the standard path, but groups come from
				// HolidayIOGroups and are matched by the output item's holiday group.
				if (holidays != null)
				{
					var group = holidays.HolidayIOGroups.FirstOrDefault(e => e.DeviceGroupId == output.HolidayGroupId);
					if (group != null)
					{
						var timeZone = await db.HolidayOutputGroupTimeZones
							.Include(a => a.TimeSpans)
							.FirstOrDefaultAsync(e => e.Id == group.OutputTimeZoneId);
						var timeSpan = timeZone.TimeSpans.FirstOrDefault(e => e.StartMinFromMidnight <= mins && mins < e.StopMinFromMidnight + 1);
						if (timeSpan != null)
						{
							return new OkObjectResult(new GetDoorTimespanResponse<OutputTimeZoneMode>()
							{
								ScheduleType = "Holiday",
								ScheduleName = holidays.Name,
								ScheduleDescription = holidays.Description,
								ScheduleId = holidays.Id,
								StartTime = date.Date.AddMinutes(timeSpan.StartMinFromMidnight),
								EndTime = date.Date.AddMinutes(timeSpan.StopMinFromMidnight),
								Mode = timeSpan.TimeSpanState,
							});
						}
					}
				}

				// The fallback time zone comes from the output item's TimeZoneId, not from the
				// door.
				var outputNotificationTimeZone = await db.OutputTimeZones
					.Include("TimeSpans")
					.FirstOrDefaultAsync(e => e.Id == output.TimeZoneId);
				if (outputNotificationTimeZone == null)
					return await ReturnValidationError(request, new ValidationResult(Validation.OutputTimeZoneForOutputNotFound));
				var outputNotificationTimeZoneSpans =
					outputNotificationTimeZone.TimeSpans.FirstOrDefault(e => e.DayOfWeek == date.DayOfWeek && e.StartMinFromMidnight <= mins && mins < e.StopMinFromMidnight + 1);
				if (outputNotificationTimeZoneSpans == null)
					return await ReturnValidationError(request, new ValidationResult(Validation.OutputTimeZoneForOutputNotFound));
				return new OkObjectResult(new GetDoorTimespanResponse<OutputTimeZoneMode>()
				{
					ScheduleType = "Timezone",
					ScheduleName = outputNotificationTimeZone.Name,
					ScheduleDescription = outputNotificationTimeZone.Description,
					ScheduleId = outputNotificationTimeZone.Id,
					StartTime = date.Date.AddMinutes(outputNotificationTimeZoneSpans.StartMinFromMidnight),
					EndTime = date.Date.AddMinutes(outputNotificationTimeZoneSpans.StopMinFromMidnight),
					Mode = outputNotificationTimeZoneSpans.TimeSpanState,
				});

				// A monitored door names its input directly through InputId, and the lookup also
				// requires that input to be on the same panel.
				case DoorType.Monitored:
				// Input Configuration Check
				var input = await db.InputConfigurationItems
					.Where(e => e.ParentPanelId == door.ParentPanelId && e.Id == (door as MonitoredDoor).InputId)
					.WhereInputTypeIs(new[] { "POE-IO-64" }, (int) IOInputUsage.Door_Contact, new[] { "PRS-IO-Master" }, (int) IOInputUsage.Monitored_Door_Contact)
					.FirstOrDefaultAsync();
				
				// The input must be the panel model's door contact.
				if (input == null)
					return await ReturnValidationError(request, new ValidationResult(Validation.InputNotFound));
				
				// Holidays
				holidays = await db.Holidays
					.Include(nameof(Holiday.HolidayIOGroups))
					.FilterSoftDeleted()
					.FirstOrDefaultAsync(e => (e.InitialDate.Day == date.Day && e.InitialDate.Month == date.Month) && (e.WillReoccur || e.InitialDate.Year == date.Year));
				if (holidays != null)
				{
					// Input holiday groups are matched by the input item's holiday group.
					var group = holidays.HolidayIOGroups.FirstOrDefault(e => e.DeviceGroupId == input.HolidayGroupId);
					if (group != null)
					{
						var timeZone = await db.HolidayInputGroupTimeZones
							.Include(a => a.TimeSpans)
							.FirstOrDefaultAsync(e => e.Id == group.InputTimeZoneId);
						var timeSpan = timeZone.TimeSpans.FirstOrDefault(e => e.StartMinFromMidnight <= mins && mins < e.StopMinFromMidnight + 1);
						if (timeSpan != null)
						{
							return new OkObjectResult(new GetDoorTimespanResponse<InputTimeZoneMode>()
							{
								ScheduleType = "Holiday",
								ScheduleName = holidays.Name,
								ScheduleDescription = holidays.Description,
								ScheduleId = holidays.Id,
								StartTime = date.Date.AddMinutes(timeSpan.StartMinFromMidnight),
								EndTime = date.Date.AddMinutes(timeSpan.StopMinFromMidnight),
								Mode = timeSpan.TimeSpanState,
							});
						}
					}
				}
				
				// The fallback time zone comes from the input item's TimeZoneId.
				var inputTimeZone = await db.InputTimeZones
					.Include("TimeSpans")
					.FirstOrDefaultAsync(e => e.Id == input.TimeZoneId);
				if (inputTimeZone == null)
					return await ReturnValidationError(request, new ValidationResult(Validation.InputTimeZoneForInputNotFound));
				var inputTimeZoneSpans = inputTimeZone.TimeSpans.FirstOrDefault(e => e.DayOfWeek == date.DayOfWeek && e.StartMinFromMidnight <= mins && mins < e.StopMinFromMidnight + 1);
				if (inputTimeZoneSpans == null)
					return await ReturnValidationError(request, new ValidationResult(Validation.InputTimeZoneForInputNotFound));
				return new OkObjectResult(new GetDoorTimespanResponse<InputTimeZoneMode>()
				{
					ScheduleType = "Timezone",
					ScheduleName = inputTimeZone.Name,
					ScheduleDescription = inputTimeZone.Description,
					ScheduleId = inputTimeZone.Id,
					StartTime = date.Date.AddMinutes(inputTimeZoneSpans.StartMinFromMidnight),
					EndTime = date.Date.AddMinutes(inputTimeZoneSpans.StopMinFromMidnight),
					Mode = inputTimeZoneSpans.TimeSpanState,
				});
			}

			// Reached only for door types that have no case in the switch.
			return await ReturnValidationError(request, new ValidationResult(Validation.DoorNotFound));
		}
	}
}
