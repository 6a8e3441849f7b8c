/*
 * Finds the next UTC instant at which a recurring task should run, given a zone, allowed weekdays,
 * a local start time and an optional repeat interval. It steps over local wall-clock values
 * starting from the injected clock's current time and converts only the chosen wall time to UTC,
 * so the local hour holds across daylight-saving changes.
 */
using ProtectorNet.CommonActors;

namespace ProtectorNet.DateHelpers;

/// <summary>
/// the intention of this is to have future recurring events and calculate them accurately
/// and with consideration of daylight savings time.
/// problems:
///     converting to the correct local time
///     storing things in local time and determining future occurence times
///     maintaining a backwards-compatible approach
/// downsides of local time:
///     each event will no longer have a single time
///     the future occurence will have to be calculated via a process on the local machine
///     if its being running in the archive service then it will need to know the physical city (instead of just timezone)
///         because some timezones e.g. UTC don't experience daylight savings time
///         however, there are some db constraints for nonnullable columns against the primary archiving subscription
/// approach:
///     add a new data field for a localFutureEvent
///     backwards compatibliity approach: when a new GuardEvent is inserted, also determine localFutureEvent
///         however, at the archive service, process through all the localFutureEvent
///     use NodaTime https://nodatime.org/
/// </summary>
public class NextOccurenceCalculator
{
    /// <summary>
    /// The injected clock is the only source of "now", so a fixed provider makes results
    /// repeatable.
    /// </summary>
    private readonly ITimeProvider _timeProvider;

    public NextOccurenceCalculator(ITimeProvider timeProvider)
    {
        _timeProvider = timeProvider;
    }

    /// <summary>
    /// Given a time and timezone in the future this function provides the next occurence of it as local time
    /// </summary>
    /// <param name="tz">the .net timezone</param>
    /// <param name="dowm">occurence constraints</param>
    /// <param name="localHour">the local requested task hours</param>
    /// <param name="localMinute">the localrequested task minutes</param>
    /// <param name="ts">advanced: we need to do 'one hour from now'</param>
    /// <returns></returns>
    public DateTime? CalculateNextOccurence(TimeZoneInfo tz, DayOfWeekMultiSelection dowm, int localHour, int localMinute, TimeSpan ts)
    {
        // The result is the current wall time in the target zone; all later stepping is done on
        // this local value.
        var now = TimeZoneInfo.ConvertTime(_timeProvider.UtcNow(), TimeZoneInfo.Utc, tz);

        // The search starts at today's requested local time, which may already be in the past.
        var localLoopDate = now.Date.AddHours(localHour).AddMinutes(localMinute);

        var validDayOfWeeks = CalculateDaysOfWeek(dowm);
        // No allowed weekday means no occurrence, so the method returns null.
        if (validDayOfWeeks.Count == 0) return default;

        var fulfilled = false;
        var rollover = localLoopDate;
        var extended = false;

        // A zero interval means once a day; a non-zero interval repeats through the day from the
        // start time.
        var adding = ts == TimeSpan.Zero ? TimeSpan.FromDays(1) : ts;

        while (!fulfilled)
        {
            // The first step later than now on an allowed weekday ends the search; for example,
            // with a start at 09:00, a one-hour interval and now at 10:30, the search stops at
            // 11:00.
            if (rollover > now && validDayOfWeeks.Contains(rollover.DayOfWeek))
            {
                break;
            }

            // The day is recorded before stepping so a step past midnight can be detected.
            var lastDay = rollover.Day;
            // Right after a reset to the next day's start time, the step is skipped so that time
            // is tested first.
            if (!extended)
            {
                if (!validDayOfWeeks.Contains(rollover.DayOfWeek))
                    rollover = rollover.AddDays(1);
                else
                    rollover = rollover.Add(adding);
            }

            // Stepping resumes normally on the next pass.
            extended = false;
            // Repeats never spill past midnight; crossing a day boundary restarts at the requested
            // time.
            if (lastDay != rollover.Day)
            {
                // A day-long step that lands exactly on the requested time on an allowed later day
                // is accepted immediately.
                if (rollover > now &&
                    validDayOfWeeks.Contains(rollover.DayOfWeek) &&
                    rollover.Hour == localHour && rollover.Minute == localMinute)
                {
                    break;
                }
                //add 24 hours to localLoopDate for hours between now and localLoopDate, then add days
                rollover = localLoopDate.AddDays(Math.Floor((rollover - localLoopDate).TotalDays) + 1);
                extended = true;
            }
        }

        // Only this step applies the zone's offset, for the date that was chosen, so the UTC
        // result shifts by the DST difference while the local time stays fixed.
        // A wall time skipped by a spring-forward change is read with the standard offset.
        if (tz.IsInvalidTime(rollover))
            return DateTime.SpecifyKind(rollover - tz.BaseUtcOffset, DateTimeKind.Utc);
        return TimeZoneInfo.ConvertTimeToUtc(rollover, tz);
    }

    private static List<DayOfWeek> CalculateDaysOfWeek(DayOfWeekMultiSelection dowm)
    {
        List<DayOfWeek> dows = new List<DayOfWeek>();

        // All (no day bit set) is treated as every day of the week.
        if (dowm == DayOfWeekMultiSelection.All) dows.AddRange(new DayOfWeek[] {
            DayOfWeek.Sunday,
            DayOfWeek.Monday,
            DayOfWeek.Tuesday,
            DayOfWeek.Wednesday,
            DayOfWeek.Thursday,
            DayOfWeek.Friday,
            DayOfWeek.Saturday
        });
        if (dowm.HasFlag(DayOfWeekMultiSelection.Sunday)) dows.Add(DayOfWeek.Sunday);
        if (dowm.HasFlag(DayOfWeekMultiSelection.Monday)) dows.Add(DayOfWeek.Monday);
        if (dowm.HasFlag(DayOfWeekMultiSelection.Tuesday)) dows.Add(DayOfWeek.Tuesday);
        if (dowm.HasFlag(DayOfWeekMultiSelection.Wednesday)) dows.Add(DayOfWeek.Wednesday);
        if (dowm.HasFlag(DayOfWeekMultiSelection.Thursday)) dows.Add(DayOfWeek.Thursday);
        if (dowm.HasFlag(DayOfWeekMultiSelection.Friday)) dows.Add(DayOfWeek.Friday);
        if (dowm.HasFlag(DayOfWeekMultiSelection.Saturday)) dows.Add(DayOfWeek.Saturday);

        return dows;
    }
}
