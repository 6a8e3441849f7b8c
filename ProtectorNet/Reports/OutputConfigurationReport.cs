/*
 * Output configuration report request and response. Built on ReportBase, the request classes have
 * no date range, and the response lists OutputConfigurationEntry results.
 */
using ProtectorNet.CommonActors;using ProtectorNet.Database.SQL;
using ProtectorNet.Db.VMS;
using System.Collections.Generic;

namespace ProtectorNet.Reports
{
    /// <summary>
    /// Empty base for the four format classes; a member added here applies to all of them.
    /// </summary>
    public class OutputConfigurationReportBase : ReportBase
    {

    }
    /// <summary>
    /// Output Configuration report all possible formats
    /// </summary>
    public class OutputConfigurationReport : OutputConfigurationReportBase
    {
    }
    /// <summary>
    /// Output Configuration report in csv format
    /// </summary>
    public class OutputConfigurationReportCSV : OutputConfigurationReportBase
    {
    }
    /// <summary>
    /// Output Configuration report in html format
    /// </summary>
    public class OutputConfigurationReportHtml : OutputConfigurationReportBase
    {
    }
    /// <summary>
    /// Output Configuration report in pdf format
    /// </summary>
    public class OutputConfigurationReportPDF : OutputConfigurationReportBase
    {
    }
    /// <summary>
    /// Response for output configuration report
    /// </summary>
    public class OutputConfigurationResponse: ReportBase
    {
        /// <summary>
        /// Null unless set. As a ReportBase subclass rather than a ReportResponse, the response
        /// carries no paging values.
        /// </summary>
        public List<OutputConfigurationEntry> Results { get; set; }
    }
}
