/*
 * A device status event from the device server's WebSocket feed, shaped as
 * {"Device":{"id":...,"status":...}}.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.Biometrics.Suprema.DTOs.Events
{
    [DataContract]
    public class DeviceMessage
    {
        [DataMember(Name = "Device")]
        public DeviceEvent Device { get; set; }
    }

    [DataContract]
    public class DeviceEvent
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "status")]
        public DeviceStatus Status { get; set; }
    }
}
