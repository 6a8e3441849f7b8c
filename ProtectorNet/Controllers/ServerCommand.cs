/*
 * Holds the state of a command sent to a panel as a set of numbered TablePackets and tracks which
 * of them have been acknowledged. The internal constructor sets the panel, packet type and
 * expected responses. The computed properties scan Packets on every read, so Packets must be
 * assigned before they are used, or LINQ throws ArgumentNullException.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.Controllers
{
    public class ServerCommand
    {
        protected ServerCommand() { }

        internal ServerCommand(uint panelId, ServerPacketType packetType, bool requiresId, PanelPacketType? successfullResponse = null, PanelPacketType? failedResponse = null)
        {
            PanelId = panelId;
            PacketType = packetType;
            SuccessfullResponse = successfullResponse;
            FailedResponse = failedResponse;
            RequiresId = requiresId;
        }

        public uint PanelId { get; set; }
        public uint LastPieceSent { get; set; }
        public uint TotalPieces { get; set; }
        public uint PiecesRemaining { get; set; }
        public ServerPacketType PacketType { get; set; }
        public PanelPacketType? SuccessfullResponse { get; set; }
        public PanelPacketType? FailedResponse { get; set; }
        public IEnumerable<TablePacket> Packets { get; set; }

        public byte CommandIdentifier { get; set; }
        public bool IsAcknowledgement { get; set; }
        public bool RequiresReponse { get; set; }
        public bool RequiresId { get; set; }

        public int NumberOfPacketsInCommand => Packets.Count();
        /// <summary>
        /// True once every packet has AcknowledgementReceived set. An empty Packets collection also
        /// counts as fully acknowledged.
        /// </summary>
        public bool AllPiecesAcknowledged => !Packets.Where(a => !a.AcknowledgementReceived).Any();
        /// <summary>
        /// Picks the unacknowledged packet with the lowest PacketNumber, so it is packet 2 when
        /// only 1 and 3 are acknowledged. It is null once all are acknowledged.
        /// </summary>
        public TablePacket NextPieceToSend => Packets.Where(a => !a.AcknowledgementReceived).OrderBy(a => a.PacketNumber).FirstOrDefault();
    }
}
