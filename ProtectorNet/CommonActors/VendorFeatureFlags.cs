/*
 * Vendor feature bit flags, each member a distinct power of two, so any set of features combines
 * with bitwise OR.
 */
namespace ProtectorNet.CommonActors
{
    using System;

    /// <summary>
    /// With Flags, ToString lists combined members, so Cameras | Maps (0x6) prints "Cameras, Maps".
    /// </summary>
    [Flags]
    public enum VendorFeatureFlags
    {
        ActionControlEngine = 0x00001,
        Cameras = 0x00002,
        Maps = 0x00004,
        LDAP = 0x00008,
        AntiPassback = 0x00010,
        EmailNotifications = 0x00020,
        WebPush = 0x00040,
        Elevators = 0x00080,
        UnmanagedDoors = 0x00100,
        MonitoredDoors = 0x00200,
        Update = 0x00400,
        MultiTenant = 0x00800,
        ProfilePictures = 0x01000,
        RENBELIX = 0x02000
    }
}
