/*
 * Requests a panel's display status with a command whose packet building is left to CommandBase.
 * Success is response 146, and no failure response is defined.
 */
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Controllers
{
    public class SendMeDisplayStatusCommand : CommandBase, IGen1Command
    {
        /// <summary>
        /// The session is cast to IGen1PanelSession for the base constructor, so a session that
        /// does not implement it throws InvalidCastException. Its PanelId is then copied into the
        /// field that PanelId reads.
        /// </summary>
        public SendMeDisplayStatusCommand(PanelSession associatedPanel)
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
        public override PanelPacketType? SuccessResponse => (PanelPacketType?)146;
        public override PanelPacketType? FailedResponse => null;
        public override ServerPacketType PacketType => ServerPacketType.SendMeDisplayStatus;
        public override uint PanelId
        {
            get { return panelId; }
            set { panelId = value; }
        }

        #endregion
    }
}
