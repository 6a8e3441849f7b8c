/*
 * Outcomes of applying a config: done, accepted to finish later, skipped, or failed.
 */
namespace SyleLio.Lockset.Abstract.Models;

public enum ConfigApplyStatus
{
    Success = 0,
    AcceptedAsync = 1,
    Skipped = 2,
    Failed = 3
}
