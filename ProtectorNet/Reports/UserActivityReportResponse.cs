/*
 * Result type of the user activity report: a ReportResponse of AccessHistory records.
 */
namespace ProtectorNet.Reports
{
    public class UserActivityReportResponse : ReportResponse<AccessHistory>
    {
    }
}
