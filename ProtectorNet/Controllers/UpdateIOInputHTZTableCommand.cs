/*
 * Wraps I/O input holiday time-zone table packets for one panel. It sends them as
 * UpdateFlashInputHtzTable, requires a reply, and pairs it with UpdateFlashInputHtzTable_Ack and
 * _Nack. The customer, session and data go to UpdateTableCommandBase.
 */
using ProtectorNet.Db;
using ProtectorNet.MultiTenant;
using System.Collections.Generic;


namespace ProtectorNet.Controllers
{
	public class UpdateIOInputHTZTableCommand : UpdateTableCommandBase, IGen1Command
	{
		uint panelId;

		/// <summary>
		/// Stores the session's panel id in the field PanelId exposes; the session must be
		/// non-null.
		/// </summary>
		public UpdateIOInputHTZTableCommand(Customer customer, IGen1PanelSession associatedPanel, IEnumerable<TablePacket> data) : base(customer, associatedPanel, data)
		{
			panelId = associatedPanel.PanelId;
		}

		public override bool HasIDByte => true;
		public override byte CommandIdentifier => (byte)PacketType;
		public override bool IsAcknowledgement => false;
		public override bool RequiresReponse => true;
		public override PanelPacketType? SuccessResponse => PanelPacketType.UpdateFlashInputHtzTable_Ack; // (118)
		public override PanelPacketType? FailedResponse => PanelPacketType.UpdateFlashInputHtzTable_Nack; // (119)
		public override ServerPacketType PacketType => ServerPacketType.UpdateFlashInputHtzTable;
		public override uint PanelId
		{
			get { return panelId; }
			set { panelId = value; }
		}
	}
}
