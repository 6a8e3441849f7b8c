/*
 * Null acknowledgement that carries no payload of its own, with packet type Null_Ack, no ID byte
 * and no reply awaited.
 */
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Controllers
{
    public class NullAcknowledgeCommand : CommandBase, IGen1Command
    {
        private uint panelId;

        public NullAcknowledgeCommand(PanelSession associatedPanel)
           : base(associatedPanel)
        {
            // The panel id is copied once from the session as a uint value. A later change to the
            // session's id is not reflected, but the PanelId setter can replace it.
            this.panelId = associatedPanel.PanelId;
        }

        public override bool HasIDByte => false;

        public override byte CommandIdentifier => (byte)this.PacketType;

        public override bool IsAcknowledgement => true;

        public override bool RequiresReponse => false;

        public override PanelPacketType? SuccessResponse => null;

        public override PanelPacketType? FailedResponse => null;



        public override ServerPacketType PacketType => ServerPacketType.Null_Ack;

        public override uint PanelId
        {
            get => panelId;
            set => panelId = value;
        }
    }
}
