/*
 * Wraps elevator user table packets for one panel. It sends them as UpdateFlashUserTable and
 * requires a reply, either UpdateFlashUserTable_Ack or UpdateFlashUserTable_Nack. The customer,
 * session and data pass unchanged to UpdateTableCommandBase.
 */
using ProtectorNet.Db;
using ProtectorNet.MultiTenant;
using System.Collections.Generic;

namespace ProtectorNet.Controllers
{
	public class UpdateElevatorUserTableCommand : UpdateTableCommandBase, IGen1Command
	{
		uint panelId;

		/// <summary>
		/// Reads the session's panel id into the field behind PanelId, so the session cannot be
		/// null.
		/// </summary>
		public UpdateElevatorUserTableCommand(Customer customer,  IGen1PanelSession associatedPanel, IEnumerable<TablePacket> data) : base(customer, associatedPanel, data)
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
