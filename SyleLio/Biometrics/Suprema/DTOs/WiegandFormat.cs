/*
 * The Wiegand format of a card record returned by the device server.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.Biometrics.Suprema.DTOs
{
    [DataContract]
    public class WiegandFormat
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }
    }
}
