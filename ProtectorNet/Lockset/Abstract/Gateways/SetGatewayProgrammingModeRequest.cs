/*
 * Asks for a gateway to enter a programming mode; the gateway id and mode must be set at object
 * initialization.
 */
namespace ProtectorNet.Lockset.Abstract.Gateways;

public sealed class SetGatewayProgrammingModeRequest
{
    public required string ExternalGatewayId { get; init; }
    public required GatewayProgrammingMode Mode { get; init; }

    // Optional: request that Lockset restores Normal mode after N minutes.
    // null = unknown/no timer enforced by Lockset.
    public int? DurationMinutes { get; init; }
}
