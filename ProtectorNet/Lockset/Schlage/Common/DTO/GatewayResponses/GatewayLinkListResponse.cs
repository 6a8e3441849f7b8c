/*
 * Wraps the gateway link list response, mapping the linkList key to a list with one
 * GatewayLinkListResponseBody per listed link.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses
{
    [DataContract]
    public class GatewayLinkListResponse
    {
        [DataMember(Name = "linkList")]
        public List<GatewayLinkListResponseBody> LinkList { get; set; }
    }
}
