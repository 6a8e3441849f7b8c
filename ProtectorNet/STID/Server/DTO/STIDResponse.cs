/*
 * The reply to revoke, delete and send, holding an overall status and per-card messages.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.STID.Server.DTO;

[DataContract]
public class STIDResponse {
    [DataMember(Name = "StatusCode")]
    public long StatusCode { get; set; }

    [DataMember(Name="responseMessage")]
    public STIDResponseMessage[] ResponseMessage { get; set; }
}
