/*
 * Contract for carrying out one config-apply plan under a cancellation token.
 */
using SyleLio.Lockset.Abstract.Models;

namespace SyleLio.Lockset.IntegrationWorker.Commands;

public interface IConfigApplyProcessor
{
    Task ExecuteAsync(ConfigApplyPlan payload, CancellationToken ct);
}
