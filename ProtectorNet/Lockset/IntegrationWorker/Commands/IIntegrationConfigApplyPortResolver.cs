/*
 * Looks up the config-apply port that serves a given provider name.
 */
namespace ProtectorNet.Lockset.IntegrationWorker.Commands;

public interface IIntegrationConfigApplyPortResolver
{
    IIntegrationConfigApplyPort Resolve(string provider);
}
