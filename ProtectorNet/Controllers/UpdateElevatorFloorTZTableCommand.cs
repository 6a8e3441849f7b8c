/*
 * Wraps elevator floor time-zone table packets for one panel. It sends them with the
 * UpdateFlashDoorTzTable packet type, treats UpdateFlashFloorTzTable_Ack as success, and treats
 * the door time-zone nack as failure. The customer, session and data go to UpdateTableCommandBase.
 */
using ProtectorNet.Db;
using ProtectorNet.MultiTenant;
using System.Collections.Generic;


namespace ProtectorNet.Controllers
{
	public class UpdateElevatorFloorTZTableCommand : UpdateTableCommandBase, IGen1Command
	{
		uint panelId;

		/// <summary>
		/// The session is dereferenced for its panel id after the base constructor, so it must not
		/// be null.
		/// </summary>
		public UpdateElevatorFloorTZTableCommand(Customer customer, IGen1PanelSession associatedPanel, IEnumerable<TablePacket> data) : base(customer, associatedPanel, data)
		{
			panelId = associatedPanel.PanelId;
		}

		public override bool HasIDByte => true;
		public override byte CommandIdentifier => (byte)PacketType;
		public override bool IsAcknowledgement => false;
		public override bool RequiresReponse => true;
		public override PanelPacketType? SuccessResponse => PanelPacketType.UpdateFlashFloorTzTable_Ack; // (108)
		public override PanelPacketType? FailedResponse => PanelPacketType.UpdateFlashDoorTzTable_Nack; // (93)
		public override ServerPacketType PacketType => ServerPacketType.UpdateFlashDoorTzTable;
		public override uint PanelId
		{
			get { return panelId; }
			set { panelId = value; }
		}
	}
}
