using ProtectorNet.CommonActors;

namespace ProtectorNet.DateHelpers
{
    public class NextOccurenceCalculator
    {
        private readonly ITimeProvider _timeProvider;
        public NextOccurenceCalculator(ITimeProvider timeProvider)
        {
            _timeProvider = timeProvider;
        }

        public DateTime? CalculateNextOccurence(TimeZoneInfo tz, DayOfWeekMultiSelection dowm, int localHour, int localMinute, TimeSpan ts)
        {
            // Performed in the given time zone
            DateTime now = TimeZoneInfo.ConvertTime(_timeProvider.UtcNow(), TimeZoneInfo.Utc, tz);

            // Today's date at the requested local time, which may already be in the past.
            DateTime requestedTime = now.Date
                .AddHours(localHour)
                .AddMinutes(localMinute);


            List<DayOfWeek> DaysOfWeek = CalculateDaysOfWeek(dowm);
            // Returns null only when the selection yields no weekdays, which the
            // None-means-every-day rule prevents for plain flags.
            if (DaysOfWeek.Count == 0)
                return null;

            // Recalibrate the time. Maybe some period of say, every two minutes we check, and the occurence happened in
            // between those two checks. Looking at you, DST.

            bool OccurenceFound = false;
            DateTime potential = requestedTime;
            // Don't judge, this works.
            bool incremented = false;
            // No reason to increment by one minute, but whatever.
            TimeSpan minuteRecalibration = ts == TimeSpan.Zero ? TimeSpan.FromDays(1) : ts;
            while (!OccurenceFound)
            {
                // Stops at the first candidate strictly after now on a selected weekday; equal to
                // now is skipped.
                if (potential > now && DaysOfWeek.Contains(potential.DayOfWeek))
                {
                    break;
                }

                int prevDay = potential.Day;
                // If we just incremented, don't check again
                if (!incremented)
                {
                    // Unselected days jump a whole day; selected days advance by the recalibration
                    // step.
                    if (!DaysOfWeek.Contains(potential.DayOfWeek))
                        potential = potential.AddDays(1);
                    else potential = potential.Add(minuteRecalibration);
                }
                incremented = false;

                // New day, reset time.
                if (prevDay != potential.Day)
                {
                    // Unless we hit a bullseye, day reset time to given time
                    if (potential > now && DaysOfWeek.Contains(potential.DayOfWeek) && potential.Hour == localHour && potential.Minute == localMinute)
                    {
                        break;
                    }
                    // Otherwise snaps to the requested time on the following whole day counted
                    // from requestedTime; e.g. 1.4 days later gives requestedTime plus 2 days.
                    potential = requestedTime.AddDays(Math.Floor((potential - requestedTime).TotalDays) + 1);
                    // Marks the snap so the next pass tests this candidate before moving again.
                    incremented = true;
                }

            }

            // time zone bug -- never keep local
            // A wall time skipped by a spring-forward change is read with the standard offset.
            if (tz.IsInvalidTime(potential))
                return DateTime.SpecifyKind(potential - tz.BaseUtcOffset, DateTimeKind.Utc);
            return TimeZoneInfo.ConvertTimeToUtc(potential, tz);
        }

        private static List<DayOfWeek> CalculateDaysOfWeek(DayOfWeekMultiSelection dowm)
        {
            List<DayOfWeek> DaysOfWeek = new List<DayOfWeek>();
            // Every Day
            if (dowm == DayOfWeekMultiSelection.None) DaysOfWeek.AddRange(new DayOfWeek[] { DayOfWeek.Sunday, DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday });
            if ((dowm & DayOfWeekMultiSelection.Sunday) == DayOfWeekMultiSelection.Sunday) DaysOfWeek.Add(DayOfWeek.Sunday);
            if ((dowm & DayOfWeekMultiSelection.Monday) == DayOfWeekMultiSelection.Monday) DaysOfWeek.Add(DayOfWeek.Monday);
            if ((dowm & DayOfWeekMultiSelection.Tuesday) == DayOfWeekMultiSelection.Tuesday) DaysOfWeek.Add(DayOfWeek.Tuesday);
            if ((dowm & DayOfWeekMultiSelection.Wednesday) == DayOfWeekMultiSelection.Wednesday) DaysOfWeek.Add(DayOfWeek.Wednesday);
            if ((dowm & DayOfWeekMultiSelection.Thursday) == DayOfWeekMultiSelection.Thursday) DaysOfWeek.Add(DayOfWeek.Thursday);
            if ((dowm & DayOfWeekMultiSelection.Friday) == DayOfWeekMultiSelection.Friday) DaysOfWeek.Add(DayOfWeek.Friday);
            if ((dowm & DayOfWeekMultiSelection.Saturday) == DayOfWeekMultiSelection.Saturday) DaysOfWeek.Add(DayOfWeek.Saturday);

            return DaysOfWeek;
        }
    }
}
