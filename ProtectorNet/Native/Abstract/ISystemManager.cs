/*
 * Declares system-level operations: rebooting, resetting to factory state and running an external
 * process.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.Native.Abstract;

public interface ISystemManager
{
    Task Reboot(int? timeout = null);

    /// <summary>
    /// By default the factory reset also covers OS settings.
    /// </summary>
    Task ResetToFactory(bool includeOSSettings = true);

    Task<List<string>> ExecuteProcess(string file, params string[] arguments);
}
