/*
 * A provider-keyed port that executes one config-apply payload asynchronously.
 */
namespace ProtectorNet.Lockset.IntegrationWorker.Commands;

public interface IIntegrationConfigApplyPort
{
    string Provider { get; }
    Task ExecuteAsync(IntegrationConfigApplyPayload payload, CancellationToken ct);
}
