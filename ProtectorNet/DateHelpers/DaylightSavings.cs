/*
 * Reads a zone's offsets over the year after a given UTC instant through NodaTime and reduces them
 * to a PanelTimeSettings: the standard offset plus, when one is found, the local start and end of
 * a single daylight-saving period. GetDaylightSavingsTransition gives that period for a zone named by
 * its BCL id, from today.
 */
using NodaTime.TimeZones;
using NodaTime;

namespace ProtectorNet.DateHelpers;

public static class DaylightSavings
{
    public static PanelTimeSettings GetPanelTimeSettings(TimeZoneInfo timeZone, DateTime utcNow)
    {
        /*
        number of ZoneInterval:
        2 : simple DST
        3 : otherTimeZoneId

        cases :
            A. TWO ZoneInterval, no DST: either IanaId channel==posix and Windows channel!="Morocco Standard Time"
            B. TWO ZoneInterval, with DST: no test currently means we're assuming that if there's DST for 0, the 0 zoneinterval will have a start and end, which may not be true. Known case of this is Morocco.
            C. THREE ZoneInterval, no testing data, not handled as far as I know.
        */

        var dateZone = GetZone(timeZone);
        // Instant.FromDateTimeUtc requires Kind Utc, so the value is relabelled first, without any
        // shift.
        var instant = NodaTime.Instant.FromDateTimeUtc(DateTime.SpecifyKind(utcNow, DateTimeKind.Utc));
        // Only intervals that overlap the next 365 days are examined; earlier or later rules play
        // no part.
        var intervals = dateZone.GetZoneIntervals(instant, instant + Duration.FromDays(365)).ToList();

        ZoneInterval zoneInterval = intervals.First();

        // A single wall offset across the year means no transition, and the first interval's
        // offset is returned.
        if (intervals.Select(e => e.WallOffset).Distinct().Count() == 1)
            return new PanelTimeSettings(zoneInterval.WallOffset.ToTimeSpan(), null);

        // A daylight interval that starts or ends outside the window is still used, because the
        // whole interval is returned, but one lacking a start or end bound is skipped.
        var dstZone = intervals.FirstOrDefault(e => e.Savings != Offset.Zero && e.HasStart && e.HasEnd);

        // Offset changes with no qualifying daylight interval, such as a permanent change of
        // standard offset, are reported as having no transition.
        if (dstZone == null)
            return new PanelTimeSettings(zoneInterval.WallOffset.ToTimeSpan(), null);

        // Subtracting the savings turns the daylight-clock start into standard-clock time, for
        // example 03:00 minus one hour gives 02:00; the end stays in daylight-clock time.
        return new PanelTimeSettings(dstZone.StandardOffset.ToTimeSpan(),
            Tuple.Create(dstZone.IsoLocalStart.ToDateTimeUnspecified().Subtract(TimeSpan.FromSeconds(dstZone.Savings.Seconds)), dstZone.IsoLocalEnd.ToDateTimeUnspecified()));
    }

    /// <summary>
    /// Calculate whether this upcoming year (whether in localtime) has a daylight savings transition.
    /// </summary>
    /// <param name="timeZone">Timezone to perform calculation on.</param>
    /// <returns>A Tuple with two DateTimes, The first DateTime indicates the time DST starts, the second the time it ends.</returns>
    /// <exception cref="ArgumentException">Invalid timeZone provided.</exception>
    public static Tuple<DateTime, DateTime> GetDaylightSavingsTransition(string timeZone)
    {
        // Resolved through the BCL provider, so the name must be a Windows/BCL zone id known
        // to this system.
        DateTimeZone tz = DateTimeZoneProviders.Bcl.GetZoneOrNull(timeZone);
        if (tz is null)
            throw new ArgumentException($"Timezone {timeZone} not found in TZDB.", nameof(timeZone));

        // I don't think this is necessary -- but we'll be thorough and make sure our utc date is in timezone.
        ZonedDateTime today = new ZonedDateTime(NodaTime.SystemClock.Instance.GetCurrentInstant(), tz);

        // NodaTime requires Instant for start/end since there could have been multiple DST transitions within that range.
        Instant start = new LocalDateTime(today.Year, today.Month, today.Day, 0, 0).InZoneLeniently(tz).ToInstant();
        // Start + 1 year for a full year always covered.
        Instant end = new LocalDateTime(today.Year + 1, today.Month, today.Day, 0, 0).InZoneLeniently(tz).ToInstant();


        // Get transitions between 2 dates - get first one
        ZoneInterval dst = tz
            .GetZoneIntervals(start, end)
            .Where(e => e.Savings != Offset.Zero
            && (e.Start >= SystemClock.Instance.GetCurrentInstant() || e.End >= SystemClock.Instance.GetCurrentInstant()))
            .FirstOrDefault();

        // Returns null for zones with no daylight saving within the coming year.
        if (dst == default) return null; // No DST Transitions

        DateTime dstStartTime = dst.IsoLocalStart.ToDateTimeUnspecified();
        // Return start of DST and end of DST in Tuple
        return new Tuple<DateTime, DateTime>(dstStartTime.Subtract(TimeSpan.FromSeconds(dst.Savings.Seconds)), dst.IsoLocalEnd.ToDateTimeUnspecified());
    }

    private static DateTimeZone GetZone(TimeZoneInfo timeZone)
    {
        return BclDateTimeZone.FromTimeZoneInfo(timeZone);
    }
}

public class PanelTimeSettings
{
    public TimeSpan StandardOffset { get; }
    /// <summary>
    /// Null means no usable daylight period was found in the coming year.
    /// </summary>
    public Tuple<DateTime, DateTime> DaylightSavingsTransition { get; }

    public PanelTimeSettings(TimeSpan standardOffset, Tuple<DateTime, DateTime> daylightSavingsTransition)
    {
        StandardOffset = standardOffset;
        DaylightSavingsTransition = daylightSavingsTransition;
    }
}
