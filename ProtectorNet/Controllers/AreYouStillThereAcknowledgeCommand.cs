/*
 * Answers the panel's IsServerThere heartbeat. It is built from a bare panel ID, expects no reply
 * and sends the base single packet with no payload.
 */
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Controllers
{
    public class AreYouStillThereAcknowledgeCommand : CommandBase, IGen1Command
    {
        private uint panelId;

        public AreYouStillThereAcknowledgeCommand(uint panelId) : base(panelId)
        {
            this.panelId = panelId;
        }

        public override bool HasIDByte => true;

        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => true;

        public override bool RequiresReponse => false;

        public override PanelPacketType? SuccessResponse => null;

        public override PanelPacketType? FailedResponse => null;

        public override ServerPacketType PacketType => ServerPacketType.IsServerThere_Ack;

        public override uint PanelId { get => panelId; set => panelId = value; }
    }
}
