/*
 * Contract for carrying out one queued door-command payload, coordinating it across the door
 * groups and ports it touches.
 */
using ProtectorNet.Lockset.IntegrationWorker.Commands;

namespace ProtectorNet.Lockset.Abstract.Commands;

/// <summary>
/// Kuyruktaki bir <see cref="IntegrationDoorCommandPayload"/>'u deneyimler
///  birden fazla portlu kapı grubunu yönlendirir/koordine eder.
/// </summary>
public interface IDoorCommandProcessor
{
    Task ExecuteAsync(IntegrationDoorCommandPayload payload, CancellationToken ct);
}
