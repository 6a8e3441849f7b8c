/*
 * Holds one device reported by the integrator; the synchronizer fills it from a site's device
 * list, then matches UniqueId against each camera's CameraAddress1 to update that camera or add a
 * new one.
 */
using System.Diagnostics.CodeAnalysis;
using ProtectorNet.Cameras.Abstract;

namespace ProtectorNet.CameraIntegration.ValnebexV1
{
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public class ValnebexCamera : ICameraFromIntegrator
    {
        public string SiteName { get; set; }
        public string SiteUri { get; set; }
        /// <summary>
        /// Set from the device Uri; a changed value matches no CameraAddress1, so a new camera is
        /// added.
        /// </summary>
        public string UniqueId { get; set; }
        public string DisplayName { get; set; }
        public string CameraType { get; set; }
        public string ConnectionState { get; set; }
        public string PresetList { get; set; }
        public string Resolution { get; set; }
    }
}
