/*
 * A mobile credential to create on the lock vendor's cloud: the identifier (a phone number or a custom id),
 * its type ("phone" or "custom") and the mobile app.
 */
namespace ProtectorNet.Kaba.DTO.Credentials;

public class CredentialInformationMobile : CredentialRequestInformation
{
    public string Identifier { get; set; }
    public string IdentifierType { get; set; }
    public int MobileAppId { get; set; }
}
