/*
 * Request models for creating a holiday time zone and for replacing its time spans, each checked
 * first by data-annotation attributes and then through IValidatableObject.Validate. Both requests
 * apply the same span rules: one to four UserHolidayTimeSpanRequest entries, laid end to end from
 * index 0, with the last stop reaching at least 1439. A failing span check does not stop the later
 * checks, so one request can report several problems at once.
 */
using CommonValidators;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.UserHolidayTimeZonesService
{
    #region Models used across multiple requests

    /// <summary>
    /// One span within a holiday day, given as start and stop indices. The owning request's
    /// Validate treats StopTime as inclusive, because the next span must start at StopTime + 1.
    /// </summary>
    public class UserHolidayTimeSpanRequest
    {
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), 
                  ErrorMessageResourceType = typeof(Validation))]
        public int StartTime { get; set; }

        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), 
                  ErrorMessageResourceType = typeof(Validation))]
        public int StopTime { get; set; }

        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), 
                  ErrorMessageResourceType = typeof(Validation))]
        public UserTimeZoneMode Mode { get; set; }
    }

    #endregion

    /// <summary>
    /// Describes a new holiday time zone by its partitions, name, optional description and its span
    /// list. Span layout is checked only in ValidateTimeSpans, not by attributes.
    /// </summary>
    public class AddUserHolidayTimeZone : IValidatableObject
    {
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired),
                  ErrorMessageResourceType = typeof(Validation))]
        public int[] PartitionIds { get; set; }

        /// <summary>
        /// The name must be 2 to 60 characters and must avoid the listed symbols. Unlike
        /// Description, the comma is among them.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired),
                  ErrorMessageResourceType = typeof(Validation))]
        [StringLength(60, MinimumLength = 2, ErrorMessageResourceName = nameof(Validation.AttributeStringLength), 
                      ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        public string Name { get; set; }

        /// <summary>
        /// Optional, because there is no Required attribute, and limited to 255 characters. The
        /// same symbols as Name are blocked, except the comma.
        /// </summary>
        [StringLength(255, ErrorMessageResourceName = nameof(Validation.AttributeStringLength),
                      ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~')]
        public string Description { get; set; }

        /// <summary>
        /// All results, including the success entry, come from ValidateTimeSpans.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> Validations = new List<ValidationResult>();
            Validations.AddRange(ValidateTimeSpans());

            return Validations;
        }

        private IEnumerable<ValidationResult> ValidateTimeSpans()
        {
            List<ValidationResult> Validations = new List<ValidationResult>();

            // A missing or empty list produces a single NoTimespanProvided result bound to the
            // TimeSpans member, and no other span check runs.
            if(TimeSpans != null && TimeSpans.Count > 0)
            {
                // Check if the user add more than maximum allowed time spans
                if(TimeSpans.Count > 4)
                    Validations.Add(new ValidationResult(string.Format(Validation.HolidayTimeSpansExceeded, 4u, TimeSpans.Count)));

                // Validate time spans integrity
                int PreviousIndex = 0;
                // The stop of the last span seen, used for the whole-day check after the loop.
                int LastStopTime = 0;

                foreach (UserHolidayTimeSpanRequest TimeSpan in TimeSpans)
                {
                    int StartTime = TimeSpan.StartTime;
                    // Each span must start exactly one index after the previous span's stop, and
                    // the first must start at 0. For example, spans 0–599 and 600–1439 pass, but a
                    // second span starting at 601 is reported with expected 600 and actual 601.
                    if (StartTime != PreviousIndex) Validations.Add(new ValidationResult(string.Format(Validation.HolidayTimeSpansInvalidStart, PreviousIndex, StartTime)));

                    int StopTime = TimeSpan.StopTime;
                    LastStopTime = StopTime;
                    // The next span must begin right after this stop. For example, a stop of 599
                    // makes 600 the only accepted next start.
                    PreviousIndex = LastStopTime + 1;
                }

                // Check if definition covered whole day (index 1439)
                if (LastStopTime < 1439)
                {
                    // For example, spans 0–599 and 600–1200 pass the start checks but fail here
                    // with 1200 reported.
                    Validations.Add(new ValidationResult(string.Format(Validation.HolidayTimeSpansInvalidStop, LastStopTime)));
                    LastStopTime = 0;
                }
            }
            else
                Validations.Add(new ValidationResult(Validation.NoTimespanProvided, new string[] { nameof(TimeSpans) }));

            // Add success response if there are no validation errors
            if (Validations.Count == 0)
                Validations.Add(ValidationResult.Success);

            // The result holds every error found, or only ValidationResult.Success when there are
            // none.
            return Validations;
        }

        /// <summary>
        /// The list is get-only and created empty, so it is non-null after construction and
        /// Required does not fail on it. An empty list is caught by ValidateTimeSpans instead.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), 
                  ErrorMessageResourceType = typeof(Validation))]
        public List<UserHolidayTimeSpanRequest> TimeSpans { get; } = new List<UserHolidayTimeSpanRequest>();
    }

    /// <summary>
    /// Replaces the span list of the holiday time zone given by Id. It applies span rules identical
    /// to those of AddUserHolidayTimeZone, through its own copy of the checks.
    /// </summary>
    public class UpdateUserHolidayTimeSpans : IValidatableObject
    {
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), 
                  ErrorMessageResourceType = typeof(Validation))]
        public int Id { get; set; }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> Validations = new List<ValidationResult>();
            Validations.AddRange(ValidateTimeSpans());

            return Validations;
        }

        /// <summary>
        /// This repeats AddUserHolidayTimeZone.ValidateTimeSpans step for step, so a rule changed
        /// in one must be changed in the other to keep the two requests consistent.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateTimeSpans()
        {
            List<ValidationResult> Validations = new List<ValidationResult>();

            if (TimeSpans != null && TimeSpans.Count > 0)
            {
                // Check if the user add more than maximum allowed time spans
                if (TimeSpans.Count > 4)
                    Validations.Add(new ValidationResult(string.Format(Validation.HolidayTimeSpansExceeded, 4u, TimeSpans.Count)));

                // Validate time spans integrity
                int PreviousIndex = 0;
                int LastStopTime = 0;

                foreach (UserHolidayTimeSpanRequest TimeSpan in TimeSpans)
                {
                    int StartTime = TimeSpan.StartTime;
                    // Each span must start exactly one index after the previous span's stop, and
                    // the first must start at 0. For example, spans 0–599 and 600–1439 pass, but a
                    // second span starting at 601 is reported with expected 600 and actual 601.
                    if (StartTime != PreviousIndex) Validations.Add(new ValidationResult(string.Format(Validation.HolidayTimeSpansInvalidStart, PreviousIndex, StartTime)));

                    int StopTime = TimeSpan.StopTime;
                    LastStopTime = StopTime;
                    // The stop is inclusive, so the following span must start at stop + 1.
                    PreviousIndex = LastStopTime + 1;
                }

                // Check if definition covered whole day (index 1439)
                if (LastStopTime < 1439)
                {
                    Validations.Add(new ValidationResult(string.Format(Validation.HolidayTimeSpansInvalidStop, LastStopTime)));
                    LastStopTime = 0;
                }
            }
            else
                Validations.Add(new ValidationResult(Validation.NoTimespanProvided, new string[] { nameof(TimeSpans) }));

            // Add success response if there are no validation errors
            if (Validations.Count == 0)
                Validations.Add(ValidationResult.Success);

            return Validations;
        }

        /// <summary>
        /// Same as AddUserHolidayTimeZone.TimeSpans: the list is created empty, and emptiness is
        /// reported by ValidateTimeSpans.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), 
                  ErrorMessageResourceType = typeof(Validation))]
        public List<UserHolidayTimeSpanRequest> TimeSpans { get; } = new List<UserHolidayTimeSpanRequest>();
    }
}
