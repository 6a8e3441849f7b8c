/*
 * Requests the panel's flash contents with a SendMeFlashContents packet that has an ID byte.
 * SelfDiagFlashContents counts as success and SelfDiagFailed as failure. No payload is built here.
 */
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Controllers
{
    public class SendMeFlashContentsCommand : CommandBase, IGen1Command
    {
        private uint panelId;

        /// <summary>
        /// The panel id is copied from the session at construction and can be replaced through
        /// PanelId.
        /// </summary>
        public SendMeFlashContentsCommand(PanelSession associatedPanel) : base(associatedPanel)
        {
            panelId = associatedPanel.PanelId;
        }

        public override bool HasIDByte => true;

        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => PanelPacketType.SelfDiagFlashContents;

        public override PanelPacketType? FailedResponse => PanelPacketType.SelfDiagFailed;

        public override ServerPacketType PacketType => ServerPacketType.SendMeFlashContents;

        /// <summary>
        /// Panel ID to send to.
        /// </summary>
        public override uint PanelId { get => panelId; set => panelId = value; }
    }
}
