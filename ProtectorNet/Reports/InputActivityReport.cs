/*
 * Input activity report request and response, in the same shape as the other activity reports:
 * empty format classes over a date range base, with AccessHistory rows. In those rows InputId is a
 * plain int that reads 0 when unset.
 */
using ProtectorNet.Database.SQL;

namespace ProtectorNet.Reports
{
    /// <summary>
    /// No members of its own.
    /// </summary>
    public class InputActivityReportBase : DateRangeReport
    {

    }
    /// <summary>
    /// Input activity report all possible formats
    /// </summary>
    public class InputActivityReport : InputActivityReportBase
    {
    }
    /// <summary>
    /// Input activity report in csv format
    /// </summary>
    public class InputActivityReportCSV : InputActivityReportBase
    {
    }
    /// <summary>
    /// Input activity report in html format
    /// </summary>
    public class InputActivityReportHTML : InputActivityReportBase
    {
    }
    /// <summary>
    /// Input activity report in pdf format
    /// </summary>
    public class InputActivityReportPDF : InputActivityReportBase
    {
    }
    /// <summary>
    /// Response for inputactivity report
    /// </summary>
    public class InputActivityReportResponse: ReportResponse<AccessHistory>
    {
    }
}
