/*
 * The vendor cloud's wire form (E-Plex REST, JSON): A gateway as the vendor lists it under a site.
 */
namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Dtos;

public sealed class GatewayDTO
{
    public Guid Id { get; set; }
    public string Mac { get; set; }
    public int Number { get; set; }
    public bool Online { get; set; }
    public bool JoinOn { get; set; }
    public bool ReadyToProgram { get; set; }
    public string TimeZoneInformation_ID { get; set; }
}
