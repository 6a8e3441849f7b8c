/*
 * Resolves a door's current lock mode by reading the site's time zone, converting the clock's UTC
 * time to site-local time, and turning that into a minute of the day. It then checks a one-time
 * run, the door group's holiday spans and the weekly spans, and returns the state of the first one
 * that matches. All queries go through the caller's database context, and nothing is kept between
 * calls. It returns null when the site is missing or nothing matches.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.DateHelpers;

namespace ProtectorNet.Lockset.IntegrationWorker.Status;

public sealed class DoorScheduleResolver : IDoorScheduleResolver
{
    private readonly ITimeProvider _timeProvider;
    private readonly ILogger<DoorScheduleResolver> _logger;

    public DoorScheduleResolver(
        ITimeProvider timeProvider,
        ILogger<DoorScheduleResolver> logger)
    {
        _timeProvider = timeProvider;
        _logger = logger;
    }

    public async Task<DoorTimeZoneMode?> ResolveCurrentScheduleAsync(
        MainDatabaseContext db,
        LocksetIntegrationDoor door,
        CancellationToken ct)
    {
        var site = await db.Sites
            .FirstOrDefaultAsync(e => e.Id == door.ParentPanel.SiteId, ct);

        if (site is null)
        {
            _logger.LogDebug("DoorScheduleResolver: site not found. SiteId={Id} DoorId={DoorId}",
                door.ParentPanel.SiteId,
                door.Id);

            return null;
        }

        var tz = SystemTimeZoneHelper.FindTimeZoneByStandardName(site.TimeZone);

        // Forcing the Utc kind makes the conversion treat the clock value as UTC whatever kind it
        // came back with.
        var utcNow = DateTime.SpecifyKind(_timeProvider.UtcNow(), DateTimeKind.Utc);
        var date = TimeZoneInfo.ConvertTimeFromUtc(utcNow, tz);
        // Gives the minutes since local midnight, from 0 to 1439; for example, a local time of
        // 14:30 gives 870.
        var currentMinute = (int)(date - date.Date).TotalMinutes;

        _logger.LogDebug("DoorScheduleResolver: UTC={utc} Local={local} Mins={mins} DoorId={DoorId}",
            utcNow,
            date,
            currentMinute,
            door.Id);

        // * Get current door time zone

        // ! 1) One-time run
        var oneTimeRun = await db.DoorOneTimeRunTimeZones
            .FilterSoftDeleted()
            .FirstOrDefaultAsync(
                e => e.StartTime <= utcNow
                     && e.StopTime >= utcNow
                     && e.DoorId == door.Id,
                ct);

        // One-time windows are compared in UTC and include both ends, and a match ends the lookup
        // at once.
        if (oneTimeRun is not null)
        {
            return oneTimeRun.TimeSpanState;
        }

        // ! 2) Holidays
        var holiday = await db.Holidays
            .Include("HolidayDoorGroups")
            .FilterSoftDeleted()
            .FirstOrDefaultAsync(
                e =>
                    e.InitialDate.Day == date.Day
                    && e.InitialDate.Month == date.Month
                    && (e.WillReoccur || e.InitialDate.Year == date.Year)
                    && e.HolidayDoorGroups.Any(g => g.DoorGroupId == door.HolidayTimeZoneGroupId),
                ct);

        // Matching uses the local day and month, and a recurring holiday ignores the year. Only
        // holidays that include the door's group are considered; if none match, the weekly
        // schedule decides.
        if (holiday is not null)
        {
            var group = holiday.HolidayDoorGroups
                .FirstOrDefault(e =>
                    e.DoorGroupId == door.HolidayTimeZoneGroupId);

            if (group is not null)
            {
                var holidayTz = await db.HolidayDoorGroupTimeZones
                    .Include(a => a.TimeSpans)
                    .FirstOrDefaultAsync(e => e.Id == group.TimeZoneId, ct);

                // Holiday spans include both end minutes and do not check the day of the week. If
                // the holiday time zone is missing, this is null and the weekly schedule is used.
                var holidaySpan = holidayTz?
                    .TimeSpans
                    .FirstOrDefault(e =>
                        e.StartMinFromMidnight <= currentMinute
                        && e.StopMinFromMidnight >= currentMinute);

                if (holidaySpan is not null)
                {
                    return holidaySpan.TimeSpanState;
                }
            }
        }

        // ! 3) Normal time zone

        var freshDoorTimeZoneId = await db.LocksetIntegrationDoors
            .Where(d => d.Id == door.Id)
            .Select(d => d.DoorTimeZoneId)
            .FirstOrDefaultAsync(ct);

        // The schedule id is read again from the database, not from the door object passed in.
        var doorTimeZone = await db.DoorTimeZones
            .Include("TimeSpans")
            .FirstOrDefaultAsync(e => e.Id == freshDoorTimeZoneId, ct);

        if (doorTimeZone is null)
        {
            return null;
        }

        // Weekly spans must also match the local day of the week; for example, minute 870 on a
        // Monday falls inside a Monday span of 480 to 1020.
        var timeSpan = doorTimeZone
            .TimeSpans
            .FirstOrDefault(e =>
                e.DayOfWeek == date.DayOfWeek
                && e.StartMinFromMidnight <= currentMinute
                && e.StopMinFromMidnight >= currentMinute);

        return timeSpan?.TimeSpanState;
    }
}
