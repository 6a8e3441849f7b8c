/*
 * Defines the request for creating an output time zone in one or more partitions, along with the
 * per-day time span entries it carries. Attributes check the partition list, name and description.
 * Validate hands off to ValidateTimeSpans, which groups spans by weekday, sorts each day by start
 * minute and walks it to confirm the spans chain from 0 to 1439. Every failure is collected, so
 * one request can yield several messages rather than stopping at the first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using CommonValidators;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.NCE;

namespace ProtectorNet.WebServices.OutputTimeZonesService
{
    /// <summary>
    /// The time span structure for Time zones
    /// Each Time-span MUST start where the last End time-span ended.  Time is in minutes and 00:00 to 23:59 is defined as 0 to 1439
    /// Every day (Sunday - Saturday) MUST be defined, and start at Zero and end at 1439, using the rule above.
    /// Maximum of 11 time spans for every day of the week
    /// </summary>
    public class OutputTimeSpanRequest
    {
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        public int StartTime { get; set; }
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        public int StopTime { get; set; }
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        public OutputTimeZoneMode Mode { get; set; }
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        public DayOfWeek DayOfWeek { get; set; }
    }

    public class AddOutputTimeZone : IValidatableObject
    {
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [Description("Unique Ids of the partitions to add this Output time zone to")]
        public int[] PartitionIds { get; set; }        
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [StringLength(60, MinimumLength = 2, ErrorMessageResourceName = nameof(Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidatorAttribute('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        public string Name { get; set; }
        [StringLength(255, ErrorMessageResourceName = nameof(Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidatorAttribute('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~')]
        public string Description { get; set; }

        /// <summary>
        /// The property has only a getter and starts empty, so spans are added to this list rather
        /// than replacing it; an empty list is reported as NoTimespanProvided.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        public List<OutputTimeSpanRequest> TimeSpans { get; } = new List<OutputTimeSpanRequest>();

        /// <summary>
        /// Returns every message from ValidateTimeSpans unchanged; when nothing fails, this is a
        /// single ValidationResult.Success entry.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var combinedResults = new List<ValidationResult>();

            combinedResults.AddRange(ValidateTimeSpans());

            return combinedResults;
        }           

        private IEnumerable<ValidationResult> ValidateTimeSpans()
        {
            // Spans are grouped per day and the days are walked in enum order, Sunday (0) through
            // Saturday (6). A day with no spans gets no group, so it is reported after the groups.
            var timeSpanList = TimeSpans.GroupBy(a => a.DayOfWeek).OrderBy(a => (int)a.Key);
            DayOfWeek currentDayOfWeek = DayOfWeek.Sunday;
            var combinedResults = new List<ValidationResult>();

            if (TimeSpans != null && TimeSpans.Count > 0)
            {
                foreach (var timeSpanDays in timeSpanList)
                {
                    // Sorting by StartTime makes arrival order irrelevant: Sunday spans 600-1439
                    // and 0-599 are walked as 0-599 then 600-1439.
                    var dailyTimespanList = timeSpanDays.OrderBy(a => a.StartTime);
                    // time is the start minute the next span must have, and nextTime is the stop
                    // of the span just read; both reset for each day.
                    int time = 0;
                    int nextTime = 0;

                    // More than 11 spans on one day is reported with the limit, the day and the
                    // actual count, but the spans are still walked and checked.
                    if (dailyTimespanList.Count() > 11)
                        combinedResults.Add(new ValidationResult(string.Format(Validation.TimeZoneSpansExceeded, 11, timeSpanDays.Key, dailyTimespanList.Count())));

                    foreach (var timeSpan in dailyTimespanList)
                    {
                        var startTime = timeSpan.StartTime;
                        // Each span must start one minute after the previous stop. With 0-599 then
                        // 601-1439, time is 600 when the second span is read, so the message gives
                        // 600 expected and 601 found; an overlap such as 0-599 then 550-1439 fails
                        // the same way.
                        if (startTime != time)
                            combinedResults.Add(new ValidationResult(string.Format(Validation.TimeSpanInvalidStartTime, time, startTime, timeSpan.DayOfWeek)));
                        nextTime = timeSpan.StopTime;

                        if (nextTime >= 1439)
                        {
                            if (currentDayOfWeek < DayOfWeek.Saturday)
                                currentDayOfWeek++;
                        }
                        // Stop minutes are inclusive: a span ending at 599 covers minute 599, so
                        // the next span must start at 600.
                        time = nextTime + 1;
                    }
                    // The day's last stop must be exactly 1439 (23:59), otherwise the day is reported
                    // as not ending at 23:59.
                    if (nextTime != 1439)
                    {
                        combinedResults.Add(new ValidationResult(string.Format(Validation.TimeSpanInvalidStopTime, nextTime, timeSpanDays.Key)));
                        nextTime = 0;
                    }
                }
                // Days absent from the grouping are found by set difference against all seven
                // DayOfWeek values, and each one gets the stop-time message with a stop of 0.
                foreach (var missingDay in Enum.GetValues<DayOfWeek>().Except(timeSpanList.Select(a => a.Key)))
                    combinedResults.Add(new ValidationResult(string.Format(Validation.TimeSpanInvalidStopTime, 0, missingDay)));
            }
            else combinedResults.Add(new ValidationResult(Validation.NoTimespanProvided, new[] { nameof(TimeSpans) }));
            if (combinedResults.Count == 0)
                combinedResults.Add(ValidationResult.Success);
            return combinedResults;
        }
    }
}
