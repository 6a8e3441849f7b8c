/*
 * The vendor cloud's wire form (E-Plex REST, JSON): The client certificate the vendor issues for a signing request, with its CA chain, in PEM.
 */
namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Dtos;

public sealed class CertificateResponseDTO
{
    public string Certificate { get; set; }
    public List<string> Chain { get; set; } = new();
}
