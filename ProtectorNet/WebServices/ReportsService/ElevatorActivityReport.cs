/*
 * The elevator activity request types add nothing to DateRangeReport, and the response pages
 * AccessHistory records like the door report does.
 */
namespace ProtectorNet.WebServices.ReportsService
{
    public class ElevatorActivityReportBase : DateRangeReport
    {
    }

    public class ElevatorActivityReport : ElevatorActivityReportBase
    {
    }

    public class ElevatorActivityReportCSV : ElevatorActivityReportBase
    {
    }

    public class ElevatorActivityReportHTML : ElevatorActivityReportBase
    {
    }

    public class ElevatorActivityReportResponse : ReportResponse<AccessHistory>
    {
    }
}
