/*
 * Reads the credit count from the "credits" key; a missing key leaves zero.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.STID.Server.DTO
{
    [DataContract]
    public class StidCreditsResponse
    {
        [DataMember(Name = "credits")]
        public long Credits { get; set; }
    }
}
