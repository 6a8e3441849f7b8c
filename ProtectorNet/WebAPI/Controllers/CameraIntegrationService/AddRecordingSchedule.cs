/*
 * Defines the request for creating a recording schedule and the per-span request that the
 * time-span update also uses. Attributes limit the name, description and partition list.
 * ValidateTimeSpans groups the spans by day and sorts each day by start time. It then expects the
 * first span to start at 0, each later start to be one past the previous stop, and the last stop
 * to reach 1439.
 */
using System.Collections.Generic;
using System; 
using System.ComponentModel.DataAnnotations;
using System.Linq;
using CommonValidators;
using ProtectorNet.Cameras.Abstract.Enums;
using ProtectorNet.Lang;

namespace ProtectorNet.WebAPI.Controllers.CameraIntegrationService
{
    public class AddRecordingSchedule : IValidatableObject
    {
        /// <summary>
        /// Name must be 2 to 60 characters long. Description below allows up to 255 and may be
        /// null, since it has no Required.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(60, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '\"', '~', ',' })]
        public string Name { get; set; }

        [StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '\"', '~', ',' })]
        public string Description { get; set; }

        /// <summary>
        /// Required only rejects a null array, so an empty PartitionIds array passes.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int[] PartitionIds { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public List<RecordingScheduleSpanRequest> TimeSpans { get; set; }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> errors = new List<ValidationResult>();
            errors.AddRange(ValidateTimeSpans());

            return errors;
        }

        // Validate that a valid TimeSpan was provided.
        // The first timespan of each day must start at time 0. Each Timespan must have a
        // start time one after the previous timespan's stop time.
        private IEnumerable<ValidationResult> ValidateTimeSpans()
        {
            // Groups are ordered by the enum's integer value, Sunday (0) through Saturday (6), and
            // each day's spans are sorted below, so the order of the input does not matter.
            var GroupedByDay = TimeSpans.GroupBy(x => x.DayOfWeek).OrderBy(i => (int)i.Key);

            List<ValidationResult> errors = new List<ValidationResult>();

            if (TimeSpans != null && TimeSpans.Count > 0)
            {
                foreach (var byDay in GroupedByDay)
                {
                    var days = byDay.OrderBy(x => x.StartTime);

                    // date is the start the next span must have; it restarts at 0 for each day.
                    int date = 0;
                    int endTime = 0;

                    foreach (RecordingScheduleSpanRequest day in days)
                    {
                        int startTime = day.StartTime;
                        // Spans 0–599 and 700–1339 fail here with expected 600 and actual 700. Two
                        // spans both starting at 0 also fail: after the first ends at 599, the
                        // second must start at 600.
                        if (startTime != date)
                        {
                            errors.Add(new ValidationResult(string.Format(Validation.TimeSpanInvalidStartTime, date, startTime, day.DayOfWeek)));
                        }
                            endTime = day.StopTime;
                        // With spans 0–599 and 600–1339, date becomes 600 after the first, which
                        // matches the second start.
                        date = endTime + 1;  
                    }
                    // Only the stop of the last span visited is checked, so a day ending at 1200
                    // reports 1200 and that day.
                    if (endTime < 1439)
                    { 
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
                // ValidationResult.Success is null, so a passing check returns one null entry
                // rather than an empty sequence.
                errors.Add(ValidationResult.Success);
            }

            return errors;
        }
    }

    /// <summary>
    /// StartTime and StopTime are what the span checks compare; Mode is not examined by them.
    /// </summary>
    public class RecordingScheduleSpanRequest
    {
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int StartTime { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int StopTime { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public RecordingScheduleMode Mode { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public DayOfWeek DayOfWeek { get; set; }
    }


	
}
