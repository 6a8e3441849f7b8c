#region Using Directives

using ProtectorNet.Controllers.Gen1.Abstract;

using CommonValidators;

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

using ResourceValidation = ProtectorNet.Lang.Validation;

#endregion
namespace ProtectorNet.WebServices.InputTimeZonesService
{
    /// <summary>
    /// For internal validation.
    /// </summary>
    public class InputTimeSpanRequest
    {
        /// <summary>
        /// Input timezone start time in minute of week, e.g. 0, at midnight Sunday, or 515, at 08:35 Sunday.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(ResourceValidation.AttributeRequired), ErrorMessageResourceType = typeof(ResourceValidation))]
        public int StartTime { get; set; }

        /// <summary>
        /// Input timezone stop time in minute of week, e.g. 0, at midnight Sunday, or 515, at 08:35 Sunday.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(ResourceValidation.AttributeRequired), ErrorMessageResourceType = typeof(ResourceValidation))]
        public int StopTime { get; set; }

        /// <summary>
        /// Schedule exception handling mode of this time span.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(ResourceValidation.AttributeRequired), ErrorMessageResourceType = typeof(ResourceValidation))]
        public InputTimeZoneMode Mode { get; set; }

        /// <summary>
        /// Day of the week of the time zone
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(ResourceValidation.AttributeRequired), ErrorMessageResourceType = typeof(ResourceValidation))]
        public DayOfWeek DayOfWeek { get; set; }
    }

    /// <summary>
    /// An action that adds an input timezone.
    /// </summary>
    public class AddInputTimeZone
        : IValidatableObject
    {
        /// <summary>
        /// Id of the partition the input timezone belongs to.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(ResourceValidation.AttributeRequired), ErrorMessageResourceType = typeof(ResourceValidation))]
        public int[] PartitionIds { get; set; }

        /// <summary>
        /// Name of the input timezone.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(ResourceValidation.AttributeRequired), ErrorMessageResourceType = typeof(ResourceValidation))]
        [StringLength(60, MinimumLength = 2,
            ErrorMessageResourceName = nameof(ResourceValidation.AttributeStringLength), ErrorMessageResourceType = typeof(ResourceValidation))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ','  })]
        public string Name { get; set; }

        /// <summary>
        /// Description of the input timezone.
        /// </summary>
        [StringLength(255,
            ErrorMessageResourceName = nameof(ResourceValidation.AttributeStringLength), ErrorMessageResourceType = typeof(ResourceValidation))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~' })]
        public string Description { get; set; }

        /// <summary>
        /// Contains the time spans that make up this input timezone.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(ResourceValidation.AttributeRequired), ErrorMessageResourceType = typeof(ResourceValidation))]
        public List<InputTimeSpanRequest> TimeSpans { get; } = new List<InputTimeSpanRequest>();
        
        /// <summary>
        /// Provides custom validation for this action.
        /// </summary>
        /// <param name="validationContext"></param>
        /// <returns></returns>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Only the time-span rules run here. Name and description are checked by their
            // attributes.
            var dataAnnotations = new List<ValidationResult>();

            dataAnnotations.AddRange(ValidateTimeSpans());

            return dataAnnotations;
        }

        private IEnumerable<ValidationResult> ValidateTimeSpans()
        {
            const int _maxSpans = 5;
            // A day counts as fully covered only once its last span stops at 1439 or later.
            const int _fullDaySpanEnd = 1439;

            // Grouping is deferred, so it runs only inside the non-empty branch below. Days come
            // out in DayOfWeek order, Sunday first, and days with no spans are not checked at all.
            var groupedInput = TimeSpans.GroupBy(p => p.DayOfWeek).OrderBy(x => (int)x.Key);
            const int _endOfWeek = (int)DayOfWeek.Saturday;
            
            // Shared across all days and never reset per day. It moves forward each time a span
            // reaches the full-day end, and once it is at Saturday, the next such span ends that
            // day's loop.
            DayOfWeek currentDay = DayOfWeek.Sunday;

            List<ValidationResult> dataAnnotations = new List<ValidationResult>();

            if (TimeSpans != null && TimeSpans.Count > 0)
            {
                foreach (var ts in groupedInput)
                {
                    // Spans are chained in start-time order, so the order they arrive in does not
                    // matter.
                    var orderedInput = ts.OrderBy(x => x.StartTime);

                    int spanDayStart = 0;
                    int spanDayEnd = 0;

                    // Exceeding the limit is reported, but the day's spans are still checked for
                    // gaps.
                    if (orderedInput.Count() > _maxSpans)
                    {
                        dataAnnotations.Add(new ValidationResult(string.Format(ResourceValidation.TimeZoneSpansExceeded,
                            _maxSpans, ts.Key, orderedInput.Count())));
                    }

                    foreach (var t in orderedInput)
                    {
                        var startTime = t.StartTime;

                        // Each span must start right after the previous stop. The first must start
                        // at 0. For example, 0–479 then 480–1339 pass, but 0–479 then 500–1339
                        // fails with expected 480.
                        if (startTime != spanDayStart)
                        {
                            dataAnnotations.Add(new ValidationResult(string.Format(ResourceValidation.TimeSpanInvalidStartTime, spanDayStart, startTime, t.DayOfWeek)));
                        }

                        var stopTime = t.StopTime;
                        // This keeps the last stop seen, so after the loop it holds the day's
                        // final stop time.
                        spanDayEnd = stopTime;

                        if (stopTime >= _fullDaySpanEnd)
                        {
                            if ((int)currentDay < _endOfWeek)
                            {
                                currentDay++;
                            }
                            else
                            {
                                break;
                            }
                        }

                        // Overlapping or gapped spans surface as a start mismatch on the next
                        // span, not here.
                        spanDayStart = spanDayEnd + 1;
                    }

                    // This catches a day whose spans end early, even if every start chained
                    // correctly.
                    if (spanDayEnd < _fullDaySpanEnd)
                    {
                        dataAnnotations.Add(new ValidationResult(string.Format(ResourceValidation.TimeSpanInvalidStopTime, spanDayEnd, ts.Key)));
                        spanDayEnd = 0;
                    }
                }
            }
            else
            {
                // The message is tied to the TimeSpans member, so it shows against that field.
                dataAnnotations.Add(new ValidationResult(ResourceValidation.NoTimespanProvided, new string[] { nameof(TimeSpans) }));
            }

            // Success is returned explicitly when nothing failed, so the result is never empty.
            if (dataAnnotations.Count == 0)
            {
                dataAnnotations.Add(ValidationResult.Success);
            }

            return dataAnnotations;
        }
    }
}
