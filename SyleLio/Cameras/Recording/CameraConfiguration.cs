/*
 * Holds one camera's address and login fields, serial and firmware, together with its profiles,
 * video sources, video source, video encoder and audio encoder configurations, and analytics. It
 * contains no logic. Every list starts empty, so callers can add to it without a null check.
 * LastUpdated is never set automatically and has to be written by whoever fills the object.
 */
using ProtectorNet.Db;
using ProtectorNet.Db.VMS;

namespace ProtectorNet.Cameras.Recording
{
    public class CameraConfiguration
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string IpAddress { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }

        public string SerialNumber { get; set; }
        public string FirmwareVersion { get; set; }

        public List<CameraProfile> Profiles { get; set; } = new();
        public List<CameraVideoSource> VideoSources { get; set; } = new();
        public List<CameraVideoSourceConfiguration> VideoSourceConfigurations { get; set; } = new();
        public List<CameraVideoEncoderConfiguration> VideoEncoderConfigurations { get; set; } = new();
        public List<CameraAudioEncoderConfiguration> AudioEncoderConfigurations { get; set; } = new();
        public List<CameraAnalytics> Analytics { get; set; } = new();
        public DateTime LastUpdated { get; set; }
    }
}
