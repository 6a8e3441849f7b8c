/*
 * Wraps prebuilt door configuration table packets for one panel. It sends them as
 * UpdateFlashDoorCfgTable and waits for either a DoorHwConfigTableSuccess or
 * DoorHwConfigTableFailed reply. The customer, session and packets all go to
 * UpdateTableCommandBase.
 */
using ProtectorNet.Config;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant;
using System.Collections.Generic;

namespace ProtectorNet.Controllers
{
	public class UpdateDoorConfigTableCommand : UpdateTableCommandBase, IGen1Command
	{
		uint panelId;

		/// <summary>
		/// The body reads PanelId off the session after the base constructor has run, so a null
		/// session throws here unless the base already rejected it.
		/// </summary>
		public UpdateDoorConfigTableCommand(Customer customer, IGen1PanelSession associatedPanel, IEnumerable<TablePacket> data) : base(customer, associatedPanel, data)
		{
			panelId = associatedPanel.PanelId;
		}

		public override bool HasIDByte => true;
		public override byte CommandIdentifier => (byte)PacketType;
		public override bool IsAcknowledgement => false;
		public override bool RequiresReponse => true;
		public override PanelPacketType? SuccessResponse => PanelPacketType.DoorHwConfigTableSuccess; 
		public override PanelPacketType? FailedResponse => PanelPacketType.DoorHwConfigTableFailed; 
		public override ServerPacketType PacketType => ServerPacketType.UpdateFlashDoorCfgTable;
		public override uint PanelId
		{
			get { return panelId; }
			set { panelId = value; }
		}
	}
}
