/*
 * Door activity report request and response. The format classes are empty, so only their type
 * tells them apart, and the response pages through AccessHistory event rows.
 */
using ProtectorNet.Database.SQL;

namespace ProtectorNet.Reports
{
    /// <summary>
    /// Adds nothing to DateRangeReport; a member added here reaches all four format classes.
    /// </summary>
    public class DoorActivityReportBase : DateRangeReport
    {
    }
    /// <summary>
    /// Door activity report all possible formats
    /// </summary>
    public class DoorActivityReport : DoorActivityReportBase
    {
    }
    /// <summary>
    /// Door activity report in csv format
    /// </summary>
    public class DoorActivityReportCSV : DoorActivityReportBase
    {
    }
    /// <summary>
    /// Door activity report in html format
    /// </summary>
    public class DoorActivityReportHTML : DoorActivityReportBase
    {
    }
    /// <summary>
    /// Door activity report in pdf format
    /// </summary>
    public class DoorActivityReportPDF : DoorActivityReportBase
    {
    }
    /// <summary>
    /// Response for dooractivity report
    /// </summary>
    public class DoorActivityReportResponse : ReportResponse<AccessHistory>
    {
    }
}
