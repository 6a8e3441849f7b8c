/*
 * Wraps door holiday group table packets for one panel. It sends them as UpdateFlashDoorHgTable
 * and requires a reply, either DoorHgTableSuccess or DoorHgTableFailed. The customer, session and
 * data are handed to UpdateTableCommandBase.
 */
using ProtectorNet.Db;
using ProtectorNet.MultiTenant;
using System.Collections.Generic;


namespace ProtectorNet.Controllers
{
	public class UpdateDoorHgTableCommand : UpdateTableCommandBase
	{
		uint panelId;

		/// <summary>
		/// Caches the session's panel id in the field behind PanelId; a later PanelId assignment
		/// overwrites only that field.
		/// </summary>
		public UpdateDoorHgTableCommand(Customer customer, IGen1PanelSession associatedPanel, IEnumerable<TablePacket> data) : base(customer, associatedPanel, data)
		{
			panelId = associatedPanel.PanelId;
		}

		public override bool HasIDByte => true;
		public override byte CommandIdentifier => (byte)PacketType;
		public override bool IsAcknowledgement => false;
		public override bool RequiresReponse => true;
		public override PanelPacketType? SuccessResponse => PanelPacketType.DoorHgTableSuccess; 
		public override PanelPacketType? FailedResponse => PanelPacketType.DoorHgTableFailed; 
		public override ServerPacketType PacketType => ServerPacketType.UpdateFlashDoorHgTable;
		public override uint PanelId
		{
			get { return panelId; }
			set { panelId = value; }
		}
	}
}
