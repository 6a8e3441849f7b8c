/*
 * Contract for pushing job progress text for one tenant, customer, partition and device to a host.
 * It flags errors and completion, and cancellation defaults to none.
 */
using ProtectorNet.Lockset.Abstract.Events;

namespace ProtectorNet.Lockset.Abstract;

/// <summary>
/// Ticari/SaaS host pipeline / job kuyruğu durumunu SyleLio'e yükseltir (örn. SignalR). OSS implementasyonu yoktur — ticari host inject eder.
/// </summary>
public interface ILocksetJobNotifier
{
    Task NotifyAsync(
        Guid         tenantId,
        int          customerId,
        int          partitionId,
        string       deviceId,
        string       macAddress,
        string       message,
        bool         isError,
        bool         isComplete,
        CancellationToken ct = default);
}
