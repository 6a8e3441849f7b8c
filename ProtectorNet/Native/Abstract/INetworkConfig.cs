/*
 * Declares the contract for reading and changing the host name and the settings of each network
 * adapter.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.Native.Abstract;

public interface INetworkConfig
{
    Task<string> GetHostname();
    Task<bool> UpdateHostname(string hostname);
    Task<List<NetworkingAdapter>> GetInterfaces();
    /// <summary>
    /// Selects the adapter to update by its MAC address, not by its name.
    /// </summary>
    Task<bool> UpdateInterface(string macAddress, NetworkingAdapter settings);
}
