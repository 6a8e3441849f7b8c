/*
 * Builds the configuration request body. EngageConfigRequest nests one EngageConfigBody under the
 * key "config". The body holds lock settings such as relock, door-prop and ADA timings, clock
 * time, feature enable flags, firmware URL and times, and credential-format settings. Most flags
 * are strings rather than bools, and the timing values are nullable so a caller can leave them
 * unset.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.Lockset.Schlage.Common.DTO.GatewayRequests
{
    [DataContract]
    public class EngageConfigRequest
    {
        [DataMember(Name = "config")]
        public EngageConfigBody Config { get; set; }
    }

    [DataContract]
    public class EngageConfigBody
    {
        [DataMember(Name = "type")]
        public string Type { get; set; }

        /// <summary>
        /// Nullable timings let a request carry only the settings being changed. EmitDefaultValue
        /// is not set on these members, so how a null is written depends on the serializer's
        /// default handling.
        /// </summary>
        [DataMember(Name = "relock")]
        public uint? RelockTime { get; set; }

        [DataMember(Name = "doorProp")]
        public uint? DoorPropTime { get; set; }

        [DataMember(Name = "ada")]
        public uint? ADADelay { get; set; }

        [DataMember(Name = "rtcTime")]
        public string ClockTime { get; set; }

        [DataMember(Name = "dpsEn")]
        public string DPSEnable { get; set; }

        [DataMember(Name = "bprEn")]
        public string BeeperEnable { get; set; }

        [DataMember(Name = "invCrdAudEn")]
        public string InvCardAuditEnable { get; set; }

        [DataMember(Name = "fwurl")]
        public string FirmwareURL { get; set; }

        [DataMember(Name = "fwDwnldTm")]
        public string FirmwareDownloadTime { get; set; }

        [DataMember(Name = "fwImplTm")]
        public string FirmwareUpdateTime { get; set; }

        /// <summary>
        /// Each proxConf and card-technology entry is a plain string, so any format value is sent
        /// exactly as the caller supplies it.
        /// </summary>
        [DataMember(Name = "proxConfHID")]
        public string ProxConfHID { get; set; }

        [DataMember(Name = "proxConfAWID")]
        public string ProxConfAWID { get; set; }

        [DataMember(Name = "proxConfGECASI")]
        public string ProxConfGECASI { get; set; }

        [DataMember(Name = "proxConfGE4001")]
        public string ProxConfGE4001 { get; set; }

        [DataMember(Name = "proxConfGE4002")]
        public string ProxConfGE4002 { get; set; }

        [DataMember(Name = "uid14443")]
        public string Uid14443 { get; set; }

        [DataMember(Name = "mi14443")]
        public string Mi14443 { get; set; }

        [DataMember(Name = "mip14443")]
        public string Mip14443 { get; set; }

        [DataMember(Name = "noc14443")]
        public string Noc14443 { get; set; }

        [DataMember(Name = "uid15693")]
        public string Uid15693 { get; set; }

        [DataMember(Name = "iClsUID40b")]
        public string IClsUID40b { get; set; }

        [DataMember(Name = "iClsFrmt")]
        public string IClsFrmt { get; set; }

        [DataMember(Name = "blinkIntLed")]
        public string BlinkInteriorLed { get; set; }

        /// <summary>
        /// These two DataMember attributes give no Name, so their serialized keys are the
        /// Pascal-case property names themselves, unlike the short keys above.
        /// </summary>
        [DataMember]
        public bool? DisableForcedOpen { get; set; }

        [DataMember]
        public bool? DisableHeldOpen { get; set; }
    }
}
