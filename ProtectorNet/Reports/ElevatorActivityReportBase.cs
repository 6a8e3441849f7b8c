/*
 * Elevator activity report request and response. The request classes inherit everything from
 * DateRangeReport and differ only by type for the CSV, HTML and PDF outputs. The response holds
 * AccessHistory rows, whose ElevatorId is nullable.
 */
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Database.SQL;

namespace ProtectorNet.Reports
{
    /// <summary>
    /// Holds no members; request fields shared by all formats belong here.
    /// </summary>
    public class ElevatorActivityReportBase : DateRangeReport
    {

    }
    /// <summary>
    /// Elevator activity report all possible formats
    /// </summary>
    public class ElevatorActivityReport : ElevatorActivityReportBase
    {
    }
    /// <summary>
    /// Elevator activity report in csv format
    /// </summary>
    public class ElevatorActivityReportCSV : ElevatorActivityReportBase
    {
    }
    /// <summary>
    /// Elevator activity report in html format
    /// </summary>
    public class ElevatorActivityReportHTML : ElevatorActivityReportBase
    {
    }
    /// <summary>
    /// Elevator activity report in pdf format
    /// </summary>
    public class ElevatorActivityReportPDF : ElevatorActivityReportBase
    {
    }
    /// <summary>
    /// Response for eleactivity report
    /// </summary>
    public class ElevatorActivityReportResponse : ReportResponse<AccessHistory>
    {
    }
}
