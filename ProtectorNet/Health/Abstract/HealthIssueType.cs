/*
 * Lists every kind of health issue, grouped by comments into server, tenant, device, input and
 * server housekeeping checks. It is the type used with a tenant id to look up issues in the
 * tracker and settings in the settings manager.
 */
namespace ProtectorNet.Health.Abstract;

public enum HealthIssueType
{
    //
    // Server
    //

    ServerLowDiskSpace, 

    ServerLowMemory,

    ServerNewVersion,

    //
    // Tenant
    //

    TenantLicenseExpiry,

    TenantDatabaseSize,

    TenantDatabaseBackup,

    TenantLdapConflict,

    TenantUninstalledPanels,

    //
    // Device Warnings
    //

    DeviceDisconnected,

    DeviceNewFirmware,

    DeviceTampered,

    DeviceLowBattery,

    DeviceOverridden,

    //
    // Input warnings
    //

    DoorHeldOpen,

    DoorForcedOpen,

    InputShorted,

    InputNotConnected,

    ServerNetworkConnectivity,

    //
    // Server files, mail, updates and housekeeping
    //

    LocalFileWriteAccess,

    RemoteFileWriteAccess,

    IterationFailedEmailDelivery,

    PendingSoftwareUpdates,

    LogHealth,

    TemporaryFileHealth,

    TemporaryExportHealth,

    ObsoleteKeyHealth,

    PendingNotificationHealth,

    ThumbprintManagerHealth,

    /// <summary>
    /// Values come from declaration order, so adding new members after this one leaves earlier
    /// numbers unchanged.
    /// </summary>
    RemoteLocksetBatteryStatus
}
