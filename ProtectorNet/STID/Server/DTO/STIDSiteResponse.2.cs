/*
 * Maps a site's numeric id and name from the "SiteId" and "SiteName" keys.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.STID.Server.DTO
{
    [DataContract]
    public class STIDSiteResponse
    {
        [DataMember(Name = "SiteId")]
        public long SiteId { get; set; }
        [DataMember(Name = "SiteName")]
        public string? SiteName { get; set; }
    }
}
