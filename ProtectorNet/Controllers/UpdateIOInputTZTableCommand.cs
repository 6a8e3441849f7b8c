/*
 * Wraps I/O input time-zone table packets for one panel. It sends them as UpdateFlashInputTzTable
 * and waits for UpdateFlashInputTzTable_Ack or _Nack. Construction passes the customer, session
 * and packets on to UpdateTableCommandBase.
 */
using ProtectorNet.Db;
using ProtectorNet.MultiTenant;
using System.Collections.Generic;

namespace ProtectorNet.Controllers
{
	public class UpdateIOInputTZTableCommand : UpdateTableCommandBase, IGen1Command
	{
		uint panelId;

		/// <summary>
		/// The panel id is copied from the session after the base constructor has run; a null
		/// session throws at this point.
		/// </summary>
		public UpdateIOInputTZTableCommand(Customer customer, IGen1PanelSession associatedPanel, IEnumerable<TablePacket> data) : base(customer, associatedPanel, data)
		{
			panelId = associatedPanel.PanelId;
		}

		public override bool HasIDByte => true;
		public override byte CommandIdentifier => (byte)PacketType;
		public override bool IsAcknowledgement => false;
		public override bool RequiresReponse => true;
		public override PanelPacketType? SuccessResponse => PanelPacketType.UpdateFlashInputTzTable_Ack; // 116
		public override PanelPacketType? FailedResponse => PanelPacketType.UpdateFlashInputTzTable_Nack; // 117
		public override ServerPacketType PacketType => ServerPacketType.UpdateFlashInputTzTable;
		public override uint PanelId
		{
			get { return panelId; }
			set { panelId = value; }
		}
	}
}
