/*
 * Declares the time tracking report requests: a date-range request with sort columns, an overnight
 * option and custom-field options, plus a validation rule that limits the length of the range,
 * with empty subclasses for each output format.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection.Metadata;
using System.Text.Json;

namespace ProtectorNet.Reports
{
    public class UserTimeTrackingReportBase: DateRangeReport, IValidatableObject
    {
        /// <summary>
        /// The list has no setter, so callers add OrderBy entries to the list created here, each a
        /// column and a direction.
        /// </summary>
        public List<OrderBy> OrderBy { get; } = new();

        /// <summary>
        /// Every request type built through this constructor starts with AllowOvernight true, so it
        /// is false only when set explicitly.
        /// </summary>
        public UserTimeTrackingReportBase() => AllowOvernight = true;
        [Description("Allow timeframes to span midnight")]
        public bool AllowOvernight { get; set; }
        public bool IncludeCustomFields { get; set; }
        public string CustomField { get; set; }
        public CustomFieldQuery CustomFieldQuery { get; set; }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var result = new List<ValidationResult>();
            // Both dates must be set before validation runs, because .Value throws on a null.
            // TimeSpan.Days counts only whole days, so a span of 62 days and some hours passes
            // while 63 days fails.
            if ((StopDate.Value - StartDate.Value).Days > 62.0)
                result.Add(new ValidationResult(Lang.Validation.TimeTrackingMaxDays));
            return result;
        }
    }

    public class UserTimeTrackingReport: UserTimeTrackingReportBase
    {

    }

    public class UserTimeTrackingReportCSV : UserTimeTrackingReportBase
    {

    }

    public class UserTimeTrackingReportHTML : UserTimeTrackingReportBase
    {

    }

    public class UserTimeTrackingReportPDF : UserTimeTrackingReportBase
    {

    }
}
