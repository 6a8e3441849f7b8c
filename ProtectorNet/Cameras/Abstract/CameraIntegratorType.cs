using System.ComponentModel;

namespace ProtectorNet.Cameras.Abstract
{
    /// <summary>
    /// The Description text is the display name shown for each vendor; numeric values are explicit,
    /// so keep them fixed when adding members.
    /// </summary>
    public enum CameraIntegratorType
    {
        /// <summary>
        /// ValnebexNet is the only vendor allowing up to 16 camera-to-device associations; all others
        /// keep the default of 1.
        /// </summary>
        [Description("ValnebexNet")]
        [CameraIntegratorConfiguration(MaxCameraToDeviceAssociatons = 16)]
        ValnebexNet = 0,
        [Description("Milestone")]
        [CameraIntegratorConfiguration()]
        Milestone = 1,
        [Description("exacqVision")]
        [CameraIntegratorConfiguration()]
        ExacqVision = 2,
        [Description("Digital Watchdog Spectrum")]
        [CameraIntegratorConfiguration()]
        DWSpectrum = 3,
        [Description("Valnebex Valerus")]
        [CameraIntegratorConfiguration()]
        Valerus = 4,
        [Description("Hikvision")]
        [CameraIntegratorConfiguration()]
        Hikvision = 5,
        [Description("Hikvision DVR (Experimental)")]
        [CameraIntegratorConfiguration()]
        HikvisionDVR = 6,
        THIRD_PARTY_ONVIF_PROFILE_T = 7,
        OEM_ONVIF_PROFILE_T = 8,
        // The integrators the vendor builds offer (VendorSpecific.VendorFeatures.CameraIntegrators).
        [Description("ValnebexAC")]
        [CameraIntegratorConfiguration()]
        ValnebexAC = 9,
        [Description("Falcon Streamer")]
        [CameraIntegratorConfiguration()]
        FalconStreamer = 10,
        [Description("Pilot Standard")]
        [CameraIntegratorConfiguration()]
        PilotStandard = 11,
        [Description("Axis")]
        [CameraIntegratorConfiguration()]
        Axis = 12,
        [Description("Dahua")]
        [CameraIntegratorConfiguration()]
        Dahua = 13,
        [Description("LiveView")]
        [CameraIntegratorConfiguration()]
        LiveView = 14,
        // The vendor's own recording server, which connects in to the RecordingHub (055). Guess: the
        // next free value (the files name no number for it).
        [Description("Recording Server")]
        [CameraIntegratorConfiguration()]
        RecordingServer = 15
    }
}
