/*
 * Request models for adding an output holiday time zone and for replacing its time spans, checked
 * by data-annotation attributes and then through IValidatableObject.Validate. Both request classes
 * run the same span check: at most five spans, the first starting at 0, each next span starting
 * exactly one past the previous stop, and the last stop reaching at least 1439. Errors are
 * collected into one list rather than stopping at the first.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using CommonValidators;
using ProtectorNet.Lang;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.OutputHolidayTimeZonesService
{
    /// <summary>
    /// One time span of an output holiday time zone request
    /// </summary>
    public class OutputHolidayTimeSpanRequest
    {
        /// <summary>
        /// Start and stop are plain integers; whether they chain across spans is checked by the
        /// owning request, not here.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int StartTime { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int StopTime { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public OutputTimeZoneMode Mode { get; set; }
    }

    /// <summary>
    /// Request for adding an output holiday time zone
    /// </summary>
    public class AddOutputHolidayTimeZone : IValidatableObject
    {
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int[] PartitionIds { get; set; }

        /// <summary>
        /// Name must be 2 to 60 characters and may not contain any of the listed characters, the
        /// comma included.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(60, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        public string Name { get; set; }

        /// <summary>
        /// Description is optional but capped at 255 characters; unlike Name, it may contain a
        /// comma.
        /// </summary>
        [StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~' })]
        public string Description { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public List<OutputHolidayTimeSpanRequest> TimeSpans { get; set; }

        /// <summary>
        /// Returns only the span check's results; the property attributes are not checked again
        /// here.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> validationResults = new List<ValidationResult>();
            validationResults.AddRange(this.ValidateTimeSpans());
            return validationResults;
        }

        /// <summary>
        /// Validates time span values
        /// </summary>
        /// <returns>list of validation errors</returns>
        private IEnumerable<ValidationResult> ValidateTimeSpans()
        {
            List<ValidationResult> validationResults = new List<ValidationResult>();

            // A null or empty list goes to the else branch and yields the NoTimespanProvided error
            // tied to the TimeSpans member.
            if (TimeSpans != null && TimeSpans.Count > 0)
            {
                // Too many spans adds an error but does not skip the loop, so start errors are
                // still reported as well; the limit is passed to the message as an unsigned 5.
                if (TimeSpans.Count > 5)
                    validationResults.Add(new ValidationResult(
                        string.Format(Validation.HolidayTimeSpansExceeded, 5u, TimeSpans.Count))
                        );

                // id holds the start the next span must have; it begins at 0, so the first span
                // must start at 0.
                int id = 0, start = 0, stop = 0;

                foreach (var content in TimeSpans)
                {
                    // validating start value
                    start = content.StartTime;
                    // Example: for spans (0,599) and (700,1439), id is 600 after the first span,
                    // so the second start 700 is reported against the expected 600.
                    if (start != id)
                        validationResults.Add(new ValidationResult(
                            string.Format(Validation.HolidayTimeSpansInvalidStart, id, start))
                            );

                    // validating end value
                    stop = content.StopTime;
                    // Only starts are compared against the chain; a stop feeds the next expected
                    // start and is checked itself only for the last span, below.
                    id = stop + 1;
                }

                // After the loop, stop holds the last span's stop; for (0,599),(600,1439) it is
                // 1439 and passes, while 1438 would be reported.
                if (stop < 1439)
                {
                    validationResults.Add(new ValidationResult(
                        string.Format(Validation.HolidayTimeSpansInvalidStop, stop))
                        );
                }
            }
            else
            {
                validationResults.Add(new ValidationResult(Validation.NoTimespanProvided, new string[] { "TimeSpans" }));
            }

            // check if no errors were detected and add the success result
            if (validationResults.Count == 0)
                validationResults.Add(ValidationResult.Success);

            return validationResults;
        }
    }

    /// <summary>
    /// Request for updating the time spans of an output holiday time zone
    /// </summary>
    public class UpdateOutputHolidayTimeSpans : IValidatableObject
    {
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int Id { get; set; }

        /// <summary>
        /// The property is get-only and starts as an empty list, so it is never null; an empty list
        /// still fails the span check with NoTimespanProvided.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public List<OutputHolidayTimeSpanRequest> TimeSpans { get; } = new();

        /// <summary>
        /// Applies the same span rules as AddOutputHolidayTimeZone through this class's own copy of
        /// ValidateTimeSpans.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> validationResults = new List<ValidationResult>();
            validationResults.AddRange(this.ValidateTimeSpans());
            return validationResults;
        }

        /// <summary>
        /// Validates time span values
        /// </summary>
        /// <returns>list of validation errors</returns>
        private IEnumerable<ValidationResult> ValidateTimeSpans()
        {
            List<ValidationResult> validationResults = new List<ValidationResult>();

            if (TimeSpans != null && TimeSpans.Count > 0)
            {
                if (TimeSpans.Count > 5)
                    validationResults.Add(new ValidationResult(
                        string.Format(Validation.HolidayTimeSpansExceeded, 5u, TimeSpans.Count))
                        );

                int id = 0, start = 0, stop = 0;

                foreach (var content in TimeSpans)
                {
                    // validating start value
                    start = content.StartTime;
                    // As in the add request, each start must equal the previous stop plus one, and
                    // the first start must be 0.
                    if (start != id)
                        validationResults.Add(new ValidationResult(
                            string.Format(Validation.HolidayTimeSpansInvalidStart, id, start))
                            );

                    // validating end value
                    stop = content.StopTime;
                    id = stop + 1;
                }

                // The last span's stop must be at least 1439 for the spans to cover the whole day.
                if (stop < 1439)
                {
                    validationResults.Add(new ValidationResult(
                        string.Format(Validation.HolidayTimeSpansInvalidStop, stop))
                        );
                }
            }
            else
            {
                validationResults.Add(new ValidationResult(Validation.NoTimespanProvided, new string[] { "TimeSpans" }));
            }

            // check if no errors were detected and add the success result
            if (validationResults.Count == 0)
                validationResults.Add(ValidationResult.Success);

            return validationResults;
        }
    }
}
