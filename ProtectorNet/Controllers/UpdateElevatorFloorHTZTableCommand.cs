/*
 * Wraps elevator floor holiday time-zone table packets for one panel. It sends them as
 * UpdateFlashFloorHtzTable, requires a reply, and pairs the request with
 * UpdateFlashFloorHtzTable_Ack and _Nack. Construction passes the customer, session and data to
 * UpdateTableCommandBase.
 */
using ProtectorNet.Db;
using ProtectorNet.MultiTenant;
using System.Collections.Generic;


namespace ProtectorNet.Controllers
{
	public class UpdateElevatorFloorHTZTableCommand : UpdateTableCommandBase, IGen1Command
	{
		uint panelId;

		/// <summary>
		/// Copies associatedPanel.PanelId once; assigning PanelId later changes only this command's
		/// copy.
		/// </summary>
		public UpdateElevatorFloorHTZTableCommand(Customer customer, IGen1PanelSession associatedPanel, IEnumerable<TablePacket> data) : base(customer, associatedPanel, data)
		{
			panelId = associatedPanel.PanelId;
		}

		public override bool HasIDByte => true;
		public override byte CommandIdentifier => (byte)PacketType;
		public override bool IsAcknowledgement => false;
		public override bool RequiresReponse => true;
		public override PanelPacketType? SuccessResponse => PanelPacketType.UpdateFlashFloorHtzTable_Ack; // 112
		public override PanelPacketType? FailedResponse => PanelPacketType.UpdateFlashFloorHtzTable_Nack; // 113
		public override ServerPacketType PacketType => ServerPacketType.UpdateFlashFloorHtzTable;
		public override uint PanelId
		{
			get { return panelId; }
			set { panelId = value; }
		}
	}
}
