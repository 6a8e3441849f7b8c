/*
 * Asks the panel to erase a flash bank using the base single packet with no payload. A reply is
 * required, only Forced_Flash_Bank_Erase_Response is named as success, and no failure type is
 * named.
 */
using ProtectorNet.ByteTools;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Controllers
{
    public class ForcedFlashBankEraseCommand : CommandBase
    {
        private uint panelId;

        /// <summary>
        /// associatedPanel must not be null, since this body reads its PanelId directly.
        /// </summary>
        public ForcedFlashBankEraseCommand(PanelSession associatedPanel) : base(associatedPanel)
        {
            panelId = associatedPanel.PanelId;
        }

        public override bool HasIDByte => true;

        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => PanelPacketType.ForcedFlashBankErase_Ack;

        public override PanelPacketType? FailedResponse => null;

        public override ServerPacketType PacketType => ServerPacketType.ForcedFlashBankErase;

        public override uint PanelId { get => panelId; set => panelId = value; }
    }
}
