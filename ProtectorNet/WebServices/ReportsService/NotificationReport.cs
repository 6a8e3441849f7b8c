/*
 * The notification report request types add nothing to DateRangeReport, and the response pages
 * NotificationHistory records.
 */
namespace ProtectorNet.WebServices.ReportsService
{
    public class NotificationReportBase : DateRangeReport
    {
    }

    public class NotificationReport : NotificationReportBase
    {
    }

    public class NotificationReportCSV : NotificationReportBase
    {
    }

    public class NotificationReportHTML : NotificationReportBase
    {
    }

    public class NotificationReportResponse : ReportResponse<NotificationHistory>
    { }
}
