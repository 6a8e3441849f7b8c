/*
 * The input configuration request types carry only paging values from ReportBase.
 */
using ProtectorNet.Database.SQL;

namespace ProtectorNet.WebServices.ReportsService;

public class InputConfigurationReportBase : ReportBase
{
}

public class InputConfigurationReport : InputConfigurationReportBase
{
}

public class InputConfigurationReportCSV : InputConfigurationReportBase
{
}

public class InputConfigurationReportHtml : InputConfigurationReportBase
{
}

/// <summary>
/// Derives from ReportBase rather than ReportResponse, so it holds paging fields and a plain list
/// of entries.
/// </summary>
public class InputConfigurationResponse : ReportBase
{
    public List<InputConfigurationEntry> Results { get; set; }
}
