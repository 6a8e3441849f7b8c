/*
 * Reports disk usage of the /data mount and memory figures parsed from the output of free -m.
 */
using System.Diagnostics;
using ProtectorNet.Native.Abstract;

namespace ProtectorNet.Native.Linux;

public class LinuxServerStats : IServerStats
{
    public async Task<decimal> GetDiskUsage()
    {
        var drives = DriveInfo.GetDrives();
        foreach (var d in drives)
        {
            // Only the drive whose root is /data counts, and with no such mount the method returns
            // 0.
            if (d.RootDirectory.FullName != "/data")
            {
                continue;
            }

            var used = d.TotalSize - d.TotalFreeSpace;
            var percent = (double)used / d.TotalSize;
            // For example, 250 GB used of 1000 GB gives 0.25 and then 25; Math.Round rounds halves
            // to even.
            return (decimal)Math.Round(percent * 100);
        }

        return 0;
    }

    public async Task<MemoryInfo?> GetMemoryUsage()
    {
        using Process proc = new Process();
        proc.StartInfo = new ProcessStartInfo("free -m");
        proc.StartInfo.FileName = "/bin/bash";
        proc.StartInfo.Arguments = "-c \"free -m\"";
        proc.StartInfo.RedirectStandardOutput = true;
        proc.Start();
        var free = proc.StandardOutput.ReadToEnd();

        var split = free.Split("\n");
        // Row 1 is the Mem: row. After splitting, index 1 is the total and index 3 is the free
        // amount in MiB, so "Mem: 7821 2034 4120" gives 7821 and 4120.
        var values = split[1].Split(" ", StringSplitOptions.RemoveEmptyEntries);
        return new MemoryInfo
        {
            TotalVisibleMemorySize = ulong.Parse(values[1]),
            FreePhysicalMemory = ulong.Parse(values[3]),
        };
    }
}
