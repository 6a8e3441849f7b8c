/*
 * The type of a card record returned by the device server.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.Biometrics.Suprema.DTOs
{
    [DataContract]
    public class CardType
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }
    }
}
