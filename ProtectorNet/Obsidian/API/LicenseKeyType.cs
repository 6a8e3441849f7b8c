/*
 * License key kinds, numbered 0 to 2 in declared order.
 */
namespace ProtectorNet.Obsidian.API;

    public enum LicenseKeyType
    {
        Access,
        Addon,
        Cameras
    }
