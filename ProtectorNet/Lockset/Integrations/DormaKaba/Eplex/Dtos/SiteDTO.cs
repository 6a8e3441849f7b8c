/*
 * The vendor cloud's wire form (E-Plex REST, JSON): A site of the vendor's cloud.
 */
namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Dtos;

public sealed class SiteDTO
{
    public Guid Id { get; set; }
}
