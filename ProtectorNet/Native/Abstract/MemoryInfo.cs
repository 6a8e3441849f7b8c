/*
 * Holds a memory snapshot as free and total amounts, derives the used amounts by subtraction and
 * turns them into rounded whole percentages.
 */
using System;

namespace ProtectorNet.Native.Abstract;

public struct MemoryInfo
{
    public ulong FreePhysicalMemory { get; init; }
    public ulong FreeVirtualMemory { get; init; }
    public ulong TotalVirtualMemorySize { get; init; }
    public ulong TotalVisibleMemorySize { get; init; }
    /// <summary>
    /// Both amounts are unsigned, so if free exceeds total the subtraction wraps to a huge value
    /// instead of going negative.
    /// </summary>
    public ulong UsedPhysicalMemory => TotalVisibleMemorySize - FreePhysicalMemory;
    public ulong UsedVirtualMemory => TotalVirtualMemorySize - FreeVirtualMemory;

    public int GetPhysicalUsagePercent()
    {
        // For example, total 8000 and free 2000 give used 6000, a ratio of 0.75 and a result of
        // 75; a total of zero makes the double division yield NaN rather than throw.
        var ratio = (double)UsedPhysicalMemory / TotalVisibleMemorySize;
        // Math.Round rounds halves to even by default, so 62.5 becomes 62.
        return (int)Math.Round(ratio * 100);
    }

    public int GetVirtualUsagePercent()
    {
        var ratio = (double)UsedVirtualMemory / TotalVirtualMemorySize;
        return (int)Math.Round(ratio * 100);
    }
}
