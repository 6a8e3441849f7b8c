/*
 * Data contract that maps the serialized keys cert_url and hash onto two string properties, so
 * only those names are read or written.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.Lockset.Schlage.Common.DTO
{
    [DataContract]
    public class CertificateURL
    {
        [DataMember(Name = "cert_url")]
        public string Cert_url { get; set; }

        [DataMember(Name = "hash")]
        public string Hash { get; set; }
    }
}
