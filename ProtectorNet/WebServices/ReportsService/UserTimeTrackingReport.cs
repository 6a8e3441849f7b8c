/*
 * Describes a time tracking report request over a date range, plus a response made of per-user
 * entries. Each entry holds in/out periods, and its total sums their hours. The request's
 * validation rejects ranges longer than 62 whole days. The CSV and HTML request types inherit that
 * rule and the overnight default unchanged.
 */
using ProtectorNet.Lang;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ProtectorNet.WebServices.ReportsService
{
	public class UserTimeTrackingReportBase : DateRangeReport, IValidatableObject
	{
		/// <summary>
		/// Get-only and starts empty, so callers add sort keys to this list instead of replacing
		/// it.
		/// </summary>
		public List<OrderBy> OrderBy { get; } = new List<OrderBy> { };

		public UserTimeTrackingReportBase()
		{
			// Timeframes may span midnight unless a caller sets this to false.
			AllowOvernight = true;
		}
		[Description("Allow timeframes to span midnight")]
		public bool AllowOvernight { get; set; }

		public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
		{
			var validationResults = new List<ValidationResult>();

			// Both dates must be set, since reading Value on an empty nullable throws. Days counts
			// whole days only, so Jan 1 to Mar 4 (62 days) passes and Jan 1 to Mar 5 (63) fails.
			if ((StopDate.Value - StartDate.Value).Days > 62)
				validationResults.Add(new ValidationResult(Validation.TimeTrackingMaxDays));

			return validationResults;
		}
	}

	public class UserTimeTrackingReport : UserTimeTrackingReportBase { }
	public class UserTimeTrackingReportCSV : UserTimeTrackingReportBase { }
	public class UserTimeTrackingReportHTML : UserTimeTrackingReportBase { }

	public class UserTimeTrackingReportResponse : ReportResponse<UserTimeTrackingEntry> { }

    public class UserTimeTrackingEntry
    {
        public UserTimeTrackingEntry()
        {
            this.Entries = new List<UserTimeTrackingTimeEntry>();
        }

        public List<UserTimeTrackingTimeEntry> Entries { get; set; } = new List<UserTimeTrackingTimeEntry>();
        public Nullable<int> SiteCode { get; set; }
        public Nullable<int> CardNumber { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int UserId { get; set; }
        public bool IsMaster { get; set; }
        public bool IsSupervisor { get; set; }
		public bool IsSecurity { get; set; }
        /// <summary>
        /// Recomputed on every read; an empty Entries list gives 0, and entries of 7.5 and 8 hours
        /// give 15.5.
        /// </summary>
        public double Total { get => this.Entries.Sum(a => a.Hours); }

		public class UserTimeTrackingTimeEntry
		{
			public DateTime? InTime { get; set; }
			public DateTime? OutTime { get; set; }
			public double Hours { get; set; }
		}
	}
}
