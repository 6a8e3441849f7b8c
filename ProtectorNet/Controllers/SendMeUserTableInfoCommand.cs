/*
 * Sends the SendMeUserTableInfo request, built by CommandBase, and expects response 140. No
 * failure code is defined.
 */
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Controllers
{
    public class SendMeUserTableInfoCommand :CommandBase, IGen1Command
    {
        /// <summary>
        /// The cast lets any PanelSession be passed, but one that does not implement
        /// IGen1PanelSession throws InvalidCastException before the field is set.
        /// </summary>
        public SendMeUserTableInfoCommand(PanelSession associatedPanel)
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
        /// <summary>
        /// Response 140 sits one below the 141 that answers the full user table request.
        /// </summary>
        public override PanelPacketType? SuccessResponse => (PanelPacketType?)140;
        public override PanelPacketType? FailedResponse => null;
        public override ServerPacketType PacketType => ServerPacketType.SendMeUserTableInfo;
        public override uint PanelId
        {
            get { return panelId; }
            set { panelId = value; }
        }

        #endregion
    }
}
