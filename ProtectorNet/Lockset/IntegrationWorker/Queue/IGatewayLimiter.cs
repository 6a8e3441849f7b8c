/*
 * Bounds how many locksets of one gateway are worked on at once (the vendor's limit per gateway);
 * disposing what AcquireAsync returns frees the place.
 */
namespace ProtectorNet.Lockset.IntegrationWorker.Queue;

public interface IGatewayLimiter
{
    Task<IDisposable> AcquireAsync(string gatewayScopeKey, string integrationKey, CancellationToken ct);
}
