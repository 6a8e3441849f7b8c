/*
 * Declares the contract for reading disk usage and memory figures; the memory result is nullable,
 * so callers must handle a missing value.
 */
using System.Threading.Tasks;

namespace ProtectorNet.Native.Abstract;

public interface IServerStats
{
    Task<decimal> GetDiskUsage();
    Task<MemoryInfo?> GetMemoryUsage();
}
