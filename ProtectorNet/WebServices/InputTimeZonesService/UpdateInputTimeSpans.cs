/*
 * Checks a request that replaces an input timezone's time spans. Validate passes the work to
 * ValidateTimeSpans, which groups the spans by day of week. Each day that appears must be covered
 * without gaps or overlaps from minute 0 through at least 1439, using no more than five spans.
 * Failures are collected as ValidationResult entries built from localized resource strings, not
 * thrown, so one call can report several problems.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

using CommonValidators;

using ProtectorNet.Controllers.Gen1.Abstract;

using ResourceValidation = ProtectorNet.Lang.Validation;

#endregion
namespace ProtectorNet.WebServices.InputTimeZonesService
{
    /// <summary>
    /// An action that updates input timespan.
    /// </summary>
    public class UpdateInputTimeSpans
        : IValidatableObject
    {
        /// <summary>
        /// ID of the input timezone that is to be updated.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(ResourceValidation.AttributeRequired), ErrorMessageResourceType = typeof(ResourceValidation))]
        public int Id { get; set; }

        /// <summary>
        /// Contains the time spans that will replace the existing input timezone time spans.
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
            var dataAnnotations = new List<ValidationResult>();

            dataAnnotations.AddRange(ValidateTimeSpans());

            return dataAnnotations;
        }

        /// <summary>
        /// Days are checked in Sunday-to-Saturday order, and each day starts its gap check afresh
        /// at minute 0. A day with no spans forms no group and gets no error.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateTimeSpans()
        {
            const int _maxSpans = 5;
            const int _fullDaySpanEnd = 1439;

            var groupedInput = TimeSpans.GroupBy(p => p.DayOfWeek).OrderBy(x => (int)x.Key);
            const int _endOfWeek = (int)DayOfWeek.Saturday;
            
            DayOfWeek currentDay = DayOfWeek.Sunday;

            List<ValidationResult> dataAnnotations = new List<ValidationResult>();

            if (TimeSpans != null && TimeSpans.Count > 0)
            {
                foreach (var ts in groupedInput)
                {
                    // Sorting by StartTime lets each span be compared with the one before it,
                    // whatever order the request lists them in.
                    var orderedInput = ts.OrderBy(x => x.StartTime);
                    
                    int spanDayStart = 0;
                    int spanDayEnd = 0;

                    // Too many spans is reported, but the day's spans are still checked, so one
                    // day can produce several errors.
                    if (orderedInput.Count() > _maxSpans)
                    {
                        dataAnnotations.Add(new ValidationResult(string.Format(ResourceValidation.TimeZoneSpansExceeded,
                            _maxSpans, ts.Key, orderedInput.Count())));
                    }

                    foreach (var t in orderedInput)
                    {
                        var startTime = t.StartTime;

                        // Each span must start exactly one minute after the previous stop, and the
                        // first must start at 0. With spans 0–479 and 500–1439, the second expects
                        // 480, gets 500 and is reported. A start of 400 would be reported the same
                        // way.
                        if (startTime != spanDayStart)
                        {
                            dataAnnotations.Add(new ValidationResult(string.Format(ResourceValidation.TimeSpanInvalidStartTime, spanDayStart, startTime, t.DayOfWeek)));
                        }

                        var stopTime = t.StopTime;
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

                        // The expected start of the next span is derived from this stop. A stop of
                        // 479 makes the next expected start 480.
                        spanDayStart = spanDayEnd + 1;
                    }

                    // spanDayEnd holds the last span's stop, so a day ending before 1439 is
                    // reported once here.
                    if (spanDayEnd < _fullDaySpanEnd)
                    {
                        dataAnnotations.Add(new ValidationResult(string.Format(ResourceValidation.TimeSpanInvalidStopTime, spanDayEnd, ts.Key)));
                        spanDayEnd = 0;
                    }
                }
            }
            else
            {
                // An empty list produces only this error, tied to the TimeSpans member.
                dataAnnotations.Add(new ValidationResult(ResourceValidation.NoTimespanProvided, new string[] { nameof(TimeSpans) }));
            }

            // When nothing failed, the result holds the single Success entry rather than being
            // empty.
            if (dataAnnotations.Count == 0)
            {
                dataAnnotations.Add(ValidationResult.Success);
            }

            return dataAnnotations;
        }
    }
}
