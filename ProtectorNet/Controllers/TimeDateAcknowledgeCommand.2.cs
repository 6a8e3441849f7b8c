/*
 * Defines a time-and-date reply sent to a panel. It is flagged as an acknowledgement, needs no
 * reply itself, and names no success or failure reply types.
 */
namespace ProtectorNet.Controllers
{
	public class TimeDateAcknowledgeCommand : CommandBase, IGen1Command
	{
		uint panelId;

		/// <summary>
		/// Copies the panel id into the field that PanelId reads and writes.
		/// </summary>
		public TimeDateAcknowledgeCommand(uint panelId) : base(panelId)
		{
			this.panelId = panelId;
		}

		public override bool HasIDByte => true;
		public override byte CommandIdentifier => (byte)PacketType;
		public override bool IsAcknowledgement => true;
		public override bool RequiresReponse => false;
		public override PanelPacketType? SuccessResponse => null;
		public override PanelPacketType? FailedResponse => null;
		public override ServerPacketType PacketType => ServerPacketType.TimeDate_Ack;

		public override uint PanelId
		{
			get { return panelId; }
			set { panelId = value; }
		}		
	}
}
