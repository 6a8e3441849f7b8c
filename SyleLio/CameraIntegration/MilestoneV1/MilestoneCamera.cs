/*
 * Holds one integrator-reported camera's details as settable strings, with no behavior of its own.
 */
using ProtectorNet.Cameras.Abstract;

namespace ProtectorNet.CameraIntegration.MilestoneV1
{
    public class MilestoneCamera : ICameraFromIntegrator
    {
        public string SiteName { get; set; }
        public string SiteUri { get; set; }
        public string UniqueId { get; set; }
        /// <summary>
        /// These start null too; null! only silences the compiler's nullable warnings until a
        /// caller assigns them.
        /// </summary>
        public string DisplayName { get; set; } = null!;
        public string CameraType { get; set; } = null!;
        public string ConnectionState { get; set; } = null!;
        public string PresetList { get; set; } = null!;
        public string Resolution { get; set; } = null!;
    }
}
