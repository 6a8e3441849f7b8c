/*
 * Panel network configuration report request and response. The request carries no date range.
 * Unlike the door, elevator, input and output configuration responses, this one derives from
 * ReportResponse, so its PanelNetworkConfigurationItem results come with paging values.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Database.SQL;

namespace ProtectorNet.Reports
{
    /// <summary>
    /// Base for the four format classes; a member added here applies to all of them.
    /// </summary>
    public class PanelNetworkConfigurationReportBase : ReportBase
    {
    }
    /// <summary>
    /// PanelNetworkConfiguration report all possible formats
    /// </summary>
    public class PanelNetworkConfigurationReport : PanelNetworkConfigurationReportBase
    {
    }
    /// <summary>
    /// PanelNetworkConfiguration report in csv format
    /// </summary>
    public class PanelNetworkConfigurationReportCSV : PanelNetworkConfigurationReportBase
    {
    }
    /// <summary>
    /// PanelNetworkConfiguration report in html format
    /// </summary>
    public class PanelNetworkConfigurationReportHTML : PanelNetworkConfigurationReportBase
    {
    }
    /// <summary>
    /// PanelNetworkConfiguration report in pdf format
    /// </summary>
    public class PanelNetworkConfigurationReportPDF : PanelNetworkConfigurationReportBase
    {
    }
    /// <summary>
    /// Response for panelnetworkconfiguration report
    /// </summary>
    public class PanelNetworkConfigurationReportResponse : ReportResponse<PanelNetworkConfigurationItem>
    {
    }
}
