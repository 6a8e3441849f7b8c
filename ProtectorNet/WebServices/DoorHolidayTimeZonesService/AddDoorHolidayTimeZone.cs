/*
 * Carries a request to create a door holiday time zone: attributes check the partition list, name
 * and description, and Validate adds rules across the span list. The spans must number one to
 * four, start at 0, follow on with no gap or overlap, and end at 1439 or later; every breach found
 * is collected rather than stopping at the first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using CommonValidators;
using ProtectorNet.Lang;

namespace ProtectorNet.WebServices.DoorHolidayTimeZonesService
{
    public class AddDoorHolidayTimeZone : IValidatableObject
    {
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
		public int[] PartitionIds { get; set; }

		[Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
		[StringLength(60, MinimumLength = 2, ErrorMessageResourceName = nameof(Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Validation))]
		[MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
		public string Name { get; set; }

		/// <summary>
		/// Description has no Required attribute, and StringLength treats null as valid, so it may
		/// be omitted.
		/// </summary>
		[StringLength(255, ErrorMessageResourceName = nameof(Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Validation))]
		[MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~' })]
		public string Description { get; set; }
		
		[Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
		public List<DoorHolidayTimeSpanRequest> TimeSpans { get; set; }

		public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
		{
			var validate = new List<ValidationResult>();
			validate.AddRange(ValidateTimeSpans());
			return validate;
		}

		private IEnumerable<ValidationResult> ValidateTimeSpans()
		{
			var validateTimeSpans = new List<ValidationResult>();
			// A null or empty list skips the span checks and reports one error tied to the
			// TimeSpans member.
			if (TimeSpans != null && TimeSpans.Count > 0)
			{
				uint maximumTimeSpanCount = 4;
				// Too many spans adds an error, but the sequence checks still run, so one request
				// can return several messages.
				if (TimeSpans.Count > maximumTimeSpanCount)
				{
					validateTimeSpans.Add(new ValidationResult(string.Format(
						Validation.HolidayTimeSpansExceeded, maximumTimeSpanCount,
						TimeSpans.Count)));
				}

				int nextTimeSpanStart = 0;
				int stopTimeSpan = 0;
				// Each span must begin one after the previous span's stop. For example, spans
				// 0–599 then 600–1439 pass, but 0–599 then 601–1439 fail. The first span must
				// start at 0.
				foreach (var timeSpan in TimeSpans)
				{
					if (timeSpan.StartTime != nextTimeSpanStart)
					{
						// The expected start comes from the previous span's actual stop, so one
						// gap flags only the span after it: 0–299 then 310–1439 reports expected
						// 300, got 310.
						validateTimeSpans.Add(new ValidationResult(string.Format(Validation.HolidayTimeSpansInvalidStart,
							nextTimeSpanStart,
							timeSpan.StartTime)));
					}
					stopTimeSpan = timeSpan.StopTime;
					nextTimeSpanStart = stopTimeSpan + 1;
				}

				int mustEndTimeSpan = 1439;
				// Only the last span's stop is checked here, and only for falling short.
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
				// ValidationResult.Success is null, so a valid list yields one null entry.
				validateTimeSpans.Add(ValidationResult.Success);
			}
			return validateTimeSpans;
		}
	}
}
