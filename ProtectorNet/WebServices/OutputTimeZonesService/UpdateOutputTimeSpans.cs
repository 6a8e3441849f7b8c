/*
 * Defines the request that replaces the time spans of an existing output time zone identified by
 * Id. Its validation walks the spans as the add request does: grouped by weekday, ordered by start
 * minute, each start equal to the previous stop plus one, at most 11 per day, each day ending at
 * 1439, and all seven days present. Every problem becomes its own ValidationResult.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.NCE;

namespace ProtectorNet.WebServices.OutputTimeZonesService
{
    public class UpdateOutputTimeSpans: IValidatableObject
    {
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        public int Id { get; set; }
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        public List<OutputTimeSpanRequest> TimeSpans { get; } = new List<OutputTimeSpanRequest>();

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var combinedResults = new List<ValidationResult>();

            combinedResults.AddRange(ValidateTimeSpans());

            return combinedResults;
        }

        private IEnumerable<ValidationResult> ValidateTimeSpans()
        {
            // Days are checked Sunday (0) to Saturday (6); a day that does not appear in TimeSpans
            // is reported after them.
            var timeSpanList = TimeSpans.GroupBy(a => a.DayOfWeek).OrderBy(a => (int)a.Key);
            DayOfWeek currentDayOfWeek = DayOfWeek.Sunday;
            var combinedResults = new List<ValidationResult>();

            // An empty list skips the per-day walk entirely, giving one NoTimespanProvided result
            // instead of seven missing-day messages.
            if (TimeSpans != null && TimeSpans.Count > 0)
            {
                foreach (var timeSpanDays in timeSpanList)
                {
                    var dailyTimespanList = timeSpanDays.OrderBy(a => a.StartTime);
                    int time = 0;
                    int nextTime = 0;

                    if (dailyTimespanList.Count() > 11)
                        combinedResults.Add(new ValidationResult(string.Format(Validation.TimeZoneSpansExceeded, 11, timeSpanDays.Key, dailyTimespanList.Count())));

                    foreach (var timeSpan in dailyTimespanList)
                    {
                        var startTime = timeSpan.StartTime;
                        // With 0-719 then 720-1439, the second start matches time 720; a second
                        // start of 700 would be reported with 720 expected and 700 found.
                        if (startTime != time)
                            combinedResults.Add(new ValidationResult(string.Format(Validation.TimeSpanInvalidStartTime, time, startTime, timeSpan.DayOfWeek)));
                        nextTime = timeSpan.StopTime;

                        if (nextTime >= 1439)
                        {
                            if (currentDayOfWeek < DayOfWeek.Saturday)
                                currentDayOfWeek++;
                        }
                        // Stops are inclusive, so the following span has to begin at nextTime plus
                        // one.
                        time = nextTime + 1;
                    }
                    // A day whose last span stops before or after 1439 does not end at the end of
                    // the day and is rejected.
                    if (nextTime != 1439)
                    {
                        combinedResults.Add(new ValidationResult(string.Format(Validation.TimeSpanInvalidStopTime, nextTime, timeSpanDays.Key)));
                        nextTime = 0;
                    }
                }
                foreach (var missingDay in Enum.GetValues<DayOfWeek>().Except(timeSpanList.Select(a => a.Key)))
                    combinedResults.Add(new ValidationResult(string.Format(Validation.TimeSpanInvalidStopTime, 0, missingDay)));
            }
            else combinedResults.Add(new ValidationResult(Validation.NoTimespanProvided, new[] { nameof(TimeSpans) }));
            // Callers get a one-item list holding ValidationResult.Success when every check
            // passes.
            if (combinedResults.Count == 0)
                combinedResults.Add(ValidationResult.Success);
            return combinedResults;
        }
    }
}
