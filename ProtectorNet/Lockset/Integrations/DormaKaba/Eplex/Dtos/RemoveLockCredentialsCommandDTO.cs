/*
 * The vendor cloud's wire form (E-Plex REST, JSON): The body that removes credentials from a lock by their card data in hex.
 */
namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Dtos;

public sealed class RemoveLockCredentialsCommandDTO
{
    public int CommandID { get; set; }
    public List<string> CredentialsHex { get; set; } = new();
}
