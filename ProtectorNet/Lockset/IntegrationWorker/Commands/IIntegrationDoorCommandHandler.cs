/*
 * Carries out door commands for one lockset provider (its Provider name, e.g. "Dorma").
 */
using ProtectorNet.Lockset.Abstract.Commands;

namespace ProtectorNet.Lockset.IntegrationWorker.Commands;

public interface IIntegrationDoorCommandHandler
{
    string Provider { get; }
    Task ExecuteAsync(IntegrationDoorCommandPayload payload, CancellationToken ct);
}
