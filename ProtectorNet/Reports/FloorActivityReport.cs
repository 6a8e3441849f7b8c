/*
 * Floor activity report: request classes for all formats plus CSV, HTML and PDF, all empty over a
 * DateRangeReport base, and a paged response of AccessHistory event rows with a nullable FloorId.
 */
using ProtectorNet.Database.SQL;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.Reports
{
    /// <summary>
    /// Empty; inherits the start and stop dates, time zone and options from DateRangeReport.
    /// </summary>
    public class FloorActivityReportBase : DateRangeReport
    {

    }
    /// <summary>
    /// Floor activity report all possible formats
    /// </summary>
    public class FloorActivityReport : FloorActivityReportBase
    {
    }
    /// <summary>
    /// Floor activity report in csv format
    /// </summary>
    public class FloorActivityReportCSV : FloorActivityReportBase
    {
    }
    /// <summary>
    /// Floor activity report in html format
    /// </summary>
    public class FloorActivityReportHTML : FloorActivityReportBase
    {
    }
    /// <summary>
    /// Floor activity report in pdf format
    /// </summary>
    public class FloorActivityReportPDF : FloorActivityReportBase
    {
    }
    /// <summary>
    /// Response for flooractivity report
    /// </summary>
    public class FloorActivityReportResponse : ReportResponse<AccessHistory>
    {
    }



}
