/*
 * A credential to create, as the lock vendor's cloud API takes it.
 */
namespace ProtectorNet.Kaba.DTO.Credentials;

public class KabaCredentialRequest
{
    public CredentialRequestInformation Information { get; set; }
    public CredentialConfiguration Configuration { get; set; }
}
