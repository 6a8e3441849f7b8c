/*
 * Describes a command sent to a panel, with its server packet type and optional success and
 * failure reply codes. For a given session it builds one server command and any number of table
 * packets.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System.Collections.Generic;

namespace ProtectorNet.Controllers
{
    public interface IGen1Command : ICommand
    {
        PanelPacketType? SuccessResponse { get; }
        PanelPacketType? FailedResponse { get; }
        ServerPacketType PacketType { get; }

        ServerCommand ToServerCommand(IPanelSession session);
        IEnumerable<TablePacket> GetPayloadData(IPanelSession session);
    }
}
