/*
 * Card record returned by the device server, in which id and card_id are separate fields. The
 * display_card_id, the card type and the Wiegand format come alongside them.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.Biometrics.Suprema.DTOs
{
    [DataContract]
    public class Card
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "card_id")]
        public string CardId { get; set; }

        [DataMember(Name = "display_card_id")]
        public string DisplayCardId { get; set; }

        [DataMember(Name = "card_type")]
        public CardType CardType { get; set; }

        [DataMember(Name = "wiegand_format_id")]
        public WiegandFormat WiegandFormat { get; set; }        
    }
}
