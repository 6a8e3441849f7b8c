/*
 * Requests the header information of the panel's user table with a SendMeUserTableInfo packet that
 * has an ID byte and expects Response_User_Table_Header. No payload is built here.
 */
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Controllers
{
    public class SendMeUserTableInfoCommand : CommandBase, IGen1Command
    {
        private uint panelId;

        /// <summary>
        /// The panel id is copied from the session at construction and can be replaced through
        /// PanelId.
        /// </summary>
        public SendMeUserTableInfoCommand(PanelSession associatedPanel) : base(associatedPanel)
        {
            panelId = associatedPanel.PanelId;
        }

        public override bool HasIDByte => true;

        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => PanelPacketType.Response_User_Table_Header;

        public override PanelPacketType? FailedResponse => null;

        public override ServerPacketType PacketType => ServerPacketType.SendMeUserTableInfo;

        /// <summary>
        /// Panel ID to send to.
        /// </summary>
        public override uint PanelId { get => panelId; set => panelId = value; }
    }
}
