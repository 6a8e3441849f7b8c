/*
 * The floor activity request types add nothing to DateRangeReport, and the response pages
 * AccessHistory records.
 */
namespace ProtectorNet.WebServices.ReportsService
{
    public class FloorActivityReportBase : DateRangeReport
    {
    }

    public class FloorActivityReport : FloorActivityReportBase
    {
    }

    public class FloorActivityReportCSV : FloorActivityReportBase
    {
    }

    public class FloorActivityReportHTML : FloorActivityReportBase
    {
    }

    public class FloorActivityReportResponse : ReportResponse<AccessHistory>
    {
    }
}
