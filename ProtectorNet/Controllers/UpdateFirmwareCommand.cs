/*
 * Defines a firmware-update command for one panel. It keeps CommandBase's payload, requires a
 * reply, and names UpdateFirmware_Ack as success with no failure type.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System.Security.Cryptography.X509Certificates;

namespace ProtectorNet.Controllers
{
	public class UpdateFirmwareCommand : CommandBase, IGen1Command
	{
		uint panelId;
		
		public override bool HasIDByte => true;
		public override byte CommandIdentifier => (byte)PacketType;

		public override bool IsAcknowledgement => false;
		 
		public override bool RequiresReponse => true;

		public override PanelPacketType? SuccessResponse => PanelPacketType.UpdateFirmware_Ack;

		public override PanelPacketType? FailedResponse => null;
		public override ServerPacketType PacketType => ServerPacketType.UpdateFirmware;

		public override uint PanelId
		{
			get { return panelId; }
			set { panelId = value; }
		}

		public UpdateFirmwareCommand(uint panelId) : base(panelId)
		{
			this.panelId = panelId;
		}

		/// <summary>
		/// Casting null picks the session overload of the base constructor; panelId stays 0 until
		/// PanelId is assigned.
		/// </summary>
		public UpdateFirmwareCommand() : base((IGen1PanelSession)null)
		{
		}
	}
}
