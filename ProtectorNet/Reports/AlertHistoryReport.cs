/*
 * Defines the alert history report request: a date range plus optional filters on acknowledging
 * administrators, notification types and alert status, and a sort order. Four format variants
 * share these members and add none of their own.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace ProtectorNet.Reports
{
    /// <summary>
    /// Base definition of alert history report
    /// </summary>
    public class AlertHistoryReportBase : DateRangeReport
    {
        /// <summary>
        /// Filter by List of acknowledging administrators
        /// </summary>
        [Description("Optional list of unique Administrator IDs. Filters report to include only these acknowledging admins")]
        public List<int> SelectedAdministrators { get; set; }
        /// <summary>
        /// Filter by List of Notification types
        /// </summary>
        [Description("Optional list of notification types. Filters report to include only notification with these types")]
        public List<string> NotificationTypes { get; set; }
        /// <summary>
        /// Filter by Alert status
        /// </summary>
        [Description("Optional status of alert to filter report by")]
        public AlertStatus? Status { get; set; }
        /// <summary>
        /// Sort entries for the rows; like the filter lists above, this is null rather than empty
        /// when omitted, because no initializer creates it.
        /// </summary>
        public List<OrderBy> OrderBy { get; set; }
    }
    /// <summary>
    /// Alert history report all possible formats
    /// </summary>
    public class AlertHistoryReport : AlertHistoryReportBase
    {
    }
    /// <summary>
    /// Alert history report in csv format
    /// </summary>
    public class AlertHistoryReportCSV : AlertHistoryReportBase
    {
    }
    /// <summary>
    /// Alert history report in html format
    /// </summary>
    public class AlertHistoryReportHTML : AlertHistoryReportBase
    {
    }
    /// <summary>
    /// Alert history report in pdf format
    /// </summary>
    public class AlertHistoryReportPDF : AlertHistoryReportBase
    {
    }
}
