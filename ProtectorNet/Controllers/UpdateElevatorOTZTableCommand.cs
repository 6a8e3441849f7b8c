/*
 * Wraps elevator OTZ table packets for one panel. It sends them as UpdateFlashElevatorOtzTable and
 * requires a reply, with UpdateFlashElevatorOtzTable_Ack and _Nack as the success and failure
 * types. The base class receives the customer, session and packets.
 */
using ProtectorNet.Db;
using ProtectorNet.MultiTenant;
using System.Collections.Generic;


namespace ProtectorNet.Controllers
{
	public class UpdateElevatorOTZTableCommand : UpdateTableCommandBase, IGen1Command
	{
		uint panelId;

		/// <summary>
		/// Caches the session's panel id in the field that PanelId reads; a null session throws
		/// here.
		/// </summary>
		public UpdateElevatorOTZTableCommand(Customer customer, IGen1PanelSession associatedPanel, IEnumerable<TablePacket> data) : base(customer, associatedPanel, data)
		{
			panelId = associatedPanel.PanelId;
		}

		public override bool HasIDByte => true;
		public override byte CommandIdentifier => (byte)PacketType;
		public override bool IsAcknowledgement => false;
		public override bool RequiresReponse => true;
		public override PanelPacketType? SuccessResponse => PanelPacketType.UpdateFlashElevatorOtzTable_Ack; // (114)
		public override PanelPacketType? FailedResponse => PanelPacketType.UpdateFlashElevatorOtzTable_Nack; // (115)
		public override ServerPacketType PacketType => ServerPacketType.UpdateFlashElevatorOtzTable;
		public override uint PanelId
		{
			get { return panelId; }
			set { panelId = value; }
		}
	}
}
