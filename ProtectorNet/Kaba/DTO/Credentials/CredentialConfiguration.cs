/*
 * The settings of a credential to create on the lock vendor's cloud: its name.
 */
namespace ProtectorNet.Kaba.DTO.Credentials;

public class CredentialConfiguration
{
    public string Name { get; set; }
}
