/*
 * Wraps device holiday group table packets for a panel's elevator devices. It sends them as
 * UpdateFlashDeviceHgTable and expects the matching ack or nack. It shares these packet and reply
 * types with UpdateIOHolidayGroupTableCommand, so the two differ only by class and data.
 */
using ProtectorNet.Db;
using ProtectorNet.MultiTenant;
using System.Collections.Generic;

namespace ProtectorNet.Controllers
{
	public class UpdateElevatorDeviceHGTableCommand : UpdateTableCommandBase, IGen1Command
	{
		uint panelId;
		/// <summary>
		/// The session supplies the panel id cached in the field behind PanelId; it must be
		/// non-null.
		/// </summary>
		public UpdateElevatorDeviceHGTableCommand(Customer customer, IGen1PanelSession associatedPanel, IEnumerable<TablePacket> data) : base(customer, associatedPanel, data)
		{
			panelId = associatedPanel.PanelId;
		}

		public override bool HasIDByte => true;
		public override byte CommandIdentifier => (byte)PacketType;
		public override bool IsAcknowledgement => false;
		public override bool RequiresReponse => true;
		public override PanelPacketType? SuccessResponse => PanelPacketType.UpdateFlashDeviceHgTable_Ack; // (110)
		public override PanelPacketType? FailedResponse => PanelPacketType.UpdateFlashDeviceHgTable_Nack; // (111)
		public override ServerPacketType PacketType => ServerPacketType.UpdateFlashDeviceHgTable;
		public override uint PanelId
		{
			get { return panelId; }
			set { panelId = value; }
		}

	}
}
