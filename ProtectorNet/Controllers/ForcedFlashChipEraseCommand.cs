/*
 * Asks the panel to erase its flash chip using the base single packet with no payload. A reply is
 * required, only Forced_Flash_Chip_Erase_Response is named as success, and no failure type is
 * named.
 */
using ProtectorNet.ByteTools;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Controllers
{
    public class ForcedFlashChipEraseCommand : CommandBase
    {
        private uint panelId;

        /// <summary>
        /// associatedPanel must not be null, since this body reads its PanelId directly.
        /// </summary>
        public ForcedFlashChipEraseCommand(PanelSession associatedPanel) : base(associatedPanel)
        {
            panelId = associatedPanel.PanelId;
        }

        public override bool HasIDByte => true;

        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => PanelPacketType.ForcedFlashChipErase_Ack;

        public override PanelPacketType? FailedResponse => null;

        public override ServerPacketType PacketType => ServerPacketType.ForcedFlashChipErase;

        public override uint PanelId { get => panelId; set => panelId = value; }
    }
}
