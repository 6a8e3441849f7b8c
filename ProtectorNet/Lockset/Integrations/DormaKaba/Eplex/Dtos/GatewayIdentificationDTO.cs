/*
 * The vendor cloud's wire form (E-Plex REST, JSON): A gateway's answer to the identification command.
 */
namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Dtos;

public sealed class GatewayIdentificationDTO
{
    public Guid Id { get; set; }
    public string MacAddress { get; set; }
    public int Node { get; set; }
    public string FirmwareVersion { get; set; }
    public string FirmwareBootVersion { get; set; }
    public string AvrVersion { get; set; }
    public string IpAddress { get; set; }
    public DateTime? BuildDate { get; set; }
}
