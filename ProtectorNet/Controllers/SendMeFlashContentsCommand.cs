/*
 * Requests the panel's flash contents and leaves packet building to CommandBase. Response 142
 * marks success and 143 marks failure.
 */
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Controllers
{
    public class SendMeFlashContentsCommand : CommandBase, IGen1Command
    {
        /// <summary>
        /// The cast throws InvalidCastException for a session without IGen1PanelSession. A null
        /// session passes the cast but throws NullReferenceException when PanelId is read, unless
        /// the base constructor rejects it first.
        /// </summary>
        public SendMeFlashContentsCommand(PanelSession associatedPanel)
            : base((IGen1PanelSession) associatedPanel)
        {
            this.panelId = associatedPanel.PanelId;
        }


        private uint panelId;


        #region Properties

        public override bool HasIDByte => true;
        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;
        public override PanelPacketType? SuccessResponse => (PanelPacketType?)142;
        public override PanelPacketType? FailedResponse => (PanelPacketType?)143;
        public override ServerPacketType PacketType => ServerPacketType.SendMeFlashContents;
        public override uint PanelId
        {
            get { return panelId; }
            set { panelId = value; }
        }

        #endregion
    }
}
