using System.Runtime.Serialization;

namespace ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses
{
    /// <summary>
    /// Reply to GET /edgeDevices/{linkId}/time: the lock's clock as yyyyMMddHHmmss.
    /// </summary>
    [DataContract]
    public class LocksetDateTimeInfoResponse
    {
        [DataMember(Name = "rtcTime")]
        public string RtcTime { get; set; }
    }
}
