/*
 * Carries a reader configuration's name and numeric id, each bound to a key with the same name.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.STID.Server.DTO
{
    [DataContract]
    public class ReaderConfigurationResponse
    {
        [DataMember(Name = "ConfigurationName")]
        public string? ConfigurationName { get; set; }
        [DataMember(Name = "ConfigurationId")]
        public long ConfigurationId { get; set; }
    }
}
