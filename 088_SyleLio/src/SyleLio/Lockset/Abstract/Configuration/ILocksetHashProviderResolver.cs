/*
 * Finds a hash provider by name and returns null if none is registered.
 */
namespace SyleLio.Lockset.Abstract.Configuration;

public interface ILocksetHashProviderResolver
{
    ILocksetHashProvider? TryResolve(string provider);
}
