/*
 * Contract for carrying out one queued door-command payload, coordinating it across the door
 * groups and ports it touches.
 */
using SyleLio.Lockset.IntegrationWorker.Commands;

namespace SyleLio.Lockset.Abstract.Commands;

/// <summary>
/// Kuyruktaki bir <see cref="IntegrationDoorCommandPayload"/>'u deneyimler
///  birden fazla portlu kapı grubunu yönlendirir/koordine eder.
/// </summary>
public interface IDoorCommandProcessor
{
    Task ExecuteAsync(IntegrationDoorCommandPayload payload, CancellationToken ct);
}
