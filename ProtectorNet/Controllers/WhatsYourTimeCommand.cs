/*
 * Builds the request for a panel's clock time, which expects PanelTellsTime back and has no
 * separate failure reply. The panel ID given to the constructor is kept in a field that PanelId
 * reads and writes.
 */
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Controllers
{
    public class WhatsYourTimeCommand : CommandBase, IGen1Command
    {
        public override bool HasIDByte => true;

        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => PanelPacketType.WhatsYourTime_Ack;

        public override PanelPacketType? FailedResponse => null;

        public override ServerPacketType PacketType => ServerPacketType.WhatsYourTime;

        private uint panelId;
        public override uint PanelId { get => panelId; set => panelId = value; }

        public WhatsYourTimeCommand(uint panelId): base(panelId)
        {
            this.panelId = panelId;
        }

        /// <summary>
        /// Leaves PanelId at 0 until it is set.
        /// </summary>
        public WhatsYourTimeCommand() : base()
        {

        }
    }
}
