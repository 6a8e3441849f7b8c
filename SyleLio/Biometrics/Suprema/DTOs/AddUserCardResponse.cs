/*
 * Response shaped as {"User":{"cards":[{"id":...}]}}, listing the cards attached to a user. Each
 * "id" value is read into CardId.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.Biometrics.Suprema.DTOs
{
    [DataContract]
    public class AddUserCardResponse
    {
        [DataMember(Name = "User")]
        public AddUserCards UserCards { get; set; }
    }

    [DataContract]
    public class AddUserCards
    {
        [DataMember(Name = "cards")]
        public AddCardUser[] Cards { get; set; }
    }

    [DataContract]
    public class AddCardUser
    {
        [DataMember(Name = "id")] 
        public string CardId { get; set; }       
    }
}
