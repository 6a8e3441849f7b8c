/*
 * The reserved credit count read and cached by GetAvailableCredits.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.STID.Server.DTO;

[DataContract]
public class StidCreditsResponse {
    [DataMember(Name = "credits")]
    public long Credits { get; set; }
}
