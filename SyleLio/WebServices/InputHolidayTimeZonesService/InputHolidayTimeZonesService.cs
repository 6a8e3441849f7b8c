/*
 * Defines two request models, one for creating an input holiday time zone and one for replacing
 * its time spans, each with data-annotation checks and a chained check on its span list. Each
 * model's Validate calls its own ValidateTimeSpans, which walks the spans in list order and
 * requires them to cover the whole day: the first starts at 0, each next one starts one past the
 * previous stop, and the last stops at 1439. Both models repeat the same span logic, so a rule
 * change must be made in both.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.InputHolidayTimeZonesService
{
    /// <summary>
    /// One block of the day with an input mode; the owning model's span check compares StartTime
    /// and StopTime against 0, 1439 and the neighbouring spans.
    /// </summary>
    public class InputHolidayTimeSpanRequest
    {
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int StartTime { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int StopTime { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public InputTimeZoneMode Mode { get; set; }
    }

    /// <summary>
    /// Creation request: target partitions, a name and description, and up to five spans that must
    /// cover the whole day.
    /// </summary>
    public class AddInputHolidayTimeZone : IValidatableObject
    {
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int[] PartitionIds { get; set; }

        /// <summary>
        /// Name must be 2 to 60 characters and reject the listed punctuation; unlike Description,
        /// it also rejects commas.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(60, MinimumLength = 2,
            ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [CommonValidators.MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '\"', '~', ',' })]
        public string Name { get; set; }

        /// <summary>
        /// Description has no Required attribute, so it may be left out, but it is capped at 255
        /// characters.
        /// </summary>
        [StringLength(255, ErrorMessageResourceName = "AttributeStringLength",
           ErrorMessageResourceType = typeof(Validation))]
        [CommonValidators.MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '\"', '~' })]
        public string Description { get; set; }

        /// <summary>
        /// Initialised to an empty list, so an omitted list reaches ValidateTimeSpans as empty and
        /// is reported as missing.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public List<InputHolidayTimeSpanRequest> TimeSpans { get; } = new List<InputHolidayTimeSpanRequest>();

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var result = new List<ValidationResult>();

            result.AddRange(ValidateTimeSpans());

            return result;
        }

        /// <summary>
        /// Errors accumulate rather than stopping at the first. For example, (0, 599), (600, 1439)
        /// passes, while (0, 599), (601, 1439) reports start 601 where 600 was expected.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateTimeSpans()
        {
            var result = new List<ValidationResult>();
            if (TimeSpans != null && TimeSpans.Count > 0)
            {
                // Having more than five spans is reported, but the later checks still run, so
                // every error is listed together.
                if (TimeSpans.Count > 5)
                    result.Add(new ValidationResult(string.Format(Lang.Validation.HolidayTimeSpansExceeded, 5, TimeSpans.Count)));
                // The first span is expected to start at 0.
                int lastStart = 0;
                int lastStop = 0;
                foreach (var timespan in TimeSpans)
                {
                    //validate the start time
                    int start = timespan.StartTime;
                    if (start != lastStart)
                        result.Add(new ValidationResult(string.Format(Lang.Validation.HolidayTimeSpansInvalidStart, lastStart, start)));

                    int stop = timespan.StopTime;
                    //last stop value becomes the last start value (incremented by just one)
                    lastStop = stop;
                    // The next span must begin exactly one past this stop, so a gap or an overlap
                    // shows up as a start mismatch on the following span; (0, 600), (500, 1439)
                    // reports 500 where 601 was expected.
                    lastStart = lastStop + 1;

                }

                 //the last entry's stop time should always be 1439
                 if (lastStop != 1439)
                {
                    // Any final stop other than the last minute of the day (1439) is reported,
                    // with the stop that was found.
                    result.Add(new ValidationResult(string.Format(Lang.Validation.HolidayTimeSpansInvalidStop, lastStop)));
                    lastStop = 0;
                }
            }
            else
            {
                // A null or empty list is reported with TimeSpans named as the member at fault.
                result.Add(new ValidationResult(Lang.Validation.NoTimespanProvided, new[] { nameof(TimeSpans) }));
            }

            // Success is added only when no error was recorded.
            if (result.Count == 0)
                result.Add(ValidationResult.Success);

            return result;
        }

    }

    /// <summary>
    /// Update request that replaces the spans of the time zone with the given Id, under the same
    /// span rules as creation.
    /// </summary>
    public class UpdateInputHolidayTimeSpans : IValidatableObject
    {
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int Id { get; set; }

        /// <summary>
        /// This list is settable and not initialised, so it can be null; ValidateTimeSpans reports
        /// null the same way as empty.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public List<InputHolidayTimeSpanRequest> TimeSpans { get; set; }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var result = new List<ValidationResult>();

            result.AddRange(ValidateTimeSpans());

            return result;
        }

        /// <summary>
        /// Same chaining rules as in the creation model. A single span (0, 1439) passes, while (0,
        /// 1438) alone reports the stop 1438.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateTimeSpans()
        {
            var result = new List<ValidationResult>();
            if (TimeSpans != null && TimeSpans.Count > 0)
            {
                if (TimeSpans.Count > 5)
                    result.Add(new ValidationResult(string.Format(Lang.Validation.HolidayTimeSpansExceeded, 5, TimeSpans.Count)));
                int lastStart = 0;
                int lastStop = 0;
                foreach (var timespan in TimeSpans)
                {
                    //validate the start time
                    int start = timespan.StartTime;
                    if (start != lastStart)
                        result.Add(new ValidationResult(string.Format(Lang.Validation.HolidayTimeSpansInvalidStart, lastStart, start)));

                    int stop = timespan.StopTime;
                    //last stop value becomes the last start value (incremented by just one)
                    lastStop = stop;
                    lastStart = lastStop + 1;

                }

                //the last entry's stop time should always be 1439
                if (lastStop != 1439)
                {
                    result.Add(new ValidationResult(string.Format(Lang.Validation.HolidayTimeSpansInvalidStop, lastStop)));
                    lastStop = 0;
                }
            }
            else
            {
                result.Add(new ValidationResult(Lang.Validation.NoTimespanProvided, new[] { nameof(TimeSpans) }));
            }

            if (result.Count == 0)
                result.Add(ValidationResult.Success);

            return result;
        }

    }
}
