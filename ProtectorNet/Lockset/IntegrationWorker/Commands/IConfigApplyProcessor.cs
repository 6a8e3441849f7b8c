/*
 * Contract for carrying out one config-apply plan under a cancellation token.
 */
using ProtectorNet.Lockset.Abstract.Models;

namespace ProtectorNet.Lockset.IntegrationWorker.Commands;

public interface IConfigApplyProcessor
{
    Task ExecuteAsync(ConfigApplyPlan payload, CancellationToken ct);
}
