/*
 * Requests the panel's display status with a SendMeDisplayStatus packet that has an ID byte and
 * expects Response_Display_Status back. No payload is built here, so GetPayloadData comes from
 * CommandBase.
 */
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Controllers
{
    public class SendMeDisplayStatusCommand : CommandBase, IGen1Command
    {
        private uint panelId;

        /// <summary>
        /// The panel id is copied from the session once, and later changes go through the PanelId
        /// setter.
        /// </summary>
        public SendMeDisplayStatusCommand(PanelSession associatedPanel) : base(associatedPanel)
        {
            panelId = associatedPanel.PanelId;
        }

        public override bool HasIDByte => true;

        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => PanelPacketType.Response_Display_Status;

        public override PanelPacketType? FailedResponse => null;

        public override ServerPacketType PacketType => ServerPacketType.SendMeDisplayStatus;

        /// <summary>
        /// Panel ID to send to.
        /// </summary>
        public override uint PanelId { get => panelId; set => panelId = value; }
    }
}
