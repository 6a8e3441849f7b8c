/*
 * The output configuration request types carry only paging values from ReportBase.
 */
using ProtectorNet.Database.SQL;

namespace ProtectorNet.WebServices.ReportsService;

public class OutputConfigurationReportBase : ReportBase
{
}

public class OutputConfigurationReport : OutputConfigurationReportBase
{
}

public class OutputConfigurationReportCSV : OutputConfigurationReportBase
{
}

public class OutputConfigurationReportHtml : OutputConfigurationReportBase
{
}

/// <summary>
/// Derives from ReportBase rather than ReportResponse, so it holds paging fields and a plain list
/// of entries.
/// </summary>
public class OutputConfigurationResponse : ReportBase
{
    public List<OutputConfigurationEntry> Results { get; set; }
}
