/*
 * Plain data carrier for one network adapter's addressing, DNS and DHCP settings, identified by
 * name and MAC address.
 */
namespace ProtectorNet.Native.Abstract;

public class NetworkingAdapter
{
    public string IPAddress { get; set; }
    public string Gateway { get; set; }
    public string SubnetMask { get; set; }
    public string[] DnsServers { get; set; }
    public bool IsDHCP { get; set; }
    public string Name { get; set; }
    public string MacAddress { get; set; }
}
