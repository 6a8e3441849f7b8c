/*
 * Result of the time tracking report: one UserTimeTrackingEntry per user, holding identity, card
 * and role data, custom fields and the in/out periods worked, with the hours summed into a total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static System.Net.WebRequestMethods;

namespace ProtectorNet.Reports
{
    public class UserTimeTrackingReportResponse : ReportResponse<UserTimeTrackingEntry>
    {
    }
    public class UserTimeTrackingEntry
    {
        public List<UserTimeTrackingTimeEntry> Entries { get; set; } = new List<UserTimeTrackingTimeEntry>();

        /// <summary>
        /// Entries starts as an empty list, so a user with no periods has a Total of 0 rather than
        /// a null failure.
        /// </summary>
        public UserTimeTrackingEntry()
        {
            Entries = new List<UserTimeTrackingTimeEntry>();
        }

        public int? SiteCode { get; set; }
        public int? CardNumber { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int UserId { get; set; }
        public bool IsMaster { get; set; }
        public bool IsSupervisor { get; set; }
        public bool IsSecurity { get; set; }
        public IEnumerable<Database.SQL.CustomFieldView> CustomFields { get; set; }
        /// <summary>
        /// Recomputed from Entries on each read; for example, periods of 7.5 and 1.25 hours give
        /// 8.75. Each Hours value is used as stored, not derived from InTime and OutTime.
        /// </summary>
        public double Total => Entries.Sum(a=>a.Hours);
        public class UserTimeTrackingTimeEntry
        {
            public DateTime? InTime { get; set; }
            public DateTime? OutTime { get; set; }
            public double Hours { get; set; }
        }
    }
}
