/*
 * Door configuration report request and response. The request has no date range, and the four
 * format classes are empty subclasses of one base.
 */
using ProtectorNet.CommonActors;using ProtectorNet.Database.SQL;
using ProtectorNet.Db.VMS;
using System.Collections.Generic;

namespace ProtectorNet.Reports
{
    /// <summary>
    /// Derives from ReportBase, not DateRangeReport, so requests carry no start date, stop date or
    /// time zone.
    /// </summary>
    public class DoorConfigurationReportBase : ReportBase
    {

    }
    /// <summary>
    /// Door Configuration report all possible formats
    /// </summary>
    public class DoorConfigurationReport : DoorConfigurationReportBase
    {
    }
    /// <summary>
    /// Door Configuration report in csv format
    /// </summary>
    public class DoorConfigurationReportCSV : DoorConfigurationReportBase
    {
    }
    /// <summary>
    /// Door Configuration report in html format
    /// </summary>
    public class DoorConfigurationReportHtml : DoorConfigurationReportBase
    {
    }
    /// <summary>
    /// Door Configuration report in pdf format
    /// </summary>
    public class DoorConfigurationReportPDF : DoorConfigurationReportBase
    {
    }
    /// <summary>
    /// Response for door configuration report
    /// </summary>
    public class DoorConfigurationResponse: ReportBase
    {
        /// <summary>
        /// The response derives from ReportBase rather than ReportResponse, so it holds the entry
        /// list without the paging values; null unless set.
        /// </summary>
        public List<DoorConfigurationEntry> Results { get; set; }
    }
}
