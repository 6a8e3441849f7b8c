/*
 * The elevator configuration request types carry only paging values from ReportBase.
 */
using ProtectorNet.Database.SQL;

namespace ProtectorNet.WebServices.ReportsService;

public class ElevatorConfigurationReportBase : ReportBase
{
}

public class ElevatorConfigurationReport : ElevatorConfigurationReportBase
{
}

public class ElevatorConfigurationReportCSV : ElevatorConfigurationReportBase
{
}

public class ElevatorConfigurationReportHtml : ElevatorConfigurationReportBase
{
}

/// <summary>
/// This response derives from ReportBase rather than ReportResponse, so it holds paging fields plus
/// a plain list of entries.
/// </summary>
public class ElevatorConfigurationResponse : ReportBase
{
    public List<ElevatorConfigurationEntry> Results { get; set; }
}
