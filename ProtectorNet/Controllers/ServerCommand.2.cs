/*
 * Holds one outgoing command's routing data and its packets, and tracks acknowledgement progress
 * across those packets. Neither constructor sets Packets, so it must be assigned before the count,
 * acknowledgement or next-piece properties are read.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.Controllers
{
    public class ServerCommand
    {
        public uint PanelId { get; set; }
        public uint LastPieceSent { get; set; }  //Index of the last successfully send packet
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

        /// <summary>
        /// Each read re-enumerates Packets, and LINQ throws if Packets is still null.
        /// </summary>
        public int NumberOfPacketsInCommand => Packets.Count();

        /// <summary>
        /// This is true when no packet is still waiting for an acknowledgement, which includes an
        /// empty Packets.
        /// </summary>
        public bool AllPiecesAcknowledged => !Packets.Where(a => !a.AcknowledgementReceived).Any();

        /// <summary>
        /// Picks the unacknowledged packet with the lowest PacketNumber, or returns null once all
        /// are acknowledged. The query runs again on every read, so the result follows
        /// acknowledgements as they arrive.
        /// </summary>
        public TablePacket NextPieceToSend => Packets.Where(a => !a.AcknowledgementReceived).OrderBy(a => a.PacketNumber).FirstOrDefault();

        protected ServerCommand() { }

        internal ServerCommand(uint panelId, ServerPacketType packetType, bool requiresId, PanelPacketType? successfullResponse = null, PanelPacketType? failedResponse = null)
        {
            PanelId = panelId;
            PacketType = packetType;
            SuccessfullResponse = successfullResponse;
            FailedResponse = failedResponse;
            RequiresId = requiresId;
        }
    }
}
