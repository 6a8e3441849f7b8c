/*
 * Maps .NET time zones to IANA IDs for devices and IANA IDs back to Windows IDs installed locally,
 * looks zones up by ID or standard name, and renders a POSIX TZ string. IANA lookup tries, in
 * order, an optional fixed-offset ID, the TimeZoneConverter Windows-to-IANA table, the ID itself
 * if it is already an IANA name, and then a fixed-offset fallback. The fixed-offset path relies on
 * DaylightSavings.GetPanelTimeSettings to see whether the coming year has any offset change. The
 * POSIX string is built from the adjustment rule in force at the moment of the call, so the same
 * zone can yield different strings in different rule periods.
 */
using NodaTime.TimeZones;
using NodaTime;
using ProtectorNet.DateHelpers;
using TimeZoneConverter;

namespace ProtectorNet;

public static class SystemTimeZoneHelper
{
    /// <summary>
    /// Converts the FIRST .NET TimeZoneInfo ID matching the given .NET TimeZoneInfo ID
    /// to an equivalent Iana timezone ID that is
    /// supported in most operating systems. For example, Iana ID 'Europe/Vatican'
    /// will match the 'W. Europe Standard Time' timezone returning 'Europe/Rome'.
    /// </summary>
    /// <param name="timeZoneId">Existing .NET timezone ID</param>
    /// <param name="useFixedOffsetZones">Indicates whether zones with no daylight savings should
    /// be returned using a fixed-offset zone ID like "Etc/GMT+2". By default this is false,
    /// meaning that the UTC or GMT-based IANA zone IDs (e.g. "Africa/Harare" for GMT+2) are
    /// returned instead.</param>
    /// <returns>The IANA timezone ID of the source .NET timezone ID</returns>
    public static string ToDeviceIanaId(string timeZoneId, bool useFixedOffsetZones = false) =>
        ToDeviceIanaId(timeZoneId, System.TimeZoneInfo.GetSystemTimeZones().FirstOrDefault(e => e.Id == timeZoneId), useFixedOffsetZones);

    /// <summary>
    /// Converts the given .NET TimeZoneInfo object to an equivalent Iana timezone ID that is
    /// supported in most operating systems. For example, Iana ID 'Europe/Vatican'
    /// will match the 'W. Europe Standard Time' timezone returning 'Europe/Rome'.
    /// </summary>
    /// <param name="timeZone">Existing .NET timezone object</param>
    /// <param name="useFixedOffsetZones">Indicates whether zones with no daylight savings should
    /// be returned using a fixed-offset zone ID like "Etc/GMT+2". By default this is false,
    /// meaning that the UTC or GMT-based IANA zone IDs (e.g. "Africa/Harare" for GMT+2) are
    /// returned instead.</param>
    /// <returns>The IANA timezone ID of the source .NET timezone object</returns>
    public static string ToDeviceIanaId(TimeZoneInfo timeZone, bool useFixedOffsetZones = false) => ToDeviceIanaId(timeZone.Id, timeZone, useFixedOffsetZones);

    /// <summary>
    /// Converts the given .NET TimeZoneInfo ID to an equivalent Iana timezone ID that is
    /// supported in most operating systems, maching either the TimeZoneInfo ID or
    /// the timeZone Id when passed. For example, Iana ID 'Europe/Vatican'
    /// will match the 'W. Europe Standard Time' timezone
    /// returning 'Europe/Rome'.
    /// </summary>
    /// <param name="timeZoneId">Existing .NET timezone ID</param>
    /// <param name="timeZone">Existing .NET timezone object</param>
    /// <param name="useFixedOffsetZones">Indicates whether zones with no daylight savings should
    /// be returned using a fixed-offset zone ID like "Etc/GMT+2". By default this is false,
    /// meaning that the UTC or GMT-based IANA zone IDs (e.g. "Africa/Harare" for GMT+2) are
    /// returned instead.</param>
    /// <returns>The IANA timezone ID of the source .NET timezone ID</returns>
    private static string ToDeviceIanaId(string timeZoneId, TimeZoneInfo timeZone, bool useFixedOffsetZones)
    {

        // if asked to force fixed-offset zone IDs, then try to return one first.
        // It gets slower if we don't force the fixed offset id since we have to go
        // through more iterations to get try all the options.
        if (useFixedOffsetZones && timeZone != null
            && TryGetFixedOffsetIanaId(timeZone, out var fixedId))
        {
            // Returning here skips the table lookups entirely, so a forced fixed-offset ID wins
            // over any named IANA zone.
            return fixedId;
        }

        // First try converting TimeZoneInfo Id to an Iana timezone
        if (TZConvert.TryWindowsToIana(timeZoneId, out var ianaTimezone))
        {
            // Windows IDs such as 'W. Europe Standard Time' resolve here through the
            // TimeZoneConverter mapping.
            return ianaTimezone;
        }

        // If no match try checking if the Iana timezone is valid
        if (TZConvert.KnownIanaTimeZoneNames.Contains(timeZoneId))
        {
            // An ID that is already a known IANA name, as on Linux hosts, passes through
            // unchanged.
            return timeZoneId;
        }

        // If it's a UTC- or GMT-based timezone, try at least to
        // find a matching fixed value offset
        if (timeZone != null && TryGetFixedOffsetIanaId(timeZone, out fixedId))
        {
            // This is the last resort for zones that neither table recognises; only whole-hour
            // offsets with no change in the coming year can succeed.
            return fixedId;
        }

        // if no match throw exception
        throw new InvalidTimeZoneException($"No IANA time zone matches '{timeZoneId}'.");
    }

    /// <summary>
    /// Tries to match the specified time zone to a fixed-offset zone
    /// like "Etc/GMT-2".
    /// </summary>
    /// <param name="timeZone">Existing .NET timezone object</param>
    /// <param name="ianaId">The best matching IANA timezone ID</param>
    /// <returns>True if the time zone can be matched, false</returns>
    static bool TryGetFixedOffsetIanaId(TimeZoneInfo timeZone, out string ianaId)
    {
        // The check looks at the year after the current moment, so a zone whose daylight saving
        // has been abolished counts as fixed even if older rules exist.
        var tz = DaylightSavings.GetPanelTimeSettings(timeZone, DateTime.UtcNow);
        // The out value must be assigned on every path, including the false return.
        ianaId = null;
        // When the year has a single wall offset, this is that offset, not only the standard part.
        var offset = tz.StandardOffset;
        // no Iana zones for 30-minute or 45-minute offsets
        if (tz.DaylightSavingsTransition != null || offset.Minutes != 0)
        {
            // Any offset change in the coming year, or a 30- or 45-minute offset such as +5:30,
            // has no Etc/GMT equivalent.
            return false;
        }
        else
        {
            // response for GMT offsets
            switch (offset.Hours)
            {
                // re-map a couple of zones so the ids look a little better at the client
                case -5:
                    // Named zones replace the plain Etc IDs for these three offsets; the daylight
                    // check above keeps the result correct only while these zones observe no
                    // daylight saving.
                    ianaId = "America/Panama";
                    break;
                case -6:
                    ianaId = "America/Regina";
                    break;
                case -7:
                    ianaId = "America/Phoenix";
                    break;
                case 0:
                    // A zero offset maps to Etc/UTC rather than Etc/GMT-0.
                    ianaId = "Etc/UTC";
                    break;
                default:
                    // Etc/GMT names use the inverted POSIX sign, so an offset of +3 becomes
                    // "Etc/GMT-3" and an offset of -9 becomes "Etc/GMT+9".
                    ianaId = $"Etc/GMT{(offset.Hours < 0 ? "+" : "-")}{Math.Abs(offset.Hours)}";
                    break;
            }
            // Every whole-hour offset with no transition gets an ID, so this path never returns
            // false.
            return true;

        }
    }

    /// <summary>
    /// Tries to match the .NET TimeZoneInfo ID to the Iana ID
    /// </summary>
    /// <param name="ianaId">The given IANA timezone ID</param>
    /// <param name="windowsId">The best matching .NET TimeZoneInfo ID</param>
    /// <returns>True if windowsId is the best match</returns>
    public static bool TryIanaToLocalWindowsId(string ianaId, out string windowsId)
    {
        // get the local zones
        var localIds = TimeZoneInfo.GetSystemTimeZones().Select(e => e.Id).ToHashSet();

        // try the exact win mapping from the TimeZoneConverter library first
        if (TZConvert.TryIanaToWindows(ianaId, out windowsId))
        {
            // if mapping exists then return true
            if (localIds.Contains(windowsId)) return true;
        }

        // otherwise try the win mapping from the .NET runtime
        return TimeZoneInfo.TryConvertIanaIdToWindowsId(ianaId, out windowsId) && localIds.Contains(windowsId);

    }

    /// <summary>
    /// tries to match the given timezone with the .NET system standard name
    /// or the .NET TimeZoneInfo ID
    /// </summary>
    /// <param name="name">platform free ID</param>
    /// <returns>the best matching .net timezoneinfo</returns>
    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="TimeZoneNotFoundException"></exception>
    public static TimeZoneInfo FindTimeZoneByStandardName(this string name)
    {
        // Null and empty input are both rejected before any scanning starts.
        if (string.IsNullOrEmpty(name))
            throw new ArgumentNullException(nameof(name));

        // An ID first (Windows IDs are taken on Linux too): a standard name is shared by several zones.
        if (TimeZoneInfo.TryFindSystemTimeZoneById(name, out var byId))
            return byId;

        // The scan follows the order of the system list, so the first zone matching by either
        // field wins.
        foreach (var tzi in System.TimeZoneInfo.GetSystemTimeZones())
        {
            // Both the ID and the StandardName are compared with current-culture case-insensitive
            // rules, so "utc" matches "UTC".
            if (string.Equals(tzi.Id, name, StringComparison.CurrentCultureIgnoreCase) ||
                string.Equals(tzi.StandardName, name, StringComparison.CurrentCultureIgnoreCase))
            {
                return tzi;
            }
        }
        // The exception carries no message naming the requested zone.
        throw new TimeZoneNotFoundException();
    }

    /// <summary>
    /// Gets the Standard Time Abbreviation from the TimeZoneInfo
    /// </summary>
    /// <param name="tzInfo">the TimeZoneInfo to be checked</param>
    /// <returns>the standard time abbreviation</returns>
    public static string GetStandardAbbreviation(this TimeZoneInfo tzInfo) =>
            string.Join("", tzInfo.StandardName.Split(' ').Select(e => e.First()));

    /// <summary>
    /// Gets the Daylight Time Abbreviation from the TimeZoneInfo
    /// </summary>
    /// <param name="tzInfo">the TimeZoneInfo to be checked</param>
    /// <returns>the daylight time abbreviation</returns>
    public static string GetDaylightAbbreviation(this TimeZoneInfo tzInfo) =>
            string.Join("", tzInfo.DaylightName.Split(' ').Select(e => e.First()));

    /// <summary>
    /// Gets the POSIX timezone definition from the TimeZoneInfo
    /// <para>More info: man tzset 3</para>
    /// </summary>
    /// <param name="tzInfo">the TimeZoneInfo to be checked</param>
    /// <returns>the POSIX timezone definition</returns>
    public static string GetPOSIXTimezone(this TimeZoneInfo tzInfo)
    {
        // The current wall time in the target zone is used only to choose which adjustment rule is
        // in force.
        DateTime serverTime = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, tzInfo);
        //POSIX string minus the "TZ=" prefix
        var retVal = $"{GetStandardAbbreviation(tzInfo)}{ToPosixOffset(tzInfo.BaseUtcOffset)}";
        // Zones without daylight saving produce just the abbreviation and hours; for example, a
        // StandardName of "Eastern Standard Time" with a base offset of -5 gives "EST5".
        if (tzInfo.SupportsDaylightSavingTime)
        {
            // Rules are matched by their DateStart and DateEnd range; the first rule covering the
            // current local time is used.
            TimeZoneInfo.AdjustmentRule adjustmentRule = tzInfo.GetAdjustmentRules().FirstOrDefault(e => serverTime >= e.DateStart && serverTime <= e.DateEnd);
            // With no rule covering now, the string keeps only the standard part even for a zone
            // that supports daylight saving.
            if (adjustmentRule != null)
            {
                // The daylight offset is the base offset plus the rule's delta, for example -5h +
                // 1h = -4h, which appends "EDT4".
                TimeSpan offsetWithDst = tzInfo.BaseUtcOffset + adjustmentRule.DaylightDelta;
                retVal += $"{GetDaylightAbbreviation(tzInfo)}{ToPosixOffset(offsetWithDst)}";
                // POSIX Mm.w.d/time fields come straight from TransitionTime: month, week (5
                // meaning the last), and DayOfWeek as 0 for Sunday; a start on the second Sunday
                // of March at 2 AM renders ",M3.2.0/2:00:00".
                retVal += $",M{adjustmentRule.DaylightTransitionStart.Month}.{adjustmentRule.DaylightTransitionStart.Week}.{(int)adjustmentRule.DaylightTransitionStart.DayOfWeek}/{adjustmentRule.DaylightTransitionStart.TimeOfDay.ToString("H:mm:ss")}";
                // The end transition uses the same layout, so a US-style rule yields
                // "EST5EDT4,M3.2.0/2:00:00,M11.1.0/2:00:00" overall.
                retVal += $",M{adjustmentRule.DaylightTransitionEnd.Month}.{adjustmentRule.DaylightTransitionEnd.Week}.{(int)adjustmentRule.DaylightTransitionEnd.DayOfWeek}/{adjustmentRule.DaylightTransitionEnd.TimeOfDay.ToString("H:mm:ss")}";
            }
        }
        return retVal;
    }

    private static string ToPosixOffset(TimeSpan offset)
    {
        // POSIX offsets are inverted: zones east of UTC carry a leading minus sign.
        var sign = offset > TimeSpan.Zero ? "-" : "";
        var abs = offset.Duration();
        return abs.Minutes != 0
            ? $"{sign}{(int)abs.TotalHours}:{abs.Minutes:D2}"
            : $"{sign}{(int)abs.TotalHours}";
    }
}
