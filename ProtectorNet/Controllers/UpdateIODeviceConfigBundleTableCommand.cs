/*
 * Wraps device configuration bundle table packets for a panel's I/O devices. It sends them as
 * UpdateFlashDeviceCfgBundleTable with the matching ack and nack as replies. These are the same
 * types the elevator bundle command uses, so only the class and the data passed in distinguish
 * them.
 */
using ProtectorNet.Db;
using ProtectorNet.MultiTenant;
using System.Collections.Generic;

namespace ProtectorNet.Controllers
{
	public class UpdateIODeviceConfigBundleTableCommand : UpdateTableCommandBase, IGen1Command
	{
		uint panelId;

		/// <summary>
		/// The panel id is read from associatedPanel once, so later changes to the session's id are
		/// not seen here.
		/// </summary>
		public UpdateIODeviceConfigBundleTableCommand(Customer customer, IGen1PanelSession associatedPanel, IEnumerable<TablePacket> data) : base(customer, associatedPanel, data)
		{
			panelId = associatedPanel.PanelId;
		}

		public override bool HasIDByte => true;
		public override byte CommandIdentifier => (byte)PacketType;		
		public override bool IsAcknowledgement => false;
		public override bool RequiresReponse => true;		
		public override PanelPacketType? SuccessResponse => PanelPacketType.UpdateFlashDeviceCfgBundleTable_Ack; // (106) 
		public override PanelPacketType? FailedResponse => PanelPacketType.UpdateFlashDeviceCfgBundleTable_Nack; // (107)
		public override ServerPacketType PacketType => ServerPacketType.UpdateFlashDeviceCfgBundleTable;
		public override uint PanelId
		{
			get { return panelId; }
			set { panelId = value; }
		}
	}
}
