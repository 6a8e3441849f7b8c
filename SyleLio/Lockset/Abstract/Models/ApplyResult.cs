/*
 * Reports the outcome of applying a configuration, with factory methods that fill only the fields
 * each status uses.
 */
namespace ProtectorNet.Lockset.Abstract.Models;

public sealed record ApplyResult(
    ConfigApplyStatus Status,
    int? ExternalCommandId = null,
    string? Error = null,
    bool IsTemporary = false
)
{
    public static ApplyResult Ok() => new(ConfigApplyStatus.Success);
    /// <summary>
    /// Only this factory sets ExternalCommandId.
    /// </summary>
    public static ApplyResult Accepted(int commandId) => new(ConfigApplyStatus.AcceptedAsync, commandId);
    public static ApplyResult Skip() => new(ConfigApplyStatus.Skipped);
    /// <summary>
    /// Only a failure carries an Error and can set IsTemporary.
    /// </summary>
    public static ApplyResult Fail(string error, bool temporary) =>
        new(ConfigApplyStatus.Failed, Error: error, IsTemporary: temporary);
}
