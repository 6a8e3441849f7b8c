/*
 * The vendor cloud's wire form (E-Plex REST, JSON): The body of a gateway's set-date-time command: the vendor time zone to take.
 */
namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Dtos;

public sealed class GatewaySetDateTimeRequest
{
    public int CommandID { get; set; }
    public string TimeZoneInformation_ID { get; set; }
}
