/*
 * Output activity report request and response, matching the other activity reports: empty format
 * classes over a date range base and AccessHistory rows. In those rows OutputId is a plain int
 * that reads 0 when unset.
 */
using ProtectorNet.Database.SQL;

namespace ProtectorNet.Reports
{
    /// <summary>
    /// No members; shared request fields go here.
    /// </summary>
    public class OutputActivityReportBase : DateRangeReport
    {

    }
    /// <summary>
    /// Output activity report all possible formats
    /// </summary>
    public class OutputActivityReport : OutputActivityReportBase
    {
    }
    /// <summary>
    /// Output activity report in csv format
    /// </summary>
    public class OutputActivityReportCSV : OutputActivityReportBase
    {
    }
    /// <summary>
    /// Output activity report in html format
    /// </summary>
    public class OutputActivityReportHTML : OutputActivityReportBase
    {
    }
    /// <summary>
    /// Output activity report in pdf format
    /// </summary>
    public class OutputActivityReportPDF : OutputActivityReportBase
    {
    }
    /// <summary>
    /// Response for outputactivity report
    /// </summary>
    public class OutputActivityReportResponse : ReportResponse<AccessHistory>
    {
    }
}
