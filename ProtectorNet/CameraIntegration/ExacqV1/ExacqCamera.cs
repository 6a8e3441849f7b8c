using System.Linq;
using ProtectorNet.Cameras.Abstract;

namespace ProtectorNet.CameraIntegration.ExacqV1
{
    /// <summary>
    /// Plain settable data holder with no validation: every property may be null or empty until the
    /// integrator fills it, so consumers of ICameraFromIntegrator must check each value before use.
    /// Only line 10 is numbered, so notes about individual properties, such as parsing the
    /// comma-separated PresetList, belong here.
    /// </summary>
    public class ExacqCamera:ICameraFromIntegrator
    {
        /// <summary>
        /// From rolemapping table. Site1, Room98 etc, additional data for IUnit.
        /// </summary>
        public string SiteName { get; set; }

        /// <summary>
        /// Generated based on SiteName. This is the folder under http root which is shared as smb drive.
        /// </summary>
        public string SiteUri { get; set; }

        /// <summary>
        /// Unique id from RTSP path
        /// </summary>
        public string UniqueId { get; set; }

        /// <summary>
        /// Camera Name
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Camera type like RTSP from vendor class.
        /// </summary>
        public string CameraType { get; set; }

        /// <summary>
        /// Connected/Disconnected etc.
        /// </summary>
        public string ConnectionState { get; set; }

        /// <summary>
        /// Manufacturer specific list. Here it is Comma separated preset names for Exacq. 
        /// </summary>
        public string PresetList { get; set; }

        /// <summary>
        /// from VideoResolution dropdown / 64,32,16 etc prefixed with D1,HD1,STD etc by vendor class.
        /// </summary>
        public string Resolution { get; set; }
    }
}
