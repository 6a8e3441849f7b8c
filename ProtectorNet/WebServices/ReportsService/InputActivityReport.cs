/*
 * The input activity request types add nothing to DateRangeReport, and the response pages
 * AccessHistory records.
 */
namespace ProtectorNet.WebServices.ReportsService
{
    public class InputActivityReportBase : DateRangeReport
    {
    }

    public class InputActivityReport : InputActivityReportBase
    {
    }

    public class InputActivityReportCSV : InputActivityReportBase
    {
    }

    public class InputActivityReportHTML : InputActivityReportBase
    {
    }

    public class InputActivityReportResponse : ReportResponse<AccessHistory>
    {
    }
}
