/*
 * One vendor site as listed by GetSites; its SiteId scopes card and reader queries.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.STID.Server.DTO;

[DataContract]
public class STIDSiteResponse {
    [DataMember(Name = "SiteId")]
    public long SiteId { get; set; }

    [DataMember(Name = "SiteName")]
    public string SiteName { get; set; } = null!;
}
