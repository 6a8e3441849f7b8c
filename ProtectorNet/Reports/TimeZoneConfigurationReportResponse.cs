/*
 * Result type of the time-zone schedule report: a ReportResponse carrying
 * TimeZoneConfigurationItem rows.
 */
namespace ProtectorNet.Reports
{
    public class TimeZoneConfigurationReportResponse : ReportResponse<TimeZoneConfigurationItem>
    {
    }
}
