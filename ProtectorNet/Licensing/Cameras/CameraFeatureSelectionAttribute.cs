/*
 * Attaches a camera count and feature flags to an enum member, set with named arguments.
 */
using System;

namespace ProtectorNet.Licensing.Cameras
{
    public class CameraFeatureSelectionAttribute : Attribute
    {
        public int CameraCount { get; set; }

        public CameraFeature Features { get; set; }
        public CameraFeatureSelectionAttribute()
        {
        }

    }
}
