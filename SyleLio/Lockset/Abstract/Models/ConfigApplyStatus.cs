/*
 * Outcomes of applying a config: done, accepted to finish later, skipped, failed, or not supported by the vendor.
 */
namespace ProtectorNet.Lockset.Abstract.Models;

public enum ConfigApplyStatus
{
    Success = 0,
    AcceptedAsync = 1,
    Skipped = 2,
    Failed = 3,
    NotSupported = 4
}
