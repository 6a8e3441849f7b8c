/*
 * Acknowledges a panel error report. It expects no reply and sends the base single packet, which
 * carries no payload data.
 */
using ProtectorNet.ByteTools;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Controllers
{
    public class ErrorAcknowledgeCommand : CommandBase
    {
        private uint panelId;

        /// <summary>
        /// associatedPanel must not be null. The base constructor skips a null session, but this
        /// line dereferences it.
        /// </summary>
        public ErrorAcknowledgeCommand(PanelSession associatedPanel) : base(associatedPanel)
        {
            panelId = associatedPanel.PanelId;
        }

        public override bool HasIDByte => true;

        /// <summary>
        /// The identifier is the packet type's value as one byte.
        /// </summary>
        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => true;

        public override bool RequiresReponse => false;

        public override PanelPacketType? SuccessResponse => null;

        public override PanelPacketType? FailedResponse => null;

        public override ServerPacketType PacketType => ServerPacketType.Error_Ack;

        public override uint PanelId { get => panelId; set => panelId = value; }
    }
}
