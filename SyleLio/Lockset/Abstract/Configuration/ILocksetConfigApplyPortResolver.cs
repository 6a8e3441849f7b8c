/*
 * Looks up the config-apply port registered for a provider name.
 */
namespace ProtectorNet.Lockset.Abstract.Configuration;

public interface ILocksetConfigApplyPortResolver
{
    ILocksetConfigApplyPort Resolve(string provider);
}
