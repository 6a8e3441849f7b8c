using System.Globalization;

namespace ProtectorNet.Data.Helpers
{
    public static class DateHelpers
    {
        /// <summary>
        /// Given a date, DayOfWeek, and DateInterval specification, find the next occurence of DayOfWeek
        /// during the time period specified by DateInterval
        /// </summary>
        /// <param name="date">Date to search.</param>
        /// <param name="dow">DayOfWeek to search for.</param>
        /// <param name="interval">Search timeframe to search for.</param>
        /// <returns>The DateTime of the next occurence.</returns>
        /// <exception cref="InvalidOperationException">Shouldnt get past switch statement.</exception>
        public static DateTime FindNextOccurenceOf(this DateTime date, DayOfWeek dow, DateInterval interval)
        {
            // The time of day and Kind are kept, so every result carries the input's hour, minute
            // and second.
            DateTime firstDayOfMonth = new DateTime(date.Year, date.Month, 1, date.Hour, date.Minute, date.Second, date.Kind);

            switch (interval)
            {
                case DateInterval.Last:
                    // Moves to the last day of the month, then walks backwards until the weekday
                    // matches; seven steps always suffice.
                    firstDayOfMonth = firstDayOfMonth.AddMonths(1).AddDays(-1);
                    int maxDaysInMonth = DateTime.DaysInMonth(firstDayOfMonth.Year, firstDayOfMonth.Month);

                    for (int i = 0; i < maxDaysInMonth; i++)
                    {
                        DateTime current = firstDayOfMonth.AddDays(i * -1);
                        if (current.DayOfWeek == dow)
                            return current;
                    }

                    break;
                case DateInterval.First:
                case DateInterval.Second:
                case DateInterval.Third:
                case DateInterval.Fourth:
                    return FindNextOccurenceByInterval(firstDayOfMonth, dow, interval);
                default:
                    throw new InvalidOperationException("Shouldnt have got this far");
            }

            throw new InvalidOperationException("Shouldnt have got this far");
        }

        /// <summary>
        /// Same as above, just cleaner looking to sepearte this into it's own function.
        /// </summary>
        /// <exception cref="InvalidOperationException">Shouldnt get past loop.</exception>
        private static DateTime FindNextOccurenceByInterval(DateTime date, DayOfWeek dow, DateInterval interval)
        {
            // Relies on the enum order: First is 1 through Fourth is 4, so Third on Mondays counts
            // the third Monday.
            int intervalValue = (int)interval;
            // Scans at most interval*7 days from the 1st; the nth weekday always falls within the
            // first n weeks, so the trailing throw is not reached for valid input.
            for (int i = 0, occurences = 0; i < intervalValue * 7; i++)
            {
                DateTime possible = date.AddDays(i);
                if (possible.DayOfWeek == dow)
                    occurences++;
                if (occurences == intervalValue)
                    return possible;
            }

            throw new InvalidOperationException("Shouldnt have got this far");
        }

        /// <summary>
        /// Calculated the Week of Month for a specific time given time.
        /// </summary>
        /// <param name="time">DateTime to get Month Week from.</param>
        /// <returns>The Week In the Month (not part of year).</returns>
        public static int GetWeekInMonth(this DateTime time)
        {
            // Week numbers come from ISO weeks (Monday start), so day 1 of a month is week 1 even
            // if it is a Sunday.
            int currentWeek = (time.Day - 1 + ((int)new DateTime(time.Year, time.Month, 1).DayOfWeek + 6) % 7) / 7;
            // Counting Monday-start weeks from the 1st keeps the result positive across a year
            // boundary.
            return currentWeek + 1;
        }
    }
}
