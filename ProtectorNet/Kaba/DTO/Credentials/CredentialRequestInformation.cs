/*
 * The type-specific payload of a credential to create on the lock vendor's cloud (a card, a PIN code or a
 * mobile credential): it names the credential and reads the id the cloud assigns from the cloud's answer.
 */
namespace ProtectorNet.Kaba.DTO.Credentials;

public abstract class CredentialRequestInformation
{
    public virtual string CredentialName(string name) => name;

    public virtual string CredentialIDFromResponse(KabaAPIResponse<string> response) => response.ResponseObject;
}
