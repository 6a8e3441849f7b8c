/*
 * Carries a request to replace the spans of an existing door holiday time zone, picked by Id, and
 * checks them with the same rules as the create request: one to four spans, the first starting at
 * 0, each starting one after the previous stop, and the last stopping at 1439 or later.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Lang;

namespace ProtectorNet.WebServices.DoorHolidayTimeZonesService
{
    public class UpdateDoorHolidayTimeSpans : IValidatableObject
    {
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        public int Id { get; set; }
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        public List<DoorHolidayTimeSpanRequest> TimeSpans { get; set; }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Validate returns exactly what ValidateTimeSpans collects; there are no other
            // object-level checks.
            var validate = new List<ValidationResult>();
            validate.AddRange(ValidateTimeSpans());
            return validate;
        }

        private IEnumerable<ValidationResult> ValidateTimeSpans()
        {
            var validateTimeSpans = new List<ValidationResult>();
            // Null and empty lists are treated alike, giving a single error bound to TimeSpans;
            // the other errors carry no member name.
            if (TimeSpans != null && TimeSpans.Count > 0)
            {
                uint maximumTimeSpanCount = 4;
                // Five spans give the exceeded message with arguments 4 and 5, and continuity is
                // still checked.
                if (TimeSpans.Count > maximumTimeSpanCount)
                {
                    validateTimeSpans.Add(new ValidationResult(string.Format(
                        Validation.HolidayTimeSpansExceeded, maximumTimeSpanCount,
                        TimeSpans.Count)));
                }

                int nextTimeSpanStart = 0;
                int stopTimeSpan = 0;
                // The spans must follow on from each other. Each start must equal the previous
                // stop plus one, and the first must start at 0. For example, 0–719 then 720–1439
                // is valid.
                foreach (var timeSpan in TimeSpans)
                {
                    if (timeSpan.StartTime != nextTimeSpanStart)
                    {
                        // A start mismatch does not reset the expectation: after 0–719 and
                        // 700–1439 the second span is reported (expected 720, got 700), then 1440
                        // is expected.
                        validateTimeSpans.Add(new ValidationResult(string.Format(Validation.HolidayTimeSpansInvalidStart,
                            nextTimeSpanStart,
                            timeSpan.StartTime)));
                    }
                    stopTimeSpan = timeSpan.StopTime;
                    nextTimeSpanStart = stopTimeSpan + 1;
                }

                int mustEndTimeSpan = 1439;
                // A last stop of 1400 is reported here with that value; a stop above 1439 is not
                // reported.
                if (stopTimeSpan < mustEndTimeSpan)
                {
                    validateTimeSpans.Add(new ValidationResult(string.Format(Validation.HolidayTimeSpansInvalidStop, stopTimeSpan)));
                    stopTimeSpan = 0;
                }
            }
            else
            {
                validateTimeSpans.Add(new ValidationResult(Validation.NoTimespanProvided, new string[]
                {
                    nameof(TimeSpans)
                }));
            }
            if (validateTimeSpans.Count == 0)
            {
                // On success the list holds one null element, since ValidationResult.Success is
                // null.
                validateTimeSpans.Add(ValidationResult.Success);
            }
            return validateTimeSpans;
        }
    }
}
