namespace ProtectorNet
{
    public static class SystemTimeZoneHelper
    {
        /// <summary>
        /// Gets TimeZoneInfo based off the timezone id/standardname.
        /// </summary>
        /// <exception cref="TimeZoneNotFoundException">The system does not have any Timezones.</exception>
        /// <exception cref="ArgumentNullException">Name is null/empty.</exception>
        public static TimeZoneInfo FindTimeZoneByStandardName(this string name)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));

            foreach (TimeZoneInfo tz in TimeZoneInfo.GetSystemTimeZones())
            {
                if (string.Equals(tz.Id, name, StringComparison.CurrentCultureIgnoreCase)
                    || string.Equals(tz.StandardName, name, StringComparison.CurrentCultureIgnoreCase))
                {
                    return tz;
                }
            }

            // Reached when no installed zone matches by Id or StandardName.
            throw new TimeZoneNotFoundException();
        }

    }
}
