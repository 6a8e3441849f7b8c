/*
 * Defines the panel network configuration request and a paged response of items. Each item gives
 * one panel's name and model together with its site and partition, and its network settings: IP
 * address, subnet mask, gateway, DNS server, MAC address and connection mode.
 */
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.WebServices.ReportsService;

public class PanelNetworkConfigurationReportBase : ReportBase
{
}

public class PanelNetworkConfigurationReport : PanelNetworkConfigurationReportBase
{
}

public class PanelNetworkConfigurationReportCSV : PanelNetworkConfigurationReportBase
{
}

public class PanelNetworkConfigurationReportHTML : PanelNetworkConfigurationReportBase
{
}

public class PanelNetworkConfigurationReportResponse
    : ReportResponse<PanelNetworkConfigurationItem>
{
}


public class PanelNetworkConfigurationItem
{
    /// <summary>
    /// Has no storage of its own; it casts to and from ConnectionModeVal. A stored byte reads back
    /// as the TCPConnectionMode member with that value, and a byte that matches no defined member
    /// still casts without error.
    /// </summary>
    public TCPConnectionMode ConnectionMode { get => (TCPConnectionMode)ConnectionModeVal; set { ConnectionModeVal = (byte)value; } }
    public byte ConnectionModeVal { get; set; }
    public string DNSServer { get; set; }
    public string Gateway { get; set; }
    public string IPAddress { get; set; }
    public string MacAddress { get; set; }
    public int PanelId { get; set; }
    public string PanelModel { get; set; }
    public string PanelName { get; set; }
    public int PartitionId { get; set; }
    public string PartitionName { get; set; }
    public int SiteId { get; set; }
    public string SiteName { get; set; }
    public string SubnetMask { get; set; }
}
