/*
 * Builds the configuration request sent to a lock, wrapped under the config key. Only members
 * marked DataMember go into the JSON. The numeric settings are nullable, so unset values stay null
 * instead of becoming zero.
 */
using System;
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
        /// <summary>
        /// Name has no DataMember, and because the class is a DataContract, both Newtonsoft and
        /// DataContractSerializer leave it out of the JSON. The same holds for JaguarSectors,
        /// LockId, GroupIds, FirstManIn, BatteryFailState and the daylight-saving members below.
        /// </summary>
        public string Name { get; set; }

        [DataMember(Name = "type")]
        public string Type { get; set; }

        /// <summary>
        /// The relock, door-prop and ADA delay values are nullable unsigned numbers: a negative
        /// value cannot be stored, and null marks the setting as unset.
        /// </summary>
        [DataMember(Name = "relock")]
        public uint? RelockTime { get; set; }

        public uint? JaguarSectors { get; set; }

        public uint? LockId { get; set; }

        public uint? GroupIds { get; set; }

        [DataMember(Name = "doorProp")]
        public uint? DoorPropTime { get; set; }

        [DataMember(Name = "ada")]
        public uint? ADADelay { get; set; }

        public int? FirstManIn { get; set; }

        public string BatteryFailState { get; set; }

        public int? DaylightSavingsTime { get; set; }

        public string DSTStart { get; set; }

        public string DSTEnd { get; set; }

        /// <summary>
        /// "20210605T102036"
        /// </summary>
        [DataMember(Name = "rtcTime")]
        public string ClockTime { get; set; }

        /// <summary>
        /// The firmware URL and its download and implement times use the same fwurl, fwDwnldTm and
        /// fwImplTm keys as the gateway-level request.
        /// </summary>
        [DataMember(Name = "fwurl")]
        public string FirmwareURL { get; set; }

        [DataMember(Name = "fwDwnldTm")]
        public string FirmwareDownloadTime { get; set; }

        [DataMember(Name = "fwImplTm")]
        public string FirmwareUpdateTime { get; set; }

        /// <summary>
        /// From here on, the feature switches and reader settings are strings, not bools, so the
        /// flag text is sent exactly as set.
        /// </summary>
        [DataMember(Name = "dpsEn")]
        public string DPSEnable { get; set; }

        [DataMember(Name = "bprEn")]
        public string BeeperEnable { get; set; }

        /// <summary>
        /// "LOW", "MEDIUM", or "HIGH"
        /// </summary>
        [DataMember(Name = "rdrSense")]
        public string ReaderSensitivity { get; set; }

        [DataMember(Name = "invCrdAudEn")]
        public string InvCardAuditEnable { get; set; }

        [DataMember(Name = "proxConfHID")]
        public string ProxConfHID { get; set; }

        [DataMember(Name = "proxConfGECASI")]
        public string ProxConfGECASI { get; set; }

        [DataMember(Name = "proxConfGE4001")]
        public string ProxConfGE4001 { get; set; }

        [DataMember(Name = "proxConfGE4002")]
        public string ProxConfGE4002 { get; set; }

        [DataMember(Name = "proxConfAWID")]
        public string ProxConfAWID { get; set; }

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
    }
}
