/*
 * Models device status replies. EdgeDeviceStatus carries one status body under "edgeDevice", and
 * AllEdgeDeviceStatus carries a list under the same name, so the reply shape (object or array)
 * decides which wrapper to use. Each body holds a link id, a lock status and a sensor status, and
 * every state value is a string.
 */
using System.Collections.Generic;

using System.Runtime.Serialization;

namespace ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses
{
    [DataContract]
    public class EdgeDeviceStatus
    {
        [DataMember(Name = "edgeDevice")]
        public EdgeDeviceStatusBody EdgeDevice { get; set; }
    }

    /// <summary>
    /// A single-object reply can't be read into this list wrapper, and an array can't be read into
    /// EdgeDeviceStatus, so pick the wrapper that matches the reply.
    /// </summary>
    [DataContract]
    public class AllEdgeDeviceStatus
    {
        [DataMember(Name = "edgeDevice")]
        public List<EdgeDeviceStatusBody> EdgeDevice { get; set; }
    }

    [DataContract]
    public class EdgeDeviceStatusBody
    {
        [DataMember(Name = "linkId")]
        public string LinkId { get; set; }

        [DataMember(Name = "lockStatus")]
        public LockStatusBody LockStatus { get; set; }

        [DataMember(Name = "sensorStatus")]
        public SensorStatusBody SensorStatus { get; set; }
    }

    [DataContract]
    public class LockStatusBody
    {
        [DataMember(Name = "currentLockState")]
        public string CurrentLockState { get; set; }
    }

    [DataContract]
    public class SensorStatusBody
    {
        /// <summary>
        /// The wire name "locked" maps to a property named CurrentLockState, the same property name
        /// LockStatusBody uses for "currentLockState". They come from different wire fields, so
        /// don't merge them by property name.
        /// </summary>
        [DataMember(Name = "locked")]
        public string CurrentLockState { get; set; }
        [DataMember(Name = "auxPosition")]
        public string AuxPosition { get; set; }
        [DataMember(Name = "alarmPosition")]
        public string AlarmPosition { get; set; }
        [DataMember(Name = "primaryBatteryStatus")]
        public string PrimaryBatteryStatus { get; set; }
        [DataMember(Name = "rtcBatteryStatus")]
        public string RtcBatteryStatus { get; set; }
        [DataMember(Name = "doorOpen")]
        public string DoorOpen { get; set; }
        [DataMember(Name = "ipbActive")]
        public string IpbActive { get; set; }
        [DataMember(Name = "rexActive")]
        public string RexActive { get; set; }
        [DataMember(Name = "renActive")]
        public string RenActive { get; set; }
        [DataMember(Name = "relActive")]
        public string RelActive { get; set; }
        [DataMember(Name = "deadBoltExtended")]
        public string DeadBoltExtended { get; set; }
        [DataMember(Name = "keyOverrideActive")]
        public string KeyOverrideActive { get; set; }
        [DataMember(Name = "fdrActive")]
        public string FdrActive { get; set; }
        [DataMember(Name = "tamperOpen")]
        public string TamperOpen { get; set; }
        [DataMember(Name = "bprActive")]
        public string BprActive { get; set; }
        [DataMember(Name = "ledActive")]
        public string LedActive { get; set; }
    }
}
