/*
 * Works out which schedule controls a door at a given moment and returns it as one time window.
 * GetDoorTimespan finds the door among the sites' door panels that the admin may view, then
 * converts the requested UTC time, or the current time, into the site's time zone. It then checks
 * three sources in order: a one-time run window that covers that local time, a holiday on that day
 * with a door group matching the door, and the door's regular time zone. The first source that
 * yields a window is returned, and if none does, the response is empty.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet;
using ProtectorNet.CacheTools;
using ProtectorNet.Db;
using ProtectorNet.ModelBinder;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Lang;

namespace ProtectorNet.WebServices.DoorsService;

/// <summary>
/// Requests may authenticate with either the cookie scheme or the apikey scheme.
/// </summary>
[Authorize(AuthenticationSchemes = "Cookies,apikey")]
[ServiceDescription("Doors Service", "Manage doors and readers")]
public class DoorsController : SydeRo
{
	/// <summary>
	/// Gets a doors scheduling info based on system settings
	/// </summary>
	/// <param name="request"></param>
	[HttpPost("v1/GetDoorTimespan")]
	public async Task<ActionResult<GetDoorTimespanResponse>> GetDoorTimespan(GetDoorTimespanRequest request)
	{
		var db = await GetDb();
		var admin = await GetAdminSession();

		var panels = db.Sites.FilterSoftDeleted().Include(a => a.Panels).ThenInclude(a => a.Doors).ThenInclude(a => a.ParentPanel).SelectMany(a => a.Panels).FilterSoftDeleted();
		var doors = panels.Where(t => t is DoorPanel).SelectMany(a => a.Doors);
		// The permission and soft-delete filters run before the id match, so a door the admin
		// cannot view is reported as not found.
		var door = await doors.Where(t => t is Door).Select(a => (Door)a).FilterDevicesByPermission(admin, Permissions.View).FilterSoftDeleted().FirstOrDefaultAsync(a => a.Id == request.DoorId);

		if (door == null)
			return await ReturnValidationError(request, new ValidationResult(Validation.DoorNotFound));

		var site = await db.Sites.FirstOrDefaultAsync(e => e.Id == door.ParentPanel.SiteId);
		var timeZone = SystemTimeZoneHelper.FindTimeZoneByStandardName(site.TimeZone);

		// All later comparisons use this site-local value, so 23:30 UTC on Monday at a site on
		// UTC+2 becomes 01:30 on Tuesday and selects Tuesday's spans.
		var date = TimeZoneInfo.ConvertTimeFromUtc(request.Date ?? _timeProvider.UtcNow(), timeZone);
		var mins = (date - date.Date).TotalMinutes;

		// A one-time run window wins over holidays and regular schedules, and both of its bounds
		// are inclusive.
		var otr = await db.DoorOneTimeRunTimeZones.
			FilterSoftDeleted().
			FirstOrDefaultAsync(e => 
				e.StartTime <= date && 
				e.StopTime >= date &&
				e.DoorId == door.Id
			);

		if (otr != null)
			return new OkObjectResult(new GetDoorTimespanResponse()
			{
				ScheduleType = "OTR",
				ScheduleName = otr.Name,
				ScheduleDescription = otr.Description,
				ScheduleId = otr.Id,
				StartTime = otr.StartTime,
				EndTime = otr.StopTime,
				Mode = otr.TimeSpanState
			});

		// A recurring holiday only needs its day and month to match, while a non-recurring one
		// must also match the year. Only the first matching holiday is considered.
		var holiday = await db.Holidays.Include("HolidayDoorGroups").FilterSoftDeleted()
			.FirstOrDefaultAsync(e => 
				e.InitialDate.Day == date.Day &&
				e.InitialDate.Month == date.Month && 
				(e.WillReoccur || e.InitialDate.Year == date.Year)
			);

		if (holiday != null)
		{
			var group = holiday.HolidayDoorGroups.FirstOrDefault(e => e.DoorGroupId == door.DoorGroupId);
			
			if (group != null)
			{
				var tz = await db.HolidayDoorGroupTimeZones.Include(a => a.TimeSpans)
					.FirstOrDefaultAsync(e => e.Id == group.TimeZoneId);
				
				{
					// Weekdays are matched by casting both values to int, so the span's WeekDay
					// must follow DayOfWeek's numbering, with Sunday as 0. The minutes count from
					// local midnight, so 480 and 1020 give a window from 08:00 to 17:00.
					var ts = tz.TimeSpans.FirstOrDefault(e => (int)e.WeekDay == (int)date.DayOfWeek);
					if (ts != null)
						return new OkObjectResult(new GetDoorTimespanResponse()
						{
							ScheduleType = "Holiday",
							ScheduleName = holiday.Name,
							ScheduleDescription = holiday.Description,
							ScheduleId = holiday.Id,
							StartTime = date.Date.AddMinutes(ts.StartMinFromMidnight),
							EndTime = date.Date.AddMinutes(ts.StopMinFromMidnight),
							Mode = ts.TimeSpanState
						});
				}
			}
		}

		var rgTZ = await db.DoorTimeZones.Include("TimeSpans")
			.FirstOrDefaultAsync(e => e.Id == door.DoorTimeZoneId);
		
		{
			// A door with no regular time zone, or with no span for this weekday, gets an empty
			// response rather than a validation error.
			if (rgTZ == null)
				return new OkObjectResult(new GetDoorTimespanResponse());
			var ts = rgTZ.TimeSpans.FirstOrDefault(e => (int)e.WeekDay == (int)date.DayOfWeek);
			if (ts == null)
				return new OkObjectResult(new GetDoorTimespanResponse());
			
			return new OkObjectResult(new GetDoorTimespanResponse()
			{
				ScheduleType = "Timezone",
				ScheduleName = rgTZ.Name,
				ScheduleDescription = rgTZ.Description,
				ScheduleId = rgTZ.Id,
				StartTime = date.Date.AddMinutes(ts.StartMinFromMidnight),
				EndTime = date.Date.AddMinutes(ts.StopMinFromMidnight),
				Mode = ts.TimeSpanState
			});
		}
	}
}
