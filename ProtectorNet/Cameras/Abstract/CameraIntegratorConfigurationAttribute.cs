using System;

namespace ProtectorNet.Cameras.Abstract
{
    /// <summary>
    /// Attribute carrying per-vendor limits; it is read from the members of CameraIntegratorType,
    /// where every member applies it.
    /// </summary>
    public class CameraIntegratorConfigurationAttribute: Attribute
    {
        /// <summary>
        /// Maximum number of devices allowed per integrator to camera device association
        /// </summary>
        public CameraIntegratorConfigurationAttribute() { 
            // Defaults to one device per camera association unless a vendor sets a higher limit.
            MaxCameraToDeviceAssociatons = 1;
        }
        public int MaxCameraToDeviceAssociatons { get; set; }
    }
}
