/*
 * Reads the gateway's Wi-Fi client settings; every field, including the enable flag and the key
 * index, is kept as the raw string the gateway sends.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses
{
    [DataContract]
    public class WifiSettingsBody
    {
        [DataMember(Name = "wifiEnable")]
        public string WifiEnable { get; set; }

        /// <summary>
        /// "G****"
        /// </summary>
        [DataMember(Name = "ssid")]
        public string SSID { get; set; }

        /// <summary>
        /// Holds the Wi-Fi key as plain text under the psswd key, so it is present wherever this
        /// object is serialized.
        /// </summary>
        [DataMember(Name = "psswd")]
        public string SecurityKey { get; set; }

        [DataMember(Name = "usrNm")]
        public string UserName { get; set; }

        [DataMember(Name = "wifiSec")]
        public string WifiSecurity { get; set; }

        [DataMember(Name = "kyIndx")]
        public string KeyIndex { get; set; }
    }
}
