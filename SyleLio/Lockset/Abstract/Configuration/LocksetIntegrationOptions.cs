/*
 * Bound options for the lockset integration section: the initial-status-load switch, the
 * encryption key and per-integration vendor options.
 */
namespace ProtectorNet.Lockset.Abstract.Configuration;

public sealed class LocksetIntegrationOptions
{
    public const string Section = "LocksetIntegration";

    public bool SkipInitialStatusLoad { get; set; }

    public string EncryptionKey { get; set; } = string.Empty;

    /// <summary>
    /// Keys match regardless of letter case. GetVendor returns the shared Default for a blank key,
    /// a missing key or a null entry.
    /// </summary>
    public Dictionary<string, LocksetVendorOptions> Vendors { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>integrationKey için vendor options; yoksa <see cref="LocksetVendorOptions.Default"/>.</summary>
    public LocksetVendorOptions GetVendor(string integrationKey)
        => !string.IsNullOrWhiteSpace(integrationKey) && Vendors.TryGetValue(integrationKey, out var vendorOpt) && vendorOpt is not null 
        ? vendorOpt 
        : LocksetVendorOptions.Default;
}
