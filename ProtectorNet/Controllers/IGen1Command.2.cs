using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers;

namespace ProtectorNet.Controllers
{
    /// <summary>
    /// Any commands that can be bundled into a chained send
    /// should implement this interface
    ///
    /// Implementing this interface will make the command
    /// usable in the `ChainedSend` method of <see cref="IGen1PanelSession"/>
    /// </summary>
    public interface IGen1Command : ICommand
    {
        /// <summary>
        /// Packet type that the panel will respond with when the command succeeds
        /// </summary>
        PanelPacketType? SuccessResponse { get; }

        /// <summary>
        /// Packet type that the panel will respond with when the command fails
        /// </summary>
        PanelPacketType? FailedResponse { get; }

        /// <summary>
        /// Always set, unlike SuccessResponse and FailedResponse, which are nullable.
        /// </summary>
        ServerPacketType PacketType { get; }

        ServerCommand ToServerCommand(IPanelSession session);

        /// <summary>
        /// May yield zero packets, as the IUpdateCommand summary allows. Callers must not assume
        /// the sequence has a first element.
        /// </summary>
        IEnumerable<TablePacket> GetPayloadData(IPanelSession session);
    }
}
