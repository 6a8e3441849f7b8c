/*
 * The door activity request types add nothing to DateRangeReport, and the response pages
 * AccessHistory records.
 */
namespace ProtectorNet.WebServices.ReportsService;

public class DoorActivityReportBase : DateRangeReport
{
}

public class DoorActivityReport : DoorActivityReportBase
{
}

public class DoorActivityReportCSV : DoorActivityReportBase
{
}

public class DoorActivityReportHTML : DoorActivityReportBase
{
}

public class DoorActivityReportResponse : ReportResponse<AccessHistory>
{
}
