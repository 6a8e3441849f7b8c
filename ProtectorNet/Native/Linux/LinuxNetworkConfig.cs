/*
 * Reads and rewrites the host's network settings through .NET interface data, systemd-networkd
 * files and the hostnamectl and networkctl tools. Each adapter's DHCP flag comes from its
 * "/etc/systemd/network/10-<name>.network" file, and UpdateInterface writes that same file, so
 * reads and writes agree on one path per interface. UpdateInterface calls GetInterfaces to turn a
 * MAC address into an interface name, then asks networkd to reload.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using ProtectorNet.Native.Abstract;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace ProtectorNet.Native.Linux;

public class LinuxNetworkConfig : INetworkConfig
{
    private readonly ILogger<LinuxNetworkConfig> _logger;

    public LinuxNetworkConfig(ILogger<LinuxNetworkConfig> logger)
    {
        this._logger = logger;
    }
    public Task<string> GetHostname() => Task.FromResult<string>(Environment.MachineName);

    public Task<List<NetworkingAdapter>> GetInterfaces()
    {
        var results = new List<NetworkingAdapter>();
        foreach (var iface in NetworkInterface.GetAllNetworkInterfaces())
        {
            var prop = iface.GetIPProperties();
            // Keeps only Ethernet and Wi-Fi adapters, so loopback and tunnels are dropped; only
            // the Down status is skipped, so an adapter whose status is Unknown stays in the list.
            if ((iface.NetworkInterfaceType != NetworkInterfaceType.Ethernet&& iface.NetworkInterfaceType != NetworkInterfaceType.Wireless80211)|| iface.OperationalStatus == OperationalStatus.Down)
                continue;
            string? ipAddress = null;
            string? netMask = null;
            // Takes the first IPv4 unicast address and its mask. If the adapter has none, both
            // stay null.
            foreach (var unicast in prop.UnicastAddresses)
            {
                if (unicast.Address.AddressFamily == AddressFamily.InterNetwork)
                {
                    ipAddress = unicast.Address.ToString();
                    netMask = unicast.IPv4Mask.ToString();
                    break;
                }
            }

            // With no .network file the adapter counts as DHCP. With a file, the exact line
            // "DHCP=yes" must be present, or it counts as static.
            var dhcp = true;
            var path = $"/etc/systemd/network/10-{iface.Name}.network";
            if (File.Exists(path))
            {
                var settings = File.ReadAllLines(path);
                 dhcp = settings.Any(e => e == "DHCP=yes");
            }
            
            results.Add(new NetworkingAdapter()
            {
                Name = iface.Name,
                IPAddress = ipAddress,
                MacAddress = iface.GetPhysicalAddress().ToString(),
                IsDHCP = dhcp,
                Gateway = prop.GatewayAddresses.FirstOrDefault()?.Address?.ToString(),
                DnsServers = prop.DnsAddresses.Select(e => e.ToString()).ToArray(),
                SubnetMask = netMask
            });
        }

        // OrderBy on a bool puts false first and keeps the original order within each group, so
        // adapters with a gateway come before those without.
        return Task.FromResult(results.OrderBy(e => string.IsNullOrEmpty(e.Gateway)).ToList());
    }

    public Task<bool> UpdateHostname(string hostname)
    {
        try
        {
            using var proc = new Process()
            {
                StartInfo = new ProcessStartInfo()
                {
                    FileName = "hostnamectl",
                    WorkingDirectory = "/usr/bin"
                }
            };
            proc.StartInfo.ArgumentList.Add("set-hostname");
            // ArgumentList passes the hostname as one argument without shell parsing. The method
            // returns true once the process starts and does not wait for it to exit.
            proc.StartInfo.ArgumentList.Add(hostname ?? string.Empty);
            proc.Start();
        }
        catch (Exception ex)
        {
            _logger.LogError("Failed to set hostname {hostname}: {Message}", hostname, ex.Message);
            throw ex;
        }
        
        return Task.FromResult(true);
    }

    public async Task<bool> UpdateInterface(string macAddress, NetworkingAdapter settings)
    {
        var interfaces = await GetInterfaces();
        // PhysicalAddress.ToString gives uppercase hex with no separators, for example
        // "001122AABBCC", so callers must pass the MAC in that form to match.
        var adapter = interfaces.FirstOrDefault(e => e.MacAddress == macAddress);

        if (adapter == null)
            throw new ArgumentException($"Failed to find adapter with mac address {macAddress}", nameof(macAddress));
        
        // Append is false, so the whole file is replaced.
        using var textWriter = new StreamWriter($"/etc/systemd/network/10-{adapter.Name}.network", false);
        
        textWriter.WriteLine("[Match]");
        textWriter.WriteLine($"Name={adapter.Name}");
        textWriter.WriteLine("[Network]");
        if (settings.IsDHCP)
            textWriter.WriteLine("DHCP=yes");
        else
        {
            if (!System.Net.IPAddress.TryParse(settings.SubnetMask, out var subnetMask))
                throw new ArgumentException($"Invalid subnet mask specified: {settings.SubnetMask}");
            var cidr = Convert.ToString(subnetMask.Address, 2).Count(e => e == '1');
            textWriter.WriteLine($"Address={settings.IPAddress}/{cidr}");
            textWriter.WriteLine($"Gateway={settings.Gateway}");
            textWriter.WriteLine($"DNS={String.Join(" ", settings.DnsServers)}");
        }
       
        // Flushing and closing here, rather than at the end of the using scope, makes the file
        // complete on disk before networkctl reload reads it.
        textWriter.Flush();
        textWriter.Close();

        using var proc = new Process()
        {
            StartInfo = new ProcessStartInfo()
            {
                FileName = "networkctl",
                Arguments = "reload",
                WorkingDirectory = "/bin"
            }
        };
        proc.Start();
        return true;
    }
}
