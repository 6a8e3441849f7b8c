/*
 * Wraps door time-zone table packets for one panel. It sends them as UpdateFlashDoorTzTable and
 * requires a reply. Success is DoorTZDataSuccess and failure is UpdateFlashDoorTzTable_Nack.
 * Construction hands the customer, session and data to UpdateTableCommandBase.
 */
using ProtectorNet.Db;
using ProtectorNet.MultiTenant;
using System.Collections.Generic;


namespace ProtectorNet.Controllers
{
	public class UpdateDoorTzTableCommand : UpdateTableCommandBase, IGen1Command
	{
		uint panelId;

		public UpdateDoorTzTableCommand(Customer customer, IGen1PanelSession associatedPanel, IEnumerable<TablePacket> data) : base(customer, associatedPanel, data)
		{
			panelId = associatedPanel.PanelId;
		}

		public override bool HasIDByte => true;
		/// <summary>
		/// The command byte is PacketType truncated to eight bits.
		/// </summary>
		public override byte CommandIdentifier => (byte)PacketType;
		public override bool IsAcknowledgement => false;
		public override bool RequiresReponse => true;
		public override PanelPacketType? SuccessResponse => PanelPacketType.DoorTZDataSuccess; 
		public override PanelPacketType? FailedResponse => PanelPacketType.UpdateFlashDoorTzTable_Nack; 
		public override ServerPacketType PacketType => ServerPacketType.UpdateFlashDoorTzTable;

		public override uint PanelId
		{
			get { return panelId; }
			set { panelId = value; }
		}
	}
}
