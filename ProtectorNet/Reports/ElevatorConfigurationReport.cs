/*
 * Elevator configuration report request and response. Built on ReportBase, the request classes
 * carry no date range, and the response lists ElevatorConfigurationEntry results.
 */
using ProtectorNet.CommonActors;using ProtectorNet.Database.SQL;
using ProtectorNet.Db.VMS;
using System.Collections.Generic;

namespace ProtectorNet.Reports
{
    /// <summary>
    /// Empty base for the four format classes; a member added here reaches all of them.
    /// </summary>
    public class ElevatorConfigurationReportBase : ReportBase
    {

    }
    /// <summary>
    /// Elevator Configuration report all possible formats
    /// </summary>
    public class ElevatorConfigurationReport : ElevatorConfigurationReportBase
    {
    }
    /// <summary>
    /// Elevator Configuration report in csv format
    /// </summary>
    public class ElevatorConfigurationReportCSV : ElevatorConfigurationReportBase
    {
    }
    /// <summary>
    /// Elevator Configuration report in html format
    /// </summary>
    public class ElevatorConfigurationReportHtml : ElevatorConfigurationReportBase
    {
    }
    /// <summary>
    /// Elevator Configuration report in pdf format
    /// </summary>
    public class ElevatorConfigurationReportPDF : ElevatorConfigurationReportBase
    {
    }
    /// <summary>
    /// Response for elevator configuration report
    /// </summary>
    public class ElevatorConfigurationResponse: ReportBase
    {
        /// <summary>
        /// Null unless set. The response has no paging values, since it derives from ReportBase,
        /// not ReportResponse.
        /// </summary>
        public List<ElevatorConfigurationEntry> Results { get; set; }
    }
}
