/*
 * Immutable records carry what the lock hardware reports about a gateway or lockset, keyed by
 * external references. A uniform success-or-failure result sits alongside them, and its factory
 * methods keep the flag and the other fields consistent.
 */
namespace ProtectorNet.Lockset.IntegrationEngine.Abstractions.Models.Types;

using ProtectorNet.Lockset.Abstract;

public sealed record LocksetSnapshot
{
    public required ExternalRef GatewayExternalId { get; init; }
    public required ExternalRef LocksetExternalId { get; init; }

    public string? Name { get; init; }
    public bool Online { get; init; }

    /// <summary>
    /// Starts as an empty dictionary rather than null when no initializer sets it.
    /// </summary>
    public IDictionary<string, object?> Raw { get; init; } = new Dictionary<string, object?>();
}

public sealed record GatewaySnapshot
{
    public required ExternalRef GatewayExternalId { get; init; }
    public string? Name { get; init; }
    public bool Online { get; init; }

    public IDictionary<string, object?> Raw { get; init; } = new Dictionary<string, object?>();
}

public sealed record OperationResult(
  bool Success,
  string? Message = null,
  string? ErrorCode = null,
  Exception? Exception = null)
{
    public static OperationResult Ok(string? message = null)
      => new(true, message);

    /// <summary>
    /// Fail always sets Success to false and requires a message.
    /// </summary>
    public static OperationResult Fail(string message, string? errorCode = null, Exception? ex = null)
      => new(false, message, errorCode, ex);
}
