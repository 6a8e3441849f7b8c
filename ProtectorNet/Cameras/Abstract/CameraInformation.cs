/*
 * Describes a camera as a device reports it. CameraInformation holds identity strings and nests
 * one CameraCapabilities summary. CameraVideoEncoderOptions stands apart and lists what the video
 * encoder accepts: resolutions, frame rates and min/max ranges.
 */
namespace ProtectorNet.Cameras.Abstract
{
    public class CameraInformation
    {
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string SerialNumber { get; set; }
        public string FirmwareVersion { get; set; }
        public CameraCapabilities Capabilities { get; set; }
    }

    public class CameraCapabilities
    {
        public int VideoSources { get; set; }
        public int AudioSources { get; set; }
        public int RelayOutputs { get; set; }
        public List<string> AuxiliaryCommands { get; set; }

        public bool PanTilt { get; set; }
        public bool Zoom { get; set; }
        /// <summary>
        /// PresetLimit and PresetTours are counts, while PanTilt and Zoom are plain yes/no flags.
        /// </summary>
        public int PresetLimit { get; set; }
        public int PresetTours { get; set; }
        public bool RtpTcp { get; set; }
        public bool RtpRtspTcp { get; set; }
        public int ProfileCount { get; set; }
    }

    public class CameraVideoEncoderOptions
    {
        public string Encoding { get; set; }
        public List<string> Resolutions { get; set; }
        /// <summary>
        /// Each Min/Max pair here is two independent settable values, and the class does not
        /// enforce that Min is at most Max.
        /// </summary>
        public int GovMin { get; set; }
        public int GovMax { get; set; }
        public List<int> FrameRatesSupported { get; set; }
        public int BitrateMin { get; set; }
        public int BitrateMax { get; set; }
        public int QualityMin { get; set; }
        public int QualityMax { get; set; }
        public bool GuaranteedFrameRateSupported { get; set; }
    }
}
