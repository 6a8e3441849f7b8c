/*
 * Wraps I/O output holiday time-zone table packets for one panel. It sends them as
 * UpdateFlashOutputHtzTable, requires a reply, and names UpdateFlashOutputHtzTable_Ack and _Nack
 * as success and failure. The customer, session and data pass to UpdateTableCommandBase.
 */
using ProtectorNet.Db;
using ProtectorNet.MultiTenant;
using System.Collections.Generic;


namespace ProtectorNet.Controllers
{
	public class UpdateIOOutputHTZTableCommand : UpdateTableCommandBase, IGen1Command
	{
		uint panelId;

		/// <summary>
		/// Caches associatedPanel.PanelId in the field behind PanelId; assigning PanelId later
		/// changes only this command's copy.
		/// </summary>
		public UpdateIOOutputHTZTableCommand(Customer customer, IGen1PanelSession associatedPanel, IEnumerable<TablePacket> data) : base(customer, associatedPanel, data)
		{
			panelId = associatedPanel.PanelId;
		}
		 
		public override bool HasIDByte => true;
		public override byte CommandIdentifier => (byte)PacketType;
		public override bool IsAcknowledgement => false;
		public override bool RequiresReponse => true;
		public override PanelPacketType? SuccessResponse => PanelPacketType.UpdateFlashOutputHtzTable_Ack; // 122
		public override PanelPacketType? FailedResponse => PanelPacketType.UpdateFlashOutputHtzTable_Nack; // 123
		public override ServerPacketType PacketType => ServerPacketType.UpdateFlashOutputHtzTable;
		public override uint PanelId
		{
			get { return panelId; }
			set { panelId = value; }
		}
	}
}
