/*
 * Request body naming a set of card ids for one site, with the access token; Ids may be null.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.STID.Server.DTO
{
    [DataContract]
    public class VirtualCardAccess
    {
        [DataMember(Name = "ids")]
        public long[]? Ids { get; set; }
        [DataMember(Name = "siteId")]
        public long SiteId { get; set; }
        [DataMember(Name = "accessToken")]
        public string? AccessToken { get; set; }
    }
}
