/*
 * Routes a piece of queued lockset work ("door.command", "config.apply") by its type to its processor.
 */
namespace ProtectorNet.Lockset.IntegrationWorker.Commands;

public interface IIntegrationWorkDispatcher
{
    Task DispatchAsync(string workType, string payloadJson, CancellationToken ct);
}
