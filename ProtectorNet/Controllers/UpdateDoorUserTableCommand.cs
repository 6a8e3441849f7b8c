/*
 * Wraps user table packets for one panel. It sends them as UpdateFlashUserTable and expects
 * UpdateFlashUserTable_Ack or UpdateFlashUserTable_Nack back. It also exposes a CustomerId the
 * rest of the shown code never reads.
 */
using ProtectorNet.Db;
using ProtectorNet.MultiTenant;
using System.Collections.Generic;


namespace ProtectorNet.Controllers
{
	public class UpdateDoorUserTableCommand : UpdateTableCommandBase, IGen1Command
	{
		uint panelId;
		/// <summary>
		/// The protected setter limits assignment to this class and its subclasses; this
		/// constructor does not set it, so it holds 0 unless a subclass does.
		/// </summary>
		public uint CustomerId { get; protected set; }

		/// <summary>
		/// PanelId comes from the session after base construction, so the session must not be null.
		/// </summary>
		public UpdateDoorUserTableCommand(Customer customer, IGen1PanelSession associatedPanel, IEnumerable<TablePacket> data) : base(customer, associatedPanel, data)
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
