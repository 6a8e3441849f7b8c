/*
 * Plain data carriers for gateway and lock status, time zones and firmware uploads; nothing here
 * calls anything. The two snapshot records are immutable and compare by value, and their firmware
 * version defaults to null when omitted. The time-zone and firmware classes have settable
 * properties that any code can change after construction.
 */

namespace ProtectorNet.Lockset.Abstract.Gateways;

public sealed record GatewaySnapshot(
    ExternalRef GatewayExternalId, 
    string      Name, 
    bool        Online, 
    string?     FirmwareVersion = default
    );

public sealed record LocksetSnapshot(
    ExternalRef  LocksetExternalId, 
    ExternalRef  GatewayExternalId, 
    string       Name, 
    bool         Online, 
    bool         IsAccepted, 
    string?      FirmwareVersion = default
    );

public sealed class DormaTimezoneDto
{
    /// <summary>
    /// Timezone id (e.g. "Istanbul Standard Time")
    /// </summary>
    public string Id { get; set; } = null!;
    /// <summary>
    /// UI display name (e.g. "(UTC+03:00) Istanbul")
    /// </summary>
    public string DisplayName { get; set; } = null!;

    /// <summary>
    /// Base UTC offset (e.g. "3:00:00")
    /// </summary>
    public string BaseUtcOffset { get; set; } = null!;
    public bool SupportsDaylightSavingsTime { get; set; }
}

public sealed class FirmwareFileDto
{
    public string Id { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;
}

public sealed class FirmwareStoreStatusDto
{
    public string GatewayId { get; set; } = string.Empty;
    /// <summary>
    /// A newly created status reads Idle at zero percent with a null Error.
    /// </summary>
    public string Status { get; set; } = "Idle";
    public int Percent { get; set; }
    public string? Error { get; set; }
}
