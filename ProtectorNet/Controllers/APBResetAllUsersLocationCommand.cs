/*
 * Asks an APB-capable panel to forget where every user is (anti-passback reset). It sends the base
 * single ApbCommand packet with no payload; the panel answers ApbCommand_Ack or ApbCommand_Nack,
 * and a nack is queued again by the outgoing queue.
 */
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Controllers
{
    public class APBResetAllUsersLocationCommand : CommandBase, IGen1Command
    {
        private uint panelId;

        public APBResetAllUsersLocationCommand(uint panelId) : base(panelId)
        {
            this.panelId = panelId;
        }

        public override bool HasIDByte => true;

        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => PanelPacketType.ApbCommand_Ack;

        public override PanelPacketType? FailedResponse => PanelPacketType.ApbCommand_Nack;

        public override ServerPacketType PacketType => ServerPacketType.ApbCommand;

        public override uint PanelId { get => panelId; set => panelId = value; }
    }
}
