/*
 * Assigns the panel a new ID. It is sent with HasIDByte false and a four-byte payload holding
 * NewPanelId, and a Heres_Your_New_ID_Response reply counts as success.
 */
using System;
using ProtectorNet.ByteTools;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Controllers
{
    [Obsolete]
    public class HeresYourNewIDCommand : CommandBase
    {
        /// <summary>
        /// The bytes are built by shifting, least significant first, regardless of host byte order.
        /// For example, 0x12345678 becomes 78 56 34 12.
        /// </summary>
        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            var packet = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse, 1);

            //Input Param - New PanelID
            var buffer = new byte[] { (byte)NewPanelId, (byte)(NewPanelId >> 8), (byte)(NewPanelId >> 16), (byte)(NewPanelId >> 24) };
            packet.InitPayloadBuffer(0, buffer.Length);
            packet.SetPayload(buffer);

            return new List<TablePacket> { packet };
        }

        private uint panelId;

        public override bool HasIDByte => false;

        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => PanelPacketType.HeresYourNewID_Ack;

        public override PanelPacketType? FailedResponse => null;

        public override ServerPacketType PacketType => ServerPacketType.HeresYourNewID;

        public override uint PanelId { get => panelId; set => panelId = value; }

        /// <summary>
        /// Order 1 makes this the first value in the lists read and written by the reflection
        /// helpers in CommandBase.
        /// </summary>
        [InputParameter(typeof(UInt32), 1)]
        public UInt32 NewPanelId { get; set; }

        /// <summary>
        /// Leaves NewPanelId at 0 until it is set.
        /// </summary>
        public HeresYourNewIDCommand(uint panelId) : base(panelId)
        {
            this.panelId = panelId;
        }

        public HeresYourNewIDCommand(uint panelId, uint newPanelId) : base(panelId)
        {
            NewPanelId = newPanelId;
            this.panelId = panelId;
        }
    }
}
