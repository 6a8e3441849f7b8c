/*
 * Action plan activity report request and response. The base and all four format classes derive
 * from DateRangeReport with no added members, so one request shape serves every format. The
 * response returns AccessHistory event rows through ReportResponse.
 */
using ProtectorNet.Database.SQL;

namespace ProtectorNet.Reports
{
    /// <summary>
    /// Empty base; a member added here reaches all four format classes.
    /// </summary>
    public class ActionPlanActivityReportBase : DateRangeReport
    {

    }
    /// <summary>
    /// Action Plan activity report all possible formats
    /// </summary>
    public class ActionPlanActivityReport : ActionPlanActivityReportBase
    {
    }
    /// <summary>
    /// Action Plan activity report in csv format
    /// </summary>
    public class ActionPlanActivityReportCSV : ActionPlanActivityReportBase
    {
    }
    /// <summary>
    /// Action Plan activity report in html format
    /// </summary>
    public class ActionPlanActivityReportHTML : ActionPlanActivityReportBase
    {
    }
    /// <summary>
    /// Action Plan activity report in pdf format
    /// </summary>
    public class ActionPlanActivityReportPDF : ActionPlanActivityReportBase
    {
    }
    /// <summary>
    /// Response for action plan activity report
    /// </summary>
    public class ActionPlanActivityReportResponse: ReportResponse<AccessHistory>
    {
    }
}
