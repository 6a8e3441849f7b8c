/*
 * Looks up the config-apply port registered for a provider name.
 */
namespace SyleLio.Lockset.Abstract.Configuration;

public interface ILocksetConfigApplyPortResolver
{
    ILocksetConfigApplyPort Resolve(string provider);
}
