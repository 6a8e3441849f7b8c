/*
 * The request body naming the cards to revoke, delete or send within one site.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.STID.Server.DTO;

[DataContract]
public class VirtualCardAccess {

    /// <summary>
    /// Serialized as lowercase "ids" and "siteId" through the DataMember names.
    /// </summary>
    [DataMember(Name = "ids")]
    public long[] Ids { get; set; }

    [DataMember(Name = "siteId")]
    public long SiteId { get; set; }

    [DataMember(Name = "accessToken")]
    public string AccessToken { get; set; }
}
