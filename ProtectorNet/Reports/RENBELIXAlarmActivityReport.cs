/*
 * RENBELIXAlarm activity report: a date range request in four empty format classes and a response built
 * from the shared AccessHistory event row, which carries the alarm panel, partition and zone
 * fields.
 */
using ProtectorNet.Database.SQL;

namespace ProtectorNet.Reports
{
    /// <summary>
    /// No members of its own; changes to DateRangeReport reach every RENBELIXAlarm format class through
    /// it.
    /// </summary>
    public class RENBELIXAlarmActivityReportBase : DateRangeReport
    {

    }
    /// <summary>
    /// RENBELIXAlarm activity report all possible formats
    /// </summary>
    public class RENBELIXAlarmActivityReport : RENBELIXAlarmActivityReportBase
    {
    }
    /// <summary>
    /// RENBELIXAlarm activity report in csv format
    /// </summary>
    public class RENBELIXAlarmActivityReportCSV : RENBELIXAlarmActivityReportBase
    {
    }
    /// <summary>
    /// RENBELIXAlarm activity report in html format
    /// </summary>
    public class RENBELIXAlarmActivityReportHTML : RENBELIXAlarmActivityReportBase
    {
    }
    /// <summary>
    /// RENBELIXAlarm activity report in pdf format
    /// </summary>
    public class RENBELIXAlarmActivityReportPDF : RENBELIXAlarmActivityReportBase
    {
    }
    /// <summary>
    /// Response for dscalarm report
    /// </summary>
    public class RENBELIXAlarmActivityReportResponse: ReportResponse<AccessHistory>
    {
    }
}
