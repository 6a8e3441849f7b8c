using CommonValidators;
using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using System.Transactions;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.FloorTimeZonesService
{
    /// <summary>
    /// The FloorTimeSpanDTO, per the API documentation.
    /// </summary>
    public class FloorTimeSpanRequest
    {
        /// <summary>
        /// The starting time of this span.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        public int StartTime { get; set; }
        /// <summary>
        /// The stopping time of this span.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        public int StopTime { get; set; }
        /// <summary>
        /// When the span should take effect.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        public FloorTimeZoneMode Mode { get; set; }
        /// <summary>
        /// The day of the week this timespan is for.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        public DayOfWeek DayOfWeek { get; set; }
    }

    /// <summary>
    /// The AddFloorTimeZone, per the API documentation.
    /// </summary>
    public class AddFloorTimeZone : IValidatableObject
    {
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        public int[] PartitionIds { get; set; }
        /// <summary>
        /// The name of the FloorTimeZone as viewed by the user.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [StringLength(60, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Lang.Validation))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        public string Name { get; set; }
        /// <summary>
        /// The description of the FloorTimeZone as viewed by the user.
        /// </summary>
        [DataMember]
        [StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Lang.Validation))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~' })]
        public string Description { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        public List<FloorTimeSpanRequest> TimeSpans { get; set; }

        /// <summary>
        /// Runs only when the attribute checks pass. The whole result comes from the span checks,
        /// so every span error surfaces here together.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var validationResults = new List<ValidationResult>();
            validationResults.AddRange(ValidateTimeSpans());
            return validationResults;
        }

        /// <summary>
        /// Ensures each TimeSpan is valid based on what was provided.
        /// </summary>
        /// <returns></returns>
        private IEnumerable<ValidationResult> ValidateTimeSpans()
        {
            // Grouping is deferred and null-propagating. tsByDay is null when TimeSpans is null,
            // but it is only enumerated inside the non-empty guard below. Days are ordered by
            // their numeric value, so Sunday is checked first.
            var tsByDay = TimeSpans?.GroupBy(a => a.DayOfWeek).OrderBy(a => (int)a.Key);
            // Shared across all day groups rather than reset per day. Each span that reaches 1439
            // or more advances it, up to Saturday.
            DayOfWeek currentDayOfWeek = DayOfWeek.Sunday;
            List<ValidationResult> validationResults = new();
            if(TimeSpans != null && TimeSpans.Count > 0)
            {
                //For each DayOfWeek group...
                foreach (var timeSpanGroup in tsByDay)
                {
                    //Order TimeSpans of that DayOfWeek by their StartTime...
                    var timeSpanGroupByStartTimeAsc = timeSpanGroup.OrderBy(a => a.StartTime);
                    //Setup some vars for tracking the StartTime/StopTime..
                    int expectedStartTime = 0;
                    // Every group from GroupBy has at least one span, so this is always
                    // overwritten before the end-of-day check.
                    int stopTime = 0;
                    //Ensure no more than 8 timezone spans were provided.
                    if (timeSpanGroupByStartTimeAsc.Count() > 8) validationResults.Add(new ValidationResult(string.Format(Lang.Validation.TimeZoneSpansExceeded, 8, timeSpanGroup.Key, timeSpanGroupByStartTimeAsc.Count())));
                    //For all the time span entries for this time span group, in order of their startTime lowest->highest...
                    foreach (var timeSpan in timeSpanGroupByStartTimeAsc)
                    {
                        // Spans are visited in ascending StartTime, so two spans with the same
                        // start both get visited. The second is then reported, because it cannot
                        // equal the expected start.
                        var currentStartTime = timeSpan.StartTime;
                        //Check if the start time isn't equal to the last EXPECTED startTime...
                        if (currentStartTime != expectedStartTime) validationResults.Add(new ValidationResult(string.Format(Lang.Validation.TimeSpanInvalidStartTime, expectedStartTime, currentStartTime, timeSpan.DayOfWeek)));
                        var currentStopTime = timeSpan.StopTime;
                        // Holds the stop of the last span visited. After the loop, it decides
                        // whether the day reached 1439.
                        stopTime = currentStopTime;
                        //If we're reporting an end of day...
                        if (currentStopTime >= 1439)
                        {
                            //...move on to the next day of the week if it's not the last one.
                            if (currentDayOfWeek < DayOfWeek.Saturday) currentDayOfWeek++;
                        }
                        // Spans must be contiguous, with each one starting one past the previous
                        // stop. For example, spans 0–599 and 600–1439 pass: the expected starts
                        // are 0 and then 600, and the final stop is 1439. A span 0–599 followed by
                        // 650–1439 reports that 600 was expected and 650 was found.
                        expectedStartTime = stopTime + 1;
                    }
                    //Ensure the day's spans reach the end of the day.
                    if (stopTime < 1439) { validationResults.Add(new ValidationResult(string.Format(Lang.Validation.TimeSpanInvalidStopTime, stopTime, timeSpanGroup.Key))); stopTime = 0; }
                    //Repeat until all these days of the week are validated.
                }
            }
            else validationResults.Add(new ValidationResult(Lang.Validation.NoTimespanProvided, new string[]{nameof(TimeSpans) }));
            // Callers get one entry equal to ValidationResult.Success when nothing failed, instead
            // of an empty sequence.
            if (validationResults.Count == 0) validationResults.Add(ValidationResult.Success);
            return validationResults;
        }
    }

    /// <summary>
    /// The UpdateFloorTimeSpans per the API documentation.
    /// </summary>
    public class UpdateFloorTimeSpans : IValidatableObject
    {
        /// <summary>
        /// An int always has a value, so Required never fails here. Zero and negative ids pass this
        /// attribute.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        public int Id { get; set; }
        /// <summary>
        /// The list is created with the object and has no setter, so Required always sees a
        /// non-null list. An empty list is caught by the NoTimespanProvided check instead.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        public List<FloorTimeSpanRequest> TimeSpans { get; } = new List<FloorTimeSpanRequest>();

        /// <summary>
        /// Same rules as AddFloorTimeZone: at most 8 spans per day, each day's spans contiguous
        /// from 0, and each day ending at 1439 or later.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var validationResults = new List<ValidationResult>();
            validationResults.AddRange(ValidateTimeSpans());
            return validationResults;
        }

        /// <summary>
        /// Ensures each TimeSpan is valid based on what was provided.
        /// </summary>
        /// <returns></returns>
        private IEnumerable<ValidationResult> ValidateTimeSpans()
        {
            // Deferred and null-propagating, as in AddFloorTimeZone. Days are ordered by their
            // numeric value, starting from Sunday.
            var tsByDay = TimeSpans?.GroupBy(a => a.DayOfWeek).OrderBy(a => (int)a.Key);
            // Shared across day groups. Each span stopping at 1439 or more advances it, up to
            // Saturday.
            DayOfWeek currentDayOfWeek = DayOfWeek.Sunday;
            List<ValidationResult> validationResults = new();
            if (TimeSpans != null && TimeSpans.Count > 0)
            {
                //For each DayOfWeek group...
                foreach (var timeSpanGroup in tsByDay)
                {
                    //Order TimeSpans of that DayOfWeek by their StartTime...
                    var timeSpanGroupByStartTimeAsc = timeSpanGroup.OrderBy(a => a.StartTime);
                    //Setup some vars for tracking the StartTime/StopTime..
                    int expectedStartTime = 0;
                    // Always overwritten, because a group from GroupBy is never empty.
                    int stopTime = 0;
                    //Ensure no more than 8 timezone spans were provided.
                    if (timeSpanGroupByStartTimeAsc.Count() > 8) validationResults.Add(new ValidationResult(string.Format(Lang.Validation.TimeZoneSpansExceeded, 8, timeSpanGroup.Key, timeSpanGroupByStartTimeAsc.Count())));
                    //For all the time span entries for this time span group, in order of their startTime lowest->highest...
                    foreach (var timeSpan in timeSpanGroupByStartTimeAsc)
                    {
                        var currentStartTime = timeSpan.StartTime;
                        //Check if the start time isn't equal to the last EXPECTED startTime...
                        if (currentStartTime != expectedStartTime) validationResults.Add(new ValidationResult(string.Format(Lang.Validation.TimeSpanInvalidStartTime, expectedStartTime, currentStartTime, timeSpan.DayOfWeek)));
                        var currentStopTime = timeSpan.StopTime;
                        stopTime = currentStopTime;
                        //If we're reporting an end of day...
                        if (currentStopTime >= 1439)
                        {
                            //...move on to the next day of the week if it's not the last one.
                            if (currentDayOfWeek < DayOfWeek.Saturday) currentDayOfWeek++;
                        }
                        // The next span on the same day must start exactly one past this stop. For
                        // example, a stop of 599 requires the next start to be 600.
                        expectedStartTime = stopTime + 1;
                    }
                    //Ensure the day's spans reach the end of the day.
                    if (stopTime < 1439) { validationResults.Add(new ValidationResult(string.Format(Lang.Validation.TimeSpanInvalidStopTime, stopTime, timeSpanGroup.Key))); stopTime = 0; }
                    //Repeat until all these days of the week are validated.
                }
            }
            else validationResults.Add(new ValidationResult(Lang.Validation.NoTimespanProvided, new string[] { nameof(TimeSpans) }));
            // When nothing failed, a single ValidationResult.Success entry is returned rather than
            // an empty sequence.
            if (validationResults.Count == 0) validationResults.Add(ValidationResult.Success);
            return validationResults;
        }
    }

    /// <summary>
    /// Paging comes from the generic base. PartitionId is optional and may be left null.
    /// </summary>
    public class QueryFloorTimeZones : GenericPagedRequest<Db.FloorTimeZone>
    {
        public int? PartitionId { get; set; }
    }
}
