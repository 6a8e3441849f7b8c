/*
 * Models a body with an HMAC in it. The "hmacData" member holds the HMAC type and value, and
 * "genPrmtrs" holds the main serial number, a message timestamp and an HMAC enable flag. Every
 * value is a string under a short wire name.
 */
using Newtonsoft.Json;

using System.Runtime.Serialization;

namespace ProtectorNet.Lockset.Schlage.Common.DTO
{
    [DataContract]
    public class EngageHMACBody
    {
        [DataMember(Name = "hmacData")]
        public HMACDataObject HMACData { get; set; }

        [DataMember(Name = "genPrmtrs")]
        public GEN_Parameters Parameters { get; set; }

        [DataContract]
        public class HMACDataObject
        {
            [DataMember(Name = "hmacType")]
            public string HMACType { get; set; }

            [DataMember(Name = "hmac")]
            public string HMAC { get; set; }
        }

        [DataContract]
        public class GEN_Parameters
        {
            [DataMember(Name = "mainSN")]
            public string MainSerialNumber { get; set; }

            /// <summary>
            /// The timestamp is kept as a plain string, so nothing here checks or converts its
            /// format.
            /// </summary>
            [DataMember(Name = "msgTS")]
            public string MessageTimeStamp { get; set; }

            [DataMember(Name = "hmacEnable")]
            public string HMACEnable { get; set; }
        }

    }
}
