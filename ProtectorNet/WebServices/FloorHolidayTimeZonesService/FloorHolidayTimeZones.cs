namespace ProtectorNet.WebServices.FloorHolidayTimeZonesService
{
    using ProtectorNet.Controllers.Gen1.Abstract;
    using ProtectorNet.Lang;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    
    /// <summary>
    /// A class representing a holiday timespan request.
    /// </summary>
    public class FloorHolidayTimeSpanRequest
    {
        /// <summary>
        /// The holiday start time.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int StartTime { get; set; }
        
        /// <summary>
        /// The holiday stop time.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int StopTime { get; set; }

        /// <summary>
        /// The Holiday mode
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public FloorTimeZoneMode Mode { get; set; }
    }

    /// <summary>
    /// A class representing a request to add a new holiday time zone.
    /// </summary>
    public class AddFloorHolidayTimeZone : IValidatableObject
    {
        /// <summary>
        /// The required list of partition ids that will be associated with this floor holiday timezone
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int[] PartitionIds { get; set; }

        /// <summary>
        /// The floor holiday timezone's name.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [System.ComponentModel.DataAnnotations.StringLength(60,
            MinimumLength = 2,
            ErrorMessageResourceName = "AttributeStringLength",
            ErrorMessageResourceType = typeof(Lang.Validation))]
        [CommonValidators.MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        public string Name { get; set; }

        /// <summary>
        /// The floor holiday timezone's description.
        /// </summary>
        [System.ComponentModel.DataAnnotations.StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [CommonValidators.MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~')]
        public string? Description { get; set; }
        
        /// <summary>
        /// The holiday timezone's timespans.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public List<FloorHolidayTimeSpanRequest> TimeSpans { get; set; }
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();

            results.AddRange(ValidateTimeSpans());

            return results;
        }

        private IEnumerable<ValidationResult> ValidateTimeSpans()
        {
            var results = new List<ValidationResult>();

            if (TimeSpans is not null && TimeSpans.Count > 0)
            {
                // The count check only adds an error and does not stop the checks below, so five
                // spans can also produce start or stop errors.
                if (TimeSpans.Count > 4u)
                    results.Add(new ValidationResult(String.Format(Validation.HolidayTimeSpansExceeded,
                                  4u, TimeSpans.Count)));

                // The first span must start at 0, so the spans cover the day from its first unit
                // with no gaps.
                int validStart = 0;
                // The loop runs at least once in this branch, so this starting value is always
                // overwritten before the check after the loop.
                int validStop = 0;
                
                /* Validate contiguous start/stop times */
                foreach (var timespan in TimeSpans)
                {
                    var start = timespan.StartTime;

                    // A wrong start is reported but does not reset the chain; the next expected
                    // start still comes from this span's stop. Every span whose start breaks the
                    // chain adds its own error.
                    if (start != validStart)
                        results.Add(new ValidationResult(String.Format(Validation.HolidayTimeSpansInvalidStart, validStart, start)));

                    var stop = timespan.StopTime;
                    validStop = stop;
                    // The next span must start one unit after this stop, so 0–479 followed by
                    // 480–1439 passes, while 0–479 followed by 481–1439 reports that 480 was
                    // expected and 481 was found.
                    validStart = validStop + 1;
                }

                // Only the last span's stop is checked here, and it must be at least 1439. Earlier
                // stops are only used to work out the next expected start, and no stop is compared
                // with its own span's start.
                if (validStop < 1439)
                {
                    results.Add(new ValidationResult(String.Format(Validation.HolidayTimeSpansInvalidStop, validStop)));
                }
            }
            else
            {
                // A null list and an empty list give the same error, tied to the TimeSpans member.
                // No count, start or stop checks run in that case.
                results.Add(new ValidationResult(Validation.NoTimespanProvided, new[] { "TimeSpans" }));
            }

            // Success is added only when no other result was recorded, so it never appears next to
            // an error.
            if (results.Count == 0)
                results.Add(ValidationResult.Success!);

            return results;
        }
    }

    /// <summary>
    /// A class representing a request to update a holiday timespans belonging to a holiday time zone.
    /// </summary>
    public class UpdateFloorHolidayTimeSpans : IValidatableObject
    {
        /// <summary>
        /// The holiday timezone's id.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int Id { get; set; }
        
        /// <summary>
        /// The holiday timezone's timespans.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public List<FloorHolidayTimeSpanRequest> TimeSpans { get; } = new();
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();

            results.AddRange(ValidateTimeSpans());

            return results;
        }

        private IEnumerable<ValidationResult> ValidateTimeSpans()
        {
            var results = new List<ValidationResult>();

            // TimeSpans is created empty and has no setter, so the empty-list error applies when
            // no spans are added to it.
            if (TimeSpans is not null && TimeSpans.Count > 0)
            {
                // Same limit of four spans as in AddFloorHolidayTimeZone; the remaining checks
                // still run after this error.
                if (TimeSpans.Count > 4u)
                    results.Add(new ValidationResult(String.Format(Validation.HolidayTimeSpansExceeded,
                                  4u, TimeSpans.Count)));

                int validStart = 0;
                int validStop = 0;

                /* Validate contiguous start/stop times */
                foreach (var timespan in TimeSpans)
                {
                    var start = timespan.StartTime;

                    // As in AddFloorHolidayTimeZone, a wrong start adds an error without resetting
                    // the expected chain.
                    if (start != validStart)
                        results.Add(new ValidationResult(String.Format(Validation.HolidayTimeSpansInvalidStart, validStart, start)));

                    var stop = timespan.StopTime;
                    validStop = stop;
                    validStart = validStop + 1;
                }

                // Same rule as in AddFloorHolidayTimeZone: only the last stop is checked, and it
                // must be at least 1439.
                if (validStop < 1439)
                {
                    results.Add(new ValidationResult(String.Format(Validation.HolidayTimeSpansInvalidStop, validStop)));
                }
            }
            else
            {
                results.Add(new ValidationResult(Validation.NoTimespanProvided, new[] { "TimeSpans" }));
            }

            if (results.Count == 0)
                results.Add(ValidationResult.Success!);

            return results;
        }
    }
}
