/*
 * Sends the TimeDate_Ack packet and adds no payload of its own, leaving packet building to
 * CommandBase. It is the only command here with IsAcknowledgement true, and it awaits no response.
 */
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Controllers
{
    public class TimeDateAcknowledgeCommand : CommandBase, IGen1Command
    {
        public TimeDateAcknowledgeCommand(uint panelId) : base(panelId)
        {
            this.panelId = panelId;
        }


        private uint panelId;


        #region Properties

        public override bool HasIDByte => true;
        public override byte CommandIdentifier => (byte)PacketType;

        /// <summary>
        /// Marks this packet as a reply to the panel rather than a request that opens an exchange.
        /// </summary>
        public override bool IsAcknowledgement => true;

        public override bool RequiresReponse => false;
        public override PanelPacketType? SuccessResponse => null;
        public override PanelPacketType? FailedResponse => null;
        public override ServerPacketType PacketType => ServerPacketType.TimeDate_Ack;
        public override uint PanelId
        {
            get { return panelId; }
            set { panelId = value; }
        }

        #endregion
    }
}
