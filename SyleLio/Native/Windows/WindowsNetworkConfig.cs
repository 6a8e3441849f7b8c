/*
 * Reads and changes the machine's network settings on Windows. Interface listing comes from
 * System.Net.NetworkInformation, while hostname and adapter changes go through the WMI classes
 * Win32_ComputerSystem and Win32_NetworkAdapterConfiguration. The MAC string produced by
 * GetInterfaces is the key that UpdateInterface matches on, so both must keep the same format. All
 * methods work synchronously and return completed tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using ProtectorNet.Native.Abstract;

namespace ProtectorNet.Native.Windows
{
    public class WindowsNetworkConfig : INetworkConfig
    {
        public Task<String> GetHostname()
        {
            return Task.FromResult(Environment.MachineName);
        }

        /// <summary>
        /// Each returned adapter carries its first IPv4 unicast address and that address's mask;
        /// adapters with only IPv6 addresses are skipped, while the gateway and DNS values are
        /// taken from every address family.
        /// </summary>
        public Task<List<NetworkingAdapter>> GetInterfaces()
        {
            var result = new List<NetworkingAdapter>();

            var interfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (var adapter in interfaces)
            {
                var properties = adapter.GetIPProperties();

                if ((adapter.NetworkInterfaceType != NetworkInterfaceType.Ethernet && adapter.NetworkInterfaceType != NetworkInterfaceType.Wireless80211) ||
                    adapter.OperationalStatus == OperationalStatus.Down)
                    continue; // Skip if not ethernet or wifi, or if down

                // Get the IP address of the adapter
                string? foundIpAddress = null;
                string? subnetAddress = null;

                foreach (var ip in properties.UnicastAddresses)
                {
                    if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        foundIpAddress = ip.Address.ToString();
                        subnetAddress = ip.IPv4Mask.ToString();
                        break; // IP Found
                    }
                }

                if (String.IsNullOrEmpty(foundIpAddress))
                    continue; // Skip if no ip address found

                var props4 = properties.GetIPv4Properties();

                // PhysicalAddress.ToString gives uppercase hex with no separators, e.g.
                // 001A2B3C4D5E, which is the form UpdateInterface compares against; Gateway is the
                // first listed gateway, or null when there is none.
                result.Add(new NetworkingAdapter()
                {
                    Name = adapter.Name,
                    IPAddress = foundIpAddress,
                    IsDHCP = props4.IsDhcpEnabled,
                    MacAddress = adapter.GetPhysicalAddress().ToString(),
                    Gateway = properties.GatewayAddresses.FirstOrDefault()?.Address?.ToString(),
                    DnsServers = properties.DnsAddresses.Select(e => e.ToString()).ToArray(),
                    SubnetMask = subnetAddress
                });
            }

            return Task.FromResult(result.OrderBy(e => String.IsNullOrEmpty(e.Gateway)).ToList());
        }

        /// <summary>
        /// Renames every Win32_ComputerSystem instance whose Caption is not already exactly the
        /// requested name, using a case-sensitive comparison. Returns false at the first Rename
        /// that gives no result or a nonzero ReturnValue, and true when every call succeeds or
        /// nothing needed renaming.
        /// </summary>
        public Task<bool> UpdateHostname(string hostname)
        {
            if (String.IsNullOrEmpty(hostname))
                throw new ArgumentNullException(nameof(hostname));

            if (hostname.Length > 16)
                throw new ArgumentOutOfRangeException(nameof(hostname), "NetBIOS name cannot exceed 16 characters");

            using (var searcher = new System.Management.ManagementClass("Win32_ComputerSystem"))
            {
                var systemObjects = searcher.GetInstances();

                foreach (System.Management.ManagementObject system in systemObjects)
                {
                    if (Object.Equals(system.Properties["Caption"]?.Value ?? null, hostname) == true)
                        continue;

                    using (var nameParams = system.GetMethodParameters("Rename"))
                    {
                        nameParams["Name"] = hostname;
                        nameParams["Username"] = null;
                        nameParams["Password"] = null;

                        var renameResult = system.InvokeMethod("Rename", nameParams, null);
                        if (renameResult == null || Convert.ToUInt32(renameResult["ReturnValue"]) != 0)
                            return Task.FromResult(false);
                    }
                }
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// Applies either DHCP or a static IPv4 address, mask and gateway to the IP-enabled adapter
        /// whose MAC matches macAddress. success stays false when no adapter matches, and if
        /// several match it holds the result of the last one.
        /// </summary>
        public Task<bool> UpdateInterface(string macAddress, NetworkingAdapter settings)
        {
            bool success = false;
            using (var mClass = new System.Management.ManagementClass("Win32_NetworkAdapterConfiguration"))
            {
                var objects = mClass.GetInstances();
                foreach (System.Management.ManagementObject objToUpdate in objects)
                {
                    if ((bool)objToUpdate["IPEnabled"] == false) // Skip adapters without IP enabled
                        continue; 

                    // WMI reports the MAC with colons, e.g. 00:1A:2B:3C:4D:5E; removing them and
                    // uppercasing both sides lets it match 001a2b3c4d5e. A null macAddress throws
                    // on ToUpper once an IP-enabled adapter with a MAC is reached.
                    var mac = objToUpdate.Properties["MacAddress"]?.Value?.ToString();

                    // An IP-enabled adapter with no MAC is skipped, as it cannot match.
                    if (String.IsNullOrEmpty(mac) || mac.Replace(":", "").ToUpper() != macAddress.ToUpper())
                        continue; // Skip if mac address is not the line we want to update

                    if (settings.IsDHCP) // Change to dhcp if needed
                    {
                        var dhcpResult = objToUpdate.InvokeMethod("EnableDHCP", null, null);
                        success = Succeeded(dhcpResult);
                    } else // Otherwise update settings and save
                    {
                        using (var mParams = objToUpdate.GetMethodParameters("EnableStatic"))
                        {
                            // EnableStatic takes arrays; exactly one address and one mask are
                            // passed.
                            mParams["IPAddress"] = new string[] { settings.IPAddress };
                            mParams["SubnetMask"] = new string[] { settings.SubnetMask };

                            var mResult = objToUpdate.InvokeMethod("EnableStatic", mParams, null);

                            // The gateway is set after EnableStatic with metric 1; the results of
                            // both calls are checked.
                            using (var mGetWayparams = objToUpdate.GetMethodParameters("SetGateways"))
                            {
                                mGetWayparams["DefaultIPGateway"] = new String[] { settings.Gateway };
                                mGetWayparams["GatewayCostMetric"] = new int[] { 1 };
                                var mGetWayResult = objToUpdate.InvokeMethod("SetGateways", mGetWayparams, null);
                                // success is computed only after both calls, so SetGateways still
                                // runs when EnableStatic has failed.
                                success = Succeeded(mResult) && Succeeded(mGetWayResult);
                            }
                        }
                    }
                }
            }

            // Returns true only when the settings were applied.
            return Task.FromResult(success);
        }

        /// <summary>
        /// Treats a missing result object as failure and accepts ReturnValue 0 or 1 as success;
        /// every other code counts as a failure.
        /// </summary>
        private static bool Succeeded(System.Management.ManagementBaseObject result)
        {
            if (result == null)
                return false;
            var code = Convert.ToUInt32(result["ReturnValue"]);
            return code == 0 || code == 1;
        }
    }
}
