/*
 * Per-vendor tuning. Defaults are one lockset per gateway at a time and 120-second HTTP and
 * transfer-confirm timeouts.
 */
namespace ProtectorNet.Lockset.Abstract.Configuration;

public sealed class LocksetVendorOptions
{
    public static readonly LocksetVendorOptions Default = new();

    public int MaxConcurrentLocksetsPerGateway { get; set; } = 1;

    public int HttpTimeoutSeconds { get; set; } = 120;

    public int TransferConfirmTimeoutSeconds { get; set; } = 120;
}
