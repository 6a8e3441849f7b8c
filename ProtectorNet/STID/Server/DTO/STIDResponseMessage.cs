/*
 * One result message from the vendor; AddVirtualCard and EditVirtualCard return it directly.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace ProtectorNet.STID.Server.DTO;

/// <summary>
/// Null members are left out when this object is serialized, so only the fields that are present
/// appear in the JSON.
/// </summary>
[DataContract]
[JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)] // Seems DataContract doesn't handle this like it should
public class STIDResponseMessage {
    /// <summary>
    /// Nullable because messages that don't concern a particular card have no card id.
    /// </summary>
    [DataMember(Name = "VirtualCardId")]
    public long? VirtualCardId { get; set; }

    [DataMember(Name = "StatusCode")]
    public long? StatusCode { get; set; } = null;

    [DataMember(Name = "ResponseMessage")]
    public string? ResponseMessage { get; set; } = null;

    [DataMember(Name = "Message")]
    public string? Message { get; set; } = null;
}
