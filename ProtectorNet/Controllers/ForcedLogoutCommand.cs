/*
 * Tells the panel to log out, carrying a single payload byte, ReconnectTime. It expects no reply
 * and names no success or failure response type.
 */
using ProtectorNet.ByteTools;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Controllers
{
    public class ForcedLogoutCommand : CommandBase
    {
        private uint panelId;

        /// <summary>
        /// Sizes the packet's payload buffer to exactly one byte with InitPayloadBuffer before
        /// SetPayload supplies the data. Every payload-building command here follows this same
        /// order.
        /// </summary>
        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            var packet = new TablePacket(PanelId, PacketType, 
                SuccessResponse, FailedResponse, 1);

            var buffer = new byte[] { ReconnectTime };

            packet.InitPayloadBuffer(0, buffer.Length);
            packet.SetPayload(buffer);

            return new List<TablePacket> { packet };
        }

        public override bool HasIDByte => true;

        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => false;

        public override PanelPacketType? SuccessResponse => null;

        public override PanelPacketType? FailedResponse => null;

        public override ServerPacketType PacketType => ServerPacketType.ForcedLogout;

        public override uint PanelId { get => panelId; set => panelId = value; }

        /// <summary>
        /// Sent unchanged as the single payload byte. It is 0 when the one-argument constructor is
        /// used.
        /// </summary>
        public byte ReconnectTime { get; set; }

        public ForcedLogoutCommand(uint panelId) : base(panelId)
        {
            this.panelId = panelId;
        }

        public ForcedLogoutCommand(uint panelId, byte reconnectTime) : base(panelId)
        {
            this.panelId = panelId;
            ReconnectTime = reconnectTime;
        }
    }
}
