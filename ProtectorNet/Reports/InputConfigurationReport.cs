/*
 * Input configuration report request and response. The request classes rest on ReportBase, so they
 * have no date range, and the response lists InputConfigurationEntry results.
 */
using ProtectorNet.CommonActors;using ProtectorNet.Database.SQL;
using ProtectorNet.Db.VMS;
using System.Collections.Generic;

namespace ProtectorNet.Reports
{
    /// <summary>
    /// Empty base shared by the four format classes.
    /// </summary>
    public class InputConfigurationReportBase : ReportBase
    {

    }
    /// <summary>
    /// Input Configuration report all possible formats
    /// </summary>
    public class InputConfigurationReport : InputConfigurationReportBase
    {
    }
    /// <summary>
    /// Input Configuration report in csv format
    /// </summary>
    public class InputConfigurationReportCSV : InputConfigurationReportBase
    {
    }
    /// <summary>
    /// Input Configuration report in html format
    /// </summary>
    public class InputConfigurationReportHtml : InputConfigurationReportBase
    {
    }
    /// <summary>
    /// Input Configuration report in pdf format
    /// </summary>
    public class InputConfigurationReportPDF : InputConfigurationReportBase
    {
    }
    /// <summary>
    /// Response for input configuration report
    /// </summary>
    public class InputConfigurationResponse : ReportBase
    {
        /// <summary>
        /// Null unless set. Because the response derives from ReportBase and not ReportResponse, it
        /// has no paging values.
        /// </summary>
        public List<InputConfigurationEntry> Results { get; set; }
    }
}
