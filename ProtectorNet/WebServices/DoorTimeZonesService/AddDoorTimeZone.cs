/*
 * Request models for creating a door time zone and for replacing its spans, validated by data
 * annotations plus a custom pass over the spans. Both models group their spans by weekday and sort
 * each day's spans by start time. Each day must then run from 0 with every start one after the
 * previous stop, end at 1439 or later, and hold at most 40 spans. Validate forwards to
 * ValidateTimeSpans, which collects every error rather than stopping at the first one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ProtectorNet.Controllers.Gen1.Abstract;
using Validation = ProtectorNet.Lang.Validation;

namespace ProtectorNet.WebServices.DoorTimeZonesService
{
    /// <summary>
    /// One span on a single weekday; StartTime and StopTime act as inclusive bounds, because the
    /// next span that day must start at StopTime + 1.
    /// </summary>
    public class DoorTimeSpanRequest
    {
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int StartTime { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int StopTime { get; set; }

        /// <summary>
        /// Mode is carried along but is not looked at by the span checks below.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public DoorTimeZoneMode Mode { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public DayOfWeek DayOfWeek { get; set; }
    }

    /// <summary>
    /// Creation request with a name, an optional description, partition ids and the spans for each
    /// day.
    /// </summary>
    public class AddDoorTimeZone : IValidatableObject
    {
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int[] PartitionIds { get; set; }

        /// <summary>
        /// Name must be 2 to 60 characters long and contain none of the listed symbols; the comma
        /// is barred here but allowed in Description.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(60, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation), MinimumLength = 2)]
        [CommonValidators.MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        public string Name { get; set; }

        /// <summary>
        /// Optional, at most 255 characters, with the same forbidden symbols as Name except the
        /// comma.
        /// </summary>
        [StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [CommonValidators.MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~')]
        public string Description { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public List<DoorTimeSpanRequest> TimeSpans { get; set; }

        /// <summary>
        /// The result holds either the span errors or one ValidationResult.Success entry.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> results = new List<ValidationResult>();
            results.AddRange(ValidateTimeSpans());
            return results;
        }

        private IEnumerable<ValidationResult> ValidateTimeSpans()
        {
            // The grouping is deferred and runs when the loop below enumerates it; days are
            // visited from Sunday (0) to Saturday (6). Only days that have spans are checked, so a
            // day with no spans raises no error.
            var groupedRequests = TimeSpans.GroupBy(a => a.DayOfWeek).OrderBy(a => (int)a.Key);

            List<ValidationResult> results = new List<ValidationResult>();

            // An empty list is reported once, against the TimeSpans member, rather than per day.
            if (TimeSpans != null && TimeSpans.Count > 0)
            {
                foreach (var groupedRequest in groupedRequests)
                {
                    // Sorting lets spans arrive in any order. Two spans with the same start cannot
                    // both pass: with 0–599 twice, the second is compared with 600 and fails.
                    var timespans = groupedRequest.OrderBy(a => a.StartTime);

                    // Both counters are reset per day, so each day's first span must start at 0.
                    int previousStopTime = 0;
                    int stopTime = 0;

                    // Exceeding 40 spans reports the limit, the day and the actual count, but the
                    // day is still checked, so more errors can follow for it.
                    if (timespans.Count() > 40)
                    {
                        results.Add(new ValidationResult(string.Format(Validation.TimeZoneSpansExceeded, 40, groupedRequest.Key, timespans.Count())));
                    }
                    foreach (var timespan in timespans)
                    {
                        var startTime = timespan.StartTime;
                        // Each span must start one after the previous stop. For example, 0–599
                        // then 600–1439 passes, but 0–599 then 601–1439 reports that 600 was
                        // expected and 601 was found.
                        if (startTime != previousStopTime)
                        {
                            results.Add(new ValidationResult(string.Format(Validation.TimeSpanInvalidStartTime, previousStopTime, startTime, timespan.DayOfWeek)));
                        }

                        // After the loop, stopTime holds the stop of the latest-starting span,
                        // which the end-of-day check uses.
                        stopTime = timespan.StopTime;
                        previousStopTime = stopTime + 1;
                    }

                    // The last span of each day must reach 1439; otherwise the error names the
                    // actual stop time and the day.
                    if (stopTime < 1439)
                    {
                        // For example, a Monday whose last span stops at 1438 reports 1438 and
                        // Monday; a stop of 1439 or any greater value passes.
                        results.Add(new ValidationResult(string.Format(Validation.TimeSpanInvalidStopTime, stopTime, groupedRequest.Key)));
                        stopTime = 0;
                    }

                }
            }
            else
            {
                results.Add(new ValidationResult(Validation.NoTimespanProvided, new string[] { nameof(TimeSpans) }));
            }
            // With no errors the list still gets one entry, so the returned sequence is never
            // empty.
            if (results.Count == 0)
            {
                results.Add(ValidationResult.Success);
            }
            return results;
        }
    }

    /// <summary>
    /// Replaces the spans of the time zone with this Id. It applies the same span rules as
    /// AddDoorTimeZone through a separate copy of the logic, so a rule change has to be made in
    /// both.
    /// </summary>
    public class UpdateDoorTimeSpans : IValidatableObject
    {
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int Id { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public List<DoorTimeSpanRequest> TimeSpans { get; set; }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> results = new List<ValidationResult>();
            results.AddRange(ValidateTimeSpans(validationContext));
            return results;
        }

        private IEnumerable<ValidationResult> ValidateTimeSpans(ValidationContext validationContext)
        {
            var groupedRequests = TimeSpans.GroupBy(a => a.DayOfWeek).OrderBy(a => (int)a.Key);

            List<ValidationResult> results = new List<ValidationResult>();

            if (TimeSpans != null && TimeSpans.Count > 0)
            {
                foreach (var groupedRequest in groupedRequests)
                {
                    var timespans = groupedRequest.OrderBy(a => a.StartTime);

                    int previousStopTime = 0;
                    int stopTime = 0;

                    if (timespans.Count() > 40)
                    {
                        results.Add(new ValidationResult(string.Format(Validation.TimeZoneSpansExceeded, 40, groupedRequest.Key, timespans.Count())));
                    }
                    foreach (var timespan in timespans)
                    {
                        var startTime = timespan.StartTime;
                        if (startTime != previousStopTime)
                        {
                            results.Add(new ValidationResult(string.Format(Validation.TimeSpanInvalidStartTime, previousStopTime, startTime, timespan.DayOfWeek)));
                        }

                        stopTime = timespan.StopTime;
                        previousStopTime = stopTime + 1;
                    }

                    if (stopTime < 1439)
                    {
                        results.Add(new ValidationResult(string.Format(Validation.TimeSpanInvalidStopTime, stopTime, groupedRequest.Key)));
                        stopTime = 0;
                    }

                }
            }
            else
            {
                results.Add(new ValidationResult(Validation.NoTimespanProvided, new string[] { nameof(TimeSpans) }));
            }
            if (results.Count == 0)
            {
                results.Add(ValidationResult.Success);
            }
            return results;
        }
    }
}
