/*
 * Switches off the real-time change reporting that SendMeAllChangesCommand turns on. It uses the
 * StopSendingMeAllChanges packet type and adds no payload of its own. No response is awaited, so
 * nothing confirms that the panel stopped.
 */
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Controllers
{
    public class StopSendingMeChangesCommand : CommandBase, IGen1Command
    {
        /// <summary>
        /// PanelId is both passed to the base and stored in the field that the PanelId property
        /// reads.
        /// </summary>
        public StopSendingMeChangesCommand(uint panelId) : base(panelId)
        {
            this.panelId = panelId;
        }
        private uint panelId;


        #region Properties

        public override bool HasIDByte => true;
        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => false;
        public override PanelPacketType? SuccessResponse => null;
        public override PanelPacketType? FailedResponse => null;
        public override ServerPacketType PacketType => ServerPacketType.StopSendingMeAllChanges;
        public override uint PanelId
        {
            get { return panelId; }
            set { panelId = value; }
        }

        #endregion
    }
}
