/*
 * The output activity request types add nothing to DateRangeReport, and the response pages
 * AccessHistory records.
 */
namespace ProtectorNet.WebServices.ReportsService
{
    public class OutputActivityReportBase : DateRangeReport
    {
    }

    public class OutputActivityReport : OutputActivityReportBase
    {
    }

    public class OutputActivityReportCSV : OutputActivityReportBase
    {
    }

    public class OutputActivityReportHTML : OutputActivityReportBase
    {
    }

    public class OutputActivityReportResponse : ReportResponse<AccessHistory>
    {
    }
}
