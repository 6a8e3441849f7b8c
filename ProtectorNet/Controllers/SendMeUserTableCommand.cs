/*
 * Requests the panel's user table and leaves packet building to CommandBase. Only success response
 * 141 is defined, so there is no failure code to match.
 */
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Controllers
{
    public class SendMeUserTableCommand :CommandBase, IGen1Command
    {
        public SendMeUserTableCommand(PanelSession associatedPanel) : base((IGen1PanelSession) associatedPanel)
        {
            // Copying the session's PanelId into the field makes PanelId report this panel. A
            // later assignment to PanelId changes only the field.
            this.panelId = associatedPanel.PanelId;
        }


        private uint panelId;


        #region Properties

        public override bool HasIDByte => true;
        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;
        public override PanelPacketType? SuccessResponse => (PanelPacketType?)141;
        public override PanelPacketType? FailedResponse => null;
        public override ServerPacketType PacketType => ServerPacketType.SendMeUserTable;
        public override uint PanelId
        {
            get { return panelId; }
            set { panelId = value; }
        }

        #endregion
    }
}
