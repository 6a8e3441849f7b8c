/*
 * Wraps the gateway's link list reply: the linked devices, plus doors that have no link and door
 * names reported as removed.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses
{
    [DataContract]
    public class GatewayLinkListResponse
    {
        [DataMember(Name = "linkList")]
        public List<GatewayLinkListResponseBody> LinkList { get; set; }

        /// <summary>
        /// Both door lists start out empty, so when the key is absent an object built by code or by
        /// Newtonsoft holds an empty list rather than null. LinkList has no initializer and stays
        /// null.
        /// </summary>
        [DataMember(Name = "doorsWithoutLink")]
        public List<GatewayDoorWithoutLink> DoorsWithoutLink { get; set; } = new List<GatewayDoorWithoutLink>();

        [DataMember(Name = "doorsRemovedInEngage")]
        public List<string> DoorsRemovedInEngage { get; set; } = new List<string>();
    }

    [DataContract]
    public class GatewayDoorWithoutLink
    {
        [DataMember(Name = "doorName")]
        public string DoorName { get; set; }

        [DataMember(Name = "serialNumber")]
        public string SerialNumber { get; set; }
    }
}
