/*
 * The door configuration request types carry only paging values from ReportBase.
 */
using ProtectorNet.Database.SQL;

namespace ProtectorNet.WebServices.ReportsService;

public class DoorConfigurationReportBase : ReportBase
{
}

public class DoorConfigurationReport : DoorConfigurationReportBase
{
}

public class DoorConfigurationReportCSV : DoorConfigurationReportBase
{
}

public class DoorConfigurationReportHtml : DoorConfigurationReportBase
{
}

/// <summary>
/// Unlike the ReportResponse types, this response derives from ReportBase, so it holds CurrentPage,
/// PageSize and a plain list of entries.
/// </summary>
public class DoorConfigurationResponse : ReportBase
{
    public List<DoorConfigurationEntry> Results { get; set; }
}
