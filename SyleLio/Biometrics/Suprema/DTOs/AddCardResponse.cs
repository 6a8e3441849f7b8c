/*
 * Response to adding cards, carrying the created cards under "CardCollection" and the server's
 * status object under "Response". That status object is read into the property named Reponse.
 */
using ProtectorNet.Biometrics.Suprema.Server;
using System.Runtime.Serialization;
using System.Security.Principal;

namespace ProtectorNet.Biometrics.Suprema.DTOs
{
    [DataContract]
    public class AddCardResponse
    {
        [DataMember(Name = "CardCollection")]
        public AddCardResponseBody CardCollection { get; set; }

        [DataMember(Name = "Response")] 
        public SupremaApiClient.Response Reponse { get; set; }
    }

    [DataContract]
    public class AddCardResponseBody
    {
        [DataMember(Name = "total")]
        public string Total { get; set; }

        [DataMember(Name = "rows")]
        public Card[] Cards { get; set; }        
    }
}
