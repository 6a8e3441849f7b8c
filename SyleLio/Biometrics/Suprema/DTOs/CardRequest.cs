/*
 * One card sent to the device server when cards are added: the card's id (the encoded credential)
 * and the id shown for it.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.Biometrics.Suprema.DTOs
{
    [DataContract]
    public class CardRequest
    {
        [DataMember(Name = "card_id")]
        public string CardId { get; set; }

        [DataMember(Name = "display_card_id")]
        public string DisplayCardId { get; set; }
    }
}
