/*
 * Wraps I/O configuration table packets for one panel. It sends them as UpdateFlashIOCfgTable,
 * requires a reply, and names UpdateFlashIOCfgTable_Ack and _Nack as the reply types. Construction
 * forwards the customer, session and data to UpdateTableCommandBase.
 */
using ProtectorNet.Db;
using ProtectorNet.MultiTenant;
using System.Collections.Generic;


namespace ProtectorNet.Controllers
{
	public class UpdateIOConfigTableCommand : UpdateTableCommandBase, IGen1Command
	{
		uint panelId;

		/// <summary>
		/// Copies the session's panel id after base construction; a null session throws here unless
		/// the base already did.
		/// </summary>
		public UpdateIOConfigTableCommand(Customer customer, IGen1PanelSession associatedPanel, IEnumerable<TablePacket> data) : base(customer, associatedPanel, data)
		{
			panelId = associatedPanel.PanelId;
		}

		public override bool HasIDByte => true;
		public override byte CommandIdentifier => (byte)PacketType;
		public override bool IsAcknowledgement => false;
		public override bool RequiresReponse => true;
		public override PanelPacketType? SuccessResponse => PanelPacketType.UpdateFlashIOCfgTable_Ack; //102
		public override PanelPacketType? FailedResponse => PanelPacketType.UpdateFlashIOCfgTable_Nack; // 103
		public override ServerPacketType PacketType => ServerPacketType.UpdateFlashIOCfgTable;
		public override uint PanelId
		{
			get { return panelId; }
			set { panelId = value; }
		}
	}
}
