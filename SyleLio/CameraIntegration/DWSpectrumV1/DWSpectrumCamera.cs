/*
 * Holds one camera's values as plain strings. DWSpectrumV1CameraSyncronizer fills one per reported
 * camera and copies it onto stored camera records; SiteName carries the server's camera id.
 */
using ProtectorNet.Cameras.Abstract;

namespace ProtectorNet.CameraIntegration.DWSpectrumV1
{
    class DWSpectrumCamera : ICameraFromIntegrator
    {
        public string ServerName { get; set; }

        public string SiteName { get; set; }

        public string SiteUri { get; set; }

        public string UniqueId { get; set; }

        public string DisplayName { get; set; }

        public string CameraType { get; set; }

        public string ConnectionState { get; set; }

        public string PresetList { get; set; }

        public string Resolution { get; set; }
    }
}
