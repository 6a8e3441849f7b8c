using NodaTime;
using NodaTime.TimeZones;

namespace ProtectorNet.DateHelpers
{
    public static partial class DaylightSavings
    {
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
    }
}
