/*
 * A PIN code credential to create on the lock vendor's cloud: its code of at least six digits.
 */
namespace ProtectorNet.Kaba.DTO.Credentials;

public class CredentialInformationCODE : CredentialRequestInformation
{
    public string Code { get; set; }
}
