/*
 * Wraps door OTR time-zone table packets for one panel. It sends them as UpdateFlashDoorOtzTable,
 * requires a reply, and names DoorOtzDataSuccess and DoorOtzDataFail as the reply types. The
 * customer, session and packets pass straight to UpdateTableCommandBase.
 */
using ProtectorNet.Db;
using ProtectorNet.MultiTenant;
using System.Collections.Generic;

namespace ProtectorNet.Controllers
{
	public class UpdateDoorOTRTzTableCommand : UpdateTableCommandBase, IGen1Command
	{
		uint panelId;

		/// <summary>
		/// Takes the panel id from the session, so a null session throws once the base constructor
		/// has returned.
		/// </summary>
		public UpdateDoorOTRTzTableCommand(Customer customer, IGen1PanelSession associatedPanel, IEnumerable<TablePacket> data) : base(customer, associatedPanel, data)
		{
			panelId = associatedPanel.PanelId;
		}

		public override bool HasIDByte => true;
		public override byte CommandIdentifier => (byte)PacketType;
		public override bool IsAcknowledgement => false;
		public override bool RequiresReponse => true;
		public override PanelPacketType? SuccessResponse => PanelPacketType.DoorOtzDataSuccess; //98
		public override PanelPacketType? FailedResponse => PanelPacketType.DoorOtzDataFail; //99
		public override ServerPacketType PacketType => ServerPacketType.UpdateFlashDoorOtzTable;
		public override uint PanelId
		{
			get { return panelId; }
			set { panelId = value; }
		}
	}
}
