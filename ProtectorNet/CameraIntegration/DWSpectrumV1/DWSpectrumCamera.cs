/*
 * Holds one camera's details as plain, settable text values that are exposed through the
 * integrator camera interface.
 */
using ProtectorNet.Cameras.Abstract.Enums;

namespace ProtectorNet.CameraIntegration.DWSpectrumV1
{
    /// <summary>
    /// Every property is an auto-implemented string with no validation or default, so each one is
    /// null until it is set, and values such as ConnectionState or Resolution are stored as
    /// unparsed text.
    /// </summary>
    internal class DWSpectrumCamera : Cameras.Abstract.ICameraFromIntegrator
    {
        /// <inheritdoc />
        public string ServerName { get; set; }

        /// <inheritdoc />
        public string SiteName { get; set; }

        /// <inheritdoc />
        public string SiteUri { get; set; }

        /// <inheritdoc />
        public string UniqueId { get; set; }

        /// <inheritdoc />
        public string DisplayName { get; set; }

        /// <inheritdoc />
        public string CameraType { get; set; }

        /// <inheritdoc />
        public string ConnectionState { get; set; }

        /// <inheritdoc />
        public string PresetList { get; set; }

        /// <inheritdoc />
        public string Resolution { get; set; }
    }
}
