/*
 * Models the administrative audit report: a request with a date range and an optional source
 * filter, four format variants that add nothing, and a paged response of audit records. Each
 * record holds the administrator, time, source and IP address of a change, its field changes, and
 * smaller related records shown with it.
 */
using ProtectorNet.AdminActivity;
using ProtectorNet.CommonActors;
using System;
using System.Collections.Generic;

namespace ProtectorNet.Reports
{
    public class AdministrativeReportRecord
    {
        public long Id { get; set; }
        public DateTime ChangedOn { get; set; }
        public ActivityType Type { get; set; }
        public int AdministratorId { get; set; }
        public string Administrator { get; set; }
        public string LogEntry { get; set; }
        public string IpAddress { get; set; }
        public AdminLogSourceType Source { get; set; }
        /// <summary>
        /// Field-level changes for this entry; null unless set, since no initializer creates the
        /// list.
        /// </summary>
        public List<AdminActivityChange> Changes { get; set; }

        /// <summary>
        /// Related sub audit records related to this audit record
        /// ie. photo set to new person
        /// </summary>
        public List<SubAdminRecord> Related { get; set; }
    }
    public class SubAdminRecord
    {

        public ActivityType Type { get; set; }
        public string LogEntry { get; set; }
    }

    /// <summary>
    /// Adds only the nullable Source filter to the inherited date range.
    /// </summary>
    public class AdministrativeReportBase : DateRangeReport
    {
        /// <summary>
        /// Filter By Source
        /// </summary>
        public AdminLogSourceType? Source { get; set; }
    }
    /// <summary>
    /// Administrative audit report all possible formats
    /// </summary>
    public class AdministrativeReport : AdministrativeReportBase
    {
    }
    /// <summary>
    /// Administrative audit report in csv format
    /// </summary>
    public class AdministrativeReportCSV : AdministrativeReportBase
    {
    }
    /// <summary>
    /// Administrative audit report in html format
    /// </summary>
    public class AdministrativeReportHTML : AdministrativeReportBase
    {
    }
    /// <summary>
    /// Administrative audit report in pdf format
    /// </summary>
    public class AdministrativeReportPDF : AdministrativeReportBase
    {
    }
    /// <summary>
    /// Response for administrative audit report
    /// </summary>
    public class AdministrativeReportResponse : ReportResponse<AdministrativeReportRecord>
    {
        /// <summary>
        /// Needed because declaring the paging constructor below removes the implicit parameterless
        /// one; paging values stay at their defaults.
        /// </summary>
        public AdministrativeReportResponse()
        {}

        /// <summary>
        /// Passes paging values and rows to ReportResponse unchanged; page 2 of 5 at 50 per page
        /// passes 5, 2, 50 and that page's list.
        /// </summary>
        public AdministrativeReportResponse(
            int totalPages,
            int currentPage,
            int pageSize,
            List<AdministrativeReportRecord> results
        ) : base(
            totalPages,
            currentPage,
            pageSize,
            results
        )
        {}
    }
}
