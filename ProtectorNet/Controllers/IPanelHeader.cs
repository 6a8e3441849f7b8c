/*
 * Holds a parsed panel packet: raw content, header byte, packet type, panel id, encryption flag
 * and an optional packet id.
 */
namespace ProtectorNet.Controllers
{
    public interface IPanelHeader
    {
        byte[] Content { get; set; }
        byte HeaderByte { get; set; }
        PanelPacketType PacketType { get; set; }
        uint PanelId { get; set; }
        bool IsEncrypted { get; set; }
        byte? PacketId { get; set; }
    }
}
