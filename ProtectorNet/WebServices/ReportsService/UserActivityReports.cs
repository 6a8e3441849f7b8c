namespace ProtectorNet.WebServices.ReportsService
{
    /// <summary>
    /// Shared date-range request base for the user activity report in all its output forms.
    /// </summary>
    public class UserActivityReportBase : DateRangeReport
    {
    }

    /// <summary>
    /// Gets the User Activity Report.
    /// </summary>
    public class UserActivityReport : UserActivityReportBase
    {
    }

    /// <summary>
    /// CSV version of the User Activity Report.
    /// </summary>
    public class UserActivityReportCSV : UserActivityReportBase
    {
    }

    /// <summary>
    /// Html version of the User Activity Report.
    /// </summary>
    public class UserActivityReportHTML : UserActivityReportBase
    {
    }

    /// <summary>
    /// Represents the result model for the user activity report.
    /// </summary>
    public class UserActivityReportResponse : ReportResponse<AccessHistory>
    {
    }
}
