/*
 * WebRTC session description whose properties serialize under the lowercase names "sdp" and "type"
 * through DataContract.
 */
using System;
using System.Runtime.Serialization;

namespace ProtectorNet.Cameras.Abstract
{
    [DataContract]
    public class WebRTCOffer
    {
        [DataMember(Name = "sdp")]
        public string SDP { get; set; }
        [DataMember(Name = "type")]
        public string Type { get; set; }
    }
}
