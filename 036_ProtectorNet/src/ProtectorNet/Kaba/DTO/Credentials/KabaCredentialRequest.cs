/*
 * A credential to create, as the lock vendor's cloud API takes it.
 */
namespace ProtectorNet.Kaba.DTO.Credentials;

public class KabaCredentialRequest
{
}
