/*
 * Defines the camera license tiers and the camera feature flags. Each tier from Basic upward
 * carries its camera count in a CameraFeatureSelection attribute; NoFeatures has no attribute.
 * CameraFeature uses twelve single-bit values in a ushort, so features combine with bitwise OR.
 */
using System;

namespace ProtectorNet.Licensing.Cameras
{
    public enum CameraPackage : byte
    {
        NoFeatures,

        [CameraFeatureSelection(CameraCount = 20)]
        Basic,

        [CameraFeatureSelection(CameraCount = 40)]
        Essentials,

        [CameraFeatureSelection(CameraCount = 125)]
        Small,

        [CameraFeatureSelection(CameraCount = 500)]
        Mid,

        [CameraFeatureSelection(CameraCount = 1000)]
        Large,

        /// <summary>
        /// The highest tier uses the largest int value as its camera count.
        /// </summary>
        [CameraFeatureSelection(CameraCount = int.MaxValue)]
        Enterprise,
    }

    [Flags]
    public enum CameraFeature : ushort
    {
        None = 0x000,
        Flag1 = 0x001,
        Flag2 = 0x002,
        Flag3 = 0x004,
        Flag4 = 0x008,
        Flag5 = 0x010,
        Flag6 = 0x020,
        Flag7 = 0x040,
        Flag8 = 0x080,
        Flag9 = 0x100,
        Flag10 = 0x200,
        Flag11 = 0x400,
        Flag12 = 0x800
    }
}
