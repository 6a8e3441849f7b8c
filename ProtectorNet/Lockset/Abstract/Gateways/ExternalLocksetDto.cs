/*
 * Immutable discovered lockset; ExternalId and Name must be set at creation.
 */
namespace ProtectorNet.Lockset.Abstract.Gateways;

public sealed record ExternalLocksetDto
{
    public required string ExternalId { get; init; }
    public required string Name { get; init; }
    public bool IsAccepted { get; init; }
}
