/*
 * Logout acknowledgement that defines no payload of its own. It only fixes the packet type to
 * Logout_Ack, with no ID byte and no expected reply.
 */
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Controllers
{
    public class LogoutAcknowledgeCommand : CommandBase, IGen1Command
    {
        private uint panelId;
        public LogoutAcknowledgeCommand(uint panelId)
            : base(panelId)
        {
            this.panelId = panelId;
        }

        public override bool HasIDByte => false;

        public override byte CommandIdentifier => (byte)this.PacketType;

        /// <summary>
        /// Because it needs no response, both the success and the failure reply types are null.
        /// </summary>
        public override bool IsAcknowledgement => true;

        public override bool RequiresReponse => false;

        public override PanelPacketType? SuccessResponse => null;

        public override PanelPacketType? FailedResponse => null;



        public override ServerPacketType PacketType => ServerPacketType.Logout_Ack;

        public override uint PanelId
        {
            get => panelId;
            set => panelId = value;
        }
    }
}
