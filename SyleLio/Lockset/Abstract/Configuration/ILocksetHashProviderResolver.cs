/*
 * Finds a hash provider by name and returns null if none is registered.
 */
namespace ProtectorNet.Lockset.Abstract.Configuration;

public interface ILocksetHashProviderResolver
{
    ILocksetHashProvider? TryResolve(string provider);
}
