/*
 * Request for replacing the time spans of the existing schedule given by Id. As an
 * IValidatableObject, it supplies Validate, which applies the same span rules as schedule
 * creation. Each day's spans, sorted by start, must begin at 0, follow one past the previous stop,
 * and end at 1439 or later.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Lang;
using System;
using System.Linq;
using ProtectorNet.Cameras.Abstract.Enums;

namespace ProtectorNet.WebAPI.Controllers.CameraIntegrationService
{
    public class UpdateRecordingTimeSpans : IValidatableObject
    {
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int Id { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public List<RecordingScheduleSpanRequest> TimeSpans { get; set; }

        /// <summary>
        /// Gathers the span errors into one list; the context is passed on but not read by the
        /// checks.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> errors = new List<ValidationResult>();
            errors.AddRange(ValidateTimeSpans(validationContext));

            return errors;
        }

        // Validate that a valid TimeSpan was provided.
        // The first timespan of each day must start at time 0. Each Timespan must have a
        // start time one after the previous timespan's stop time.
        private IEnumerable<ValidationResult> ValidateTimeSpans(ValidationContext validationContext)
        {
            // Days come out Sunday to Saturday and each day's spans are sorted by StartTime below,
            // so the input may arrive in any order.
            var GroupedByDay = TimeSpans.GroupBy(x => x.DayOfWeek).OrderBy(i => (int)i.Key);

            List<ValidationResult> errors = new List<ValidationResult>();

            if (TimeSpans != null && TimeSpans.Count > 0)
            {
                foreach (var byDay in GroupedByDay)
                {
                    var days = byDay.OrderBy(x => x.StartTime);

                    // Both restart per day, so a stop on one day never changes the next day's
                    // expected start.
                    int date = 0;
                    int endTime = 0;

                    foreach (RecordingScheduleSpanRequest day in days)
                    {
                        int startTime = day.StartTime;
                        if (startTime != date)
                        {
                            errors.Add(new ValidationResult(string.Format(Validation.TimeSpanInvalidStartTime, date, startTime, day.DayOfWeek)));
                        }
                            endTime = day.StopTime;
                        // For a day of 0–719 and 720–1339, date becomes 720 after the first span
                        // and matches the second start.
                        date = endTime + 1;
                    }
                    if (endTime < 1439)
                    {
                        // Reports the last span's stop, for example 1200, together with the day.
                        errors.Add(new ValidationResult(string.Format(Validation.TimeSpanInvalidStopTime, endTime, byDay.Key)));
                        endTime = 0;
                    }
                }
            }
            else
            {
                errors.Add(new ValidationResult(Validation.NoTimespanProvided, new[] { "TimeSpans" }));
            }
         
            if (errors.Count == 0)
            {
                // A null Success marks a pass, so a valid request yields a single null entry.
                errors.Add(ValidationResult.Success);
            }

            return errors;
        }

    }
	
}
