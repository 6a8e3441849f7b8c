/*
 * Reports the host's disk and memory usage on Windows. Disk usage is measured on the drive that
 * holds the install path, and memory figures are read from the WMI operating system class. Each
 * call queries fresh values, and nothing is cached between calls.
 */
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using ProtectorNet.Native.Abstract;
using ProtectorNet.Config.Abstract;

namespace ProtectorNet.Native.Windows;

public class WindowsServerStats : IServerStats
{
    private readonly IPathLocator _pathLocator;

    public WindowsServerStats(IPathLocator pathLocator)
    {
        _pathLocator = pathLocator;
    }

    public async Task<decimal> GetDiskUsage()
    {
        // Matches the drive by its root, e.g. an install path of C:\App gives C:\; when no drive
        // matches, 0 is returned.
        var drive = DriveInfo.GetDrives().FirstOrDefault(e => e.Name == Path.GetPathRoot(_pathLocator.InstallPath));

        if (drive == null)
            return 0;

        var used = (drive.TotalSize - drive.TotalFreeSpace);
        var percent = (double)used / drive.TotalSize;

        // Example: 60 GB used of 200 GB gives 0.3, returned as 30. Math.Round rounds halves to
        // even, so 42.5 becomes 42.
        return (decimal)Math.Round(percent * 100);
    }

    public async Task<MemoryInfo?> GetMemoryUsage()
    {
        var query = new ObjectQuery("SELECT * FROM CIM_OperatingSystem");
        using var searcher = new ManagementObjectSearcher(query);
        using var results = searcher.Get();

        // Only the first instance is read. Any value that fails to parse yields null, as does an
        // empty result set, and the parsed values are passed through without unit conversion.
        foreach (ManagementObject queryObj in results)
        {
            using var ownedObj = queryObj;
            if (!UInt64.TryParse(queryObj["FreePhysicalMemory"].ToString(), out var freePhysicalMemory)) return null;

            if (!UInt64.TryParse(queryObj["FreeVirtualMemory"].ToString(), out var freeVirtualMemory)) return null;

            if (!UInt64.TryParse(queryObj["TotalVirtualMemorySize"].ToString(), out var totalVirtualMemorySize)) return null;

            if (!UInt64.TryParse(queryObj["TotalVisibleMemorySize"].ToString(), out var totalVisibleMemorySize)) return null;

            return new MemoryInfo()
            {
                FreePhysicalMemory = freePhysicalMemory,
                FreeVirtualMemory = freeVirtualMemory,
                TotalVirtualMemorySize = totalVirtualMemorySize,
                TotalVisibleMemorySize = totalVisibleMemorySize
            };
        }

        return null;
    }
}
