/*
 * Routes queued work by its work type, matched ignoring case. "door.command" is deserialized into
 * a door command payload for the door dispatcher, and "config.apply" into a plan for the
 * config-apply processor. Any other type throws.
 */
using System.Text.Json;
using ProtectorNet.Lockset.Abstract.Models;

namespace ProtectorNet.Lockset.IntegrationWorker.Commands;

public sealed class IntegrationWorkDispatcher : IIntegrationWorkDispatcher
{
    private readonly IIntegrationDoorCommandDispatcher _doorDispatcher;
    private readonly IConfigApplyProcessor _configApply;

    public IntegrationWorkDispatcher(
        IIntegrationDoorCommandDispatcher doorDispatcher,
        IConfigApplyProcessor configApply)
    {
        _doorDispatcher = doorDispatcher;
        _configApply = configApply;
    }

    public Task DispatchAsync(string workType, string payloadJson, CancellationToken ct)
    {
        if (string.Equals(workType, "door.command", StringComparison.OrdinalIgnoreCase))
        {
            // Deserialize returns null only for a JSON null literal, which becomes an
            // InvalidOperationException; malformed JSON throws JsonException before that.
            var payload = JsonSerializer.Deserialize<IntegrationDoorCommandPayload>(payloadJson, JsonOpts)
                ?? throw new InvalidOperationException("Invalid DoorCommand payload.");
            return _doorDispatcher.ExecuteAsync(payload, ct);
        }

        if (string.Equals(workType, "config.apply", StringComparison.OrdinalIgnoreCase))
        {
            var plan = JsonSerializer.Deserialize<ConfigApplyPlan>(payloadJson, JsonOpts)
                ?? throw new InvalidOperationException("Invalid ConfigApply payload.");
            return _configApply.ExecuteAsync(plan, ct);
        }

        throw new InvalidOperationException($"Unknown WorkType '{workType}'.");
    }

    /// <summary>
    /// Shared across calls; case-insensitive matching lets camelCase payload properties bind to the
    /// PascalCase members.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOpts = new() { PropertyNameCaseInsensitive = true };
}
