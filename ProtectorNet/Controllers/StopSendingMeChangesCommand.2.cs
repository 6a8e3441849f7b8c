/*
 * Defines a command that carries only its StopSendingMeAllChanges packet type and panel id. It has
 * no payload override, expects no reply and names no success or failure reply types.
 */
namespace ProtectorNet.Controllers
{
	public class StopSendingMeChangesCommand : CommandBase, IGen1Command
	{
		uint panelId;

		public StopSendingMeChangesCommand(uint panelId) : base(panelId)
		{
			this.panelId = panelId;
		}

		public override bool HasIDByte => true;
		/// <summary>
		/// The identifier byte is the low eight bits of PacketType, so it follows any change to
		/// that enum value.
		/// </summary>
		public override byte CommandIdentifier => (byte)PacketType;
		public override bool IsAcknowledgement => false;
		public override bool RequiresReponse => false;
		public override PanelPacketType? SuccessResponse => null;
		public override PanelPacketType? FailedResponse => null;
		public override ServerPacketType PacketType => ServerPacketType.StopSendingMeAllChanges;

		public override uint PanelId
		{
			get { return panelId; }
			set { panelId = value; }
		}		
	}
}
