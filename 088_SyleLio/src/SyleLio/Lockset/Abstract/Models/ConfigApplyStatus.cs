/*
 * Outcomes of applying a config: done, accepted to finish later, skipped, or failed.
 */
namespace ProtectorNet.Lockset.Abstract.Models;

public enum ConfigApplyStatus
{
    Success = 0,
    AcceptedAsync = 1,
    Skipped = 2,
    Failed = 3
}
