/*
 * One reader configuration of a site, as listed by GetReaderConfigs and cached per site.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.STID.Server.DTO;

[DataContract]
public class ReaderConfigurationResponse {
    [DataMember(Name = "ConfigurationName")]
    public string ConfigurationName { get; set; } = null!;

    [DataMember(Name = "ConfigurationId")]
    public long ConfigurationId { get; set; }
}
