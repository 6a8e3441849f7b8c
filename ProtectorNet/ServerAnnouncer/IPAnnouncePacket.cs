/*
 * Packet sent from any server to any panel whose payload is the server address bytes, 4 for IPv4.
 */
using System.Net;

namespace ProtectorNet.ServerAnnouncer
{
    public partial class IPAnnouncePacket : AnnouncePacket
    {
        public IPAnnouncePacket(IPAddress serverIP) : base(AnnouncerType.AnyServer, AnnouncerType.AnyPanel, AnnounceCommand.SendIPToPanel, serverIP.GetAddressBytes())
        {
        }
    }
}
