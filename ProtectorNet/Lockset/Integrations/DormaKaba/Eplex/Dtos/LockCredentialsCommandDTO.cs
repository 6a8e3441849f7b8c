/*
 * The vendor cloud's wire form (E-Plex REST, JSON): The body that adds credentials to a lock.
 */
namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Dtos;

public sealed class LockCredentialsCommandDTO
{
    public int CommandID { get; set; }
    public List<LockCredentialDTO> LockCredentials { get; set; } = new();
}
