/*
 * Sends a card mapping table to a panel as pre-built TablePackets supplied by the caller. It hands
 * the customer, session and packets to UpdateTableCommandBase. The panel answers with 126 on
 * success or 127 on failure.
 */
using ProtectorNet.Db;
using ProtectorNet.Controllers.Gen1.Abstract;
using System.Collections.Generic;

namespace ProtectorNet.Controllers
{
    public class UpdateCardMappingTableCommand : UpdateTableCommandBase, IGen1Command
    {
        /// <summary>
        /// associatedPanel must be non-null, because its PanelId is read after the base constructor
        /// to fill the field that PanelId returns.
        /// </summary>
        public UpdateCardMappingTableCommand(Customer customer, IGen1PanelSession associatedPanel, IEnumerable<TablePacket> data)
            : base(customer, associatedPanel, data)
        {
            this.panelId = associatedPanel.PanelId;
        }



        private uint panelId;


        #region Properties

        public override bool HasIDByte => true;
        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;
        public override PanelPacketType? SuccessResponse => (PanelPacketType?)126;
        public override PanelPacketType? FailedResponse => (PanelPacketType?)127;
        public override ServerPacketType PacketType => ServerPacketType.UpdateFlashCardMappingTable;
        public override uint PanelId
        {
            get { return panelId; }
            set { panelId = value; }
        }

        #endregion
    }
}
