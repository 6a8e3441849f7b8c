/*
 * Configuration for one intercom: identity details, an extension, a secret, the owning integration
 * ID and an optional string settings map.
 */
namespace ProtectorNet.Cameras.Common.Intercoms
{
    public class IntercomConfiguration
    {
        public int Id { get; set; }
        public string? Name { get; set; }
        public DateTime LastUpdated { get; set; }
        public string? Model { get; set; }
        public string? FirmwareVersion { get; set; }
        public string? SerialNumber { get; set; }
        public string? MACAddress { get; set; }
        public int Extension { get; set; }
        public string? Secret { get; set; }
        public int IntercomIntegrationId { get; set; }
        public Dictionary<string, string>? Config { get; set; }

        /// <summary>
        /// Base64SIPPassword is only a flag, and this class does no encoding itself.
        /// </summary>
        public bool Base64SIPPassword {get; set;}
    }
}
