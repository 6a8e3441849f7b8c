/*
 * Base request for every report limited to a time span: required start and stop dates, a required
 * time zone name that defaults to the host's local zone, and options shared by all date range
 * reports. The dates are nullable so that Required can reject a missing value; a plain DateTime
 * would take its default and pass.
 */
using ProtectorNet.Lang;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.Reports
{
    public class DateRangeReport: ReportBase
    {
        public DateRangeReport()
        {
            // This default lets the Required check pass when a caller omits TimeZone. The value is
            // the server's standard-time zone name, even during daylight saving time.
            this.TimeZone = TimeZoneInfo.Local.StandardName;
        }
        /// <summary>
        /// Starting Date of report
        /// </summary>
        [DisplayName("Start Date")]
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [Description("Report Start Date")]
        public DateTime? StartDate { get; set; }
        /// <summary>
        /// Ending Date of report
        /// </summary>
        [DisplayName("Stop Date")]
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [Description("Report End Date")]
        public DateTime? StopDate { get; set; }
        /// <summary>
        /// TimeZone name of report
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [DisplayName("Time Zone")]
        [Description("Timezone of the Start/End Dates")]
        public string TimeZone { get; set; }

        public bool IncludeMetadata { get; set; } = false;

        public bool SkipCount { get; set; } = false;
        /// <summary>
        /// Optional list of Start and End date pairs that the User can search on
        /// </summary>
        public List<StartAndEndDate> StartAndEndDates { get; set; }
    }

}
