/*
 * Defines the request bodies for creating a user time zone and for replacing its time spans, with
 * data-annotation rules on the fields and an IValidatableObject check on the span list. Both
 * request types run the same span check: spans are grouped by DayOfWeek, sorted by StartTime, and
 * each day's spans must follow one another with no gap or overlap, starting at 0 and ending at
 * 1439 or later, with at most 8 per day. Each problem becomes its own ValidationResult with a
 * localized message from the Validation resources, so a caller receives every error at once rather
 * than only the first.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.Linq;
using CommonValidators;
using ProtectorNet.Controllers.Gen1.Abstract;
using Validation = ProtectorNet.Lang.Validation;

namespace ProtectorNet.WebServices.UserTimeZonesService
{
    /// <summary>
    /// One span within a day; StartTime and StopTime are inclusive bounds in the same unit, since
    /// the next span of the day must start at this StopTime plus one.
    /// </summary>
    public class UserTimeSpanRequest
    {
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int StartTime { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int StopTime { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public UserTimeZoneMode Mode { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public DayOfWeek DayOfWeek { get; set; }
    }

    /// <summary>
    /// Body for creating a time zone for the listed PartitionIds; attributes check the scalar
    /// fields and Validate adds the span rules.
    /// </summary>
    public class AddUserTimeZone : IValidatableObject
    {
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int[] PartitionIds { get; set; }

        /// <summary>
        /// Name must be 2 to 60 characters and may not contain any listed symbol, comma included;
        /// Description below permits commas.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(60, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        public string Name { get; set; }

        /// <summary>
        /// Optional, as it has no Required attribute; only the length limit and the symbol list
        /// apply when it is given.
        /// </summary>
        [StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~' })]
        public string Description { get; set; }

        /// <summary>
        /// Get-only and preset to an empty list, so it is filled by adding items rather than by
        /// assignment; an empty list passes Required but is rejected by ValidateTimeSpans with
        /// NoTimespanProvided.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public List<UserTimeSpanRequest> TimeSpans { get; } = new List<UserTimeSpanRequest>();

        /// <summary>
        /// With Validator.TryValidateObject this runs only after the property attributes have
        /// passed; only the span rules are checked here.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var returnResult = new List<ValidationResult>();

            returnResult.AddRange(ValidateTimeSpans());

            return returnResult;
        }

        IEnumerable<ValidationResult> ValidateTimeSpans()
        {
            // The grouping is deferred and is only enumerated inside the non-empty branch below,
            // so a null list never reaches the foreach.
            IEnumerable<IGrouping<DayOfWeek, UserTimeSpanRequest>> groupSpans = TimeSpans?.GroupBy(a => a.DayOfWeek);
            DayOfWeek dayOfWeek = DayOfWeek.Sunday;

            List<ValidationResult> returnResult = new List<ValidationResult>();
            if(TimeSpans != null && TimeSpans.Count > 0)
            {
                // A day with no spans in the list forms no group and so is never checked.
                foreach (IGrouping<DayOfWeek, UserTimeSpanRequest> group in groupSpans)
                {
                    // Sorting by StartTime lets the loop check adjacency in order however the
                    // client listed the spans; spans with equal StartTime keep their input order,
                    // so a duplicate start is reported as an overlap.
                    IOrderedEnumerable<UserTimeSpanRequest> sortedGroup = group.OrderBy(a => a.StartTime);

                    // currentValue is the StartTime the next span must have, 0 for the day's first
                    // span; presentValue holds the last seen StopTime.
                    int currentValue = 0;
                    int presentValue = 0;

                    // More than 8 spans in a day is reported, but the other checks still run for
                    // that day.
                    if (sortedGroup.Count() > 8)
                        returnResult.Add(new ValidationResult(
                            string.Format(
                                    Validation.UserTimeZoneSpansExceeded,
                                    8u,
                                    group.Key,
                                    sortedGroup.Count())
                        ));

                    foreach (UserTimeSpanRequest timeSpan in sortedGroup)
                    {
                        int present = timeSpan.StartTime;

                        // A gap or overlap is reported with the expected and actual start; for
                        // example (0,599) then (601,1439) expects 600 and gets 601, while (0,599)
                        // then (500,1439) expects 600 and gets 500.
                        if (present != currentValue)
                            returnResult.Add(new ValidationResult(
                                        string.Format(
                                            Validation.TimeSpanInvalidStartTime,
                                            currentValue,
                                            present,
                                            timeSpan.DayOfWeek)
                                        ));

                        int presentStopTime = timeSpan.StopTime;
                        presentValue = presentStopTime;

                        if (presentStopTime >= 1439)
                        {
                            if (dayOfWeek < DayOfWeek.Saturday)
                                dayOfWeek += 1;
                        }

                        // The next span must begin one after this StopTime: (0,599) makes 600 the
                        // required next start.
                        currentValue = presentValue + 1;
                    }

                    // The last slot of each day must stop at 1439 or later, or the day is left
                    // open.
                    if (presentValue < 1439)
                    {
                        returnResult.Add(
                           new ValidationResult(
                               string.Format(
                                       Validation.TimeSpanInvalidStopTime,
                                       presentValue,
                                       group.Key))
                           );
                        presentValue = 0;
                    }
                }
            }
            else
                returnResult.Add(new ValidationResult(Validation.NoTimespanProvided, new[] { nameof(TimeSpans) }));

            // Only when no check failed is ValidationResult.Success added, as the sole entry.
            if (returnResult.Count == 0)
                returnResult.Add(ValidationResult.Success);

            return returnResult;
        }
    }

    /// <summary>
    /// Body for replacing the spans of the time zone with the given Id; its span rules repeat those
    /// of AddUserTimeZone, so a change to one should be mirrored in the other.
    /// </summary>
    public class UpdateUserTimeSpans : IValidatableObject
    {
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int Id { get; set; }

        /// <summary>
        /// Settable, unlike in AddUserTimeZone, so it can be null after binding; the null check in
        /// ValidateTimeSpans also covers that case.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public List<UserTimeSpanRequest> TimeSpans { get; set; }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var returnResult = new List<ValidationResult>();

            returnResult.AddRange(ValidateTimeSpans());

            return returnResult;
        }

        IEnumerable<ValidationResult> ValidateTimeSpans()
        {
            IEnumerable<IGrouping<DayOfWeek, UserTimeSpanRequest>> groupSpans = TimeSpans?.GroupBy(a => a.DayOfWeek);
            DayOfWeek dayOfWeek = DayOfWeek.Sunday;

            List<ValidationResult> returnResult = new List<ValidationResult>();
            // Null and empty lists are both rejected with NoTimespanProvided, tied to the
            // TimeSpans member name.
            if (TimeSpans != null && TimeSpans.Count > 0)
            {
                foreach (IGrouping<DayOfWeek, UserTimeSpanRequest> group in groupSpans)
                {
                    IOrderedEnumerable<UserTimeSpanRequest> sortedGroup = group.OrderBy(a => a.StartTime);

                    int currentValue = 0;
                    int presentValue = 0;

                    if (sortedGroup.Count() > 8)
                        returnResult.Add(new ValidationResult(
                            string.Format(
                                    Validation.UserTimeZoneSpansExceeded,
                                    8u,
                                    group.Key,
                                    sortedGroup.Count())
                        ));

                    foreach (UserTimeSpanRequest timeSpan in sortedGroup)
                    {
                        int present = timeSpan.StartTime;

                        // Same contiguity rule as in AddUserTimeZone: a day's first span must
                        // start at 0 and each later one at the previous StopTime plus one.
                        if (present != currentValue)
                            returnResult.Add(new ValidationResult(
                                        string.Format(
                                            Validation.TimeSpanInvalidStartTime,
                                            currentValue,
                                            present,
                                            timeSpan.DayOfWeek)
                                        ));

                        int presentStopTime = timeSpan.StopTime;
                        presentValue = presentStopTime;

                        if (presentStopTime >= 1439)
                        {
                            if (dayOfWeek < DayOfWeek.Saturday)
                                dayOfWeek += 1;
                        }

                        currentValue = presentValue + 1;
                    }

                    // The day's final stop must reach 1439, or the day is reported as incomplete.
                    if (presentValue < 1439)
                    {
                        returnResult.Add(
                           new ValidationResult(
                               string.Format(
                                       Validation.TimeSpanInvalidStopTime,
                                       presentValue,
                                       group.Key))
                           );
                        presentValue = 0;
                    }
                }
            }
            else
                returnResult.Add(new ValidationResult(Validation.NoTimespanProvided, new[] { nameof(TimeSpans) }));

            // No errors gives a single ValidationResult.Success entry.
            if (returnResult.Count == 0)
                returnResult.Add(ValidationResult.Success);

            return returnResult;
        }
    }
}
