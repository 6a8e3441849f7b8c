/*
 * Builds the server's acknowledgement of a panel's pre-login. It is a single Prelogin_Ack packet
 * without an ID byte that expects no reply, so neither a success nor a failure response type is
 * set. The panel id is held in a private field.
 */
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Controllers
{
    public class PreLoginAcknowledgeCommand : CommandBase
    {
        uint panelId;
        public PreLoginAcknowledgeCommand(uint panelId) : base(panelId)
        {
            this.panelId = panelId;
        }

        public override bool HasIDByte => false;

        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => true;

        public override bool RequiresReponse => false;

        public override PanelPacketType? SuccessResponse => null;

        public override PanelPacketType? FailedResponse => null;

        public override ServerPacketType PacketType => ServerPacketType.Prelogin_Ack;

        public override uint PanelId { get => panelId; set => panelId = value; }
    }
}
