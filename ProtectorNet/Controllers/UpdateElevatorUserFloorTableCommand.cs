/*
 * Wraps elevator user-floor table packets for one panel. It sends them as UpdateFlashUserTable and
 * expects the user-table ack or nack. These are the same packet and reply types the door and
 * elevator user table commands use.
 */
using ProtectorNet.Db;
using ProtectorNet.MultiTenant;
using System.Collections.Generic;


namespace ProtectorNet.Controllers
{ 
	public class UpdateElevatorUserFloorTableCommand : UpdateTableCommandBase, IGen1Command
	{
		uint panelId;

		/// <summary>
		/// associatedPanel must be non-null; its PanelId is copied after the base constructor
		/// finishes.
		/// </summary>
		public UpdateElevatorUserFloorTableCommand(Customer customer, IGen1PanelSession associatedPanel, IEnumerable<TablePacket> data) : base(customer, associatedPanel, data)
		{
			panelId = associatedPanel.PanelId;
		}

		public override bool HasIDByte => true; 
		public override byte CommandIdentifier => (byte)PacketType;
		public override bool IsAcknowledgement => false;
		public override bool RequiresReponse => true;
		public override PanelPacketType? SuccessResponse => PanelPacketType.UpdateFlashUserTable_Ack;
		public override PanelPacketType? FailedResponse => PanelPacketType.UpdateFlashUserTable_Nack;
		public override ServerPacketType PacketType => ServerPacketType.UpdateFlashUserTable;
		public override uint PanelId
		{
			get { return panelId; }
			set { panelId = value; }
		}
	}
}
