/*
 * Immutable record of one event: tenant, kind, severity, time and optional gateway, lock, command
 * or card references. Required members must be set in the object initializer or the code does not
 * compile.
 */
namespace ProtectorNet.Lockset.Abstract.Events;

public sealed record CanonicalEvent
{
    public required Guid                               TenantId           { get; init; } 
    public required IntegrationKey            IntegrationKey     { get; init; }
    public required CanonicalEventType        Type               { get; init; }
    public required string                    EventName          { get; init; }
    public required CanonicalSeverity         Severity           { get; init; }
    public required CanonicalEntityType       EntityType         { get; init; }
    public required DateTime                  OccurredAt         { get; init; }
    public string?                            GatewayExternalId  { get; init; }
    public string?                            LocksetExternalId  { get; init; }
    public long?                              CommandId          { get; init; }
    public int?                               CardId             { get; init; }
    public string?                            Summary            { get; init; }
    /// <summary>
    /// Defaults to an empty list, so States is never null unless explicitly set so; record equality
    /// compares this list by reference.
    /// </summary>
    public IReadOnlyList<CanonicalState>      States             { get; init; } = new List<CanonicalState>();
    public RawIntegrationEvent?               Raw                { get; init; }
}


public sealed record CanonicalState(string StateId, string StateVal)
{
    public IReadOnlyList<object>? Params { get; init; }
}
