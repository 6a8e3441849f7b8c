/*
 * The RENBELIX alarm activity request types add nothing to DateRangeReport, and the response pages
 * AccessHistory records.
 */
namespace ProtectorNet.WebServices.ReportsService
{
    public class RENBELIXAlarmActivityReportBase : DateRangeReport
    {
    }

    public class RENBELIXAlarmActivityReport : RENBELIXAlarmActivityReportBase
    {
    }

    public class RENBELIXAlarmActivityReportCSV : RENBELIXAlarmActivityReportBase
    {
    }

    public class RENBELIXAlarmActivityReportHTML : RENBELIXAlarmActivityReportBase
    {
    }

    public class RENBELIXAlarmActivityReportResponse : ReportResponse<AccessHistory>
    {
    }
}
