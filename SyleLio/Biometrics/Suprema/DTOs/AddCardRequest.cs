/*
 * Request body for adding cards, serialized as {"CardCollection":{"total":...,"rows":[...]}}. The
 * rows array starts with one element that stays null until the caller fills it.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.Biometrics.Suprema.DTOs
{
    [DataContract]
    public class AddCardRequest
    {
        [DataMember(Name = "CardCollection")]
        public AddCardRequestBody AddCardRequestBody { get; set; } = new AddCardRequestBody();        
    }

    [DataContract]
    public class AddCardRequestBody
    {
        [DataMember(Name = "total")]
        public string Total { get; set; }

        [DataMember(Name = "rows")]
        public CardRequest[] Cards { get; set; } = new CardRequest[1];
    }
}
