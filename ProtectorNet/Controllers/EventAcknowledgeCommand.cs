/*
 * Acknowledges a panel event report and is built from a bare panel ID. It expects no reply and
 * sends the base single packet with no payload.
 */
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Controllers
{
    public class EventAcknowledgeCommand : CommandBase, IGen1Command
    {
        private uint panelId;

        /// <summary>
        /// The base constructor has already stored the ID through the overridden PanelId setter;
        /// this line sets it again.
        /// </summary>
        public EventAcknowledgeCommand(uint panelId) : base(panelId)
        {
            this.panelId = panelId;
        }

        public override bool HasIDByte => true;

        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => true;

        public override bool RequiresReponse => false;

        public override PanelPacketType? SuccessResponse => null;

        public override PanelPacketType? FailedResponse => null;

        public override ServerPacketType PacketType => ServerPacketType.Event_Ack;

        public override uint PanelId { get => panelId; set => panelId = value; }
    }
}
