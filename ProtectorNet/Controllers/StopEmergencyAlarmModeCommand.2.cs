/*
 * Builds a command that stops fire alarm mode on one panel. It declares its packet type, requires
 * a reply, and names one success reply type and no failure type. When the session passes the PRS()
 * check, GetPayloadData replaces the base payload with a single fixed two-byte packet. Otherwise
 * the base payload is used.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace ProtectorNet.Controllers
{
    public class StopEmergencyAlarmModeCommand : CommandBase, IGen1Command
	{
		/// <summary>
		/// Backing field for PanelId, and the panel id GetPayloadData stamps into the packet; it
		/// stays 0 after the parameterless constructor until PanelId is assigned.
		/// </summary>
		uint panelId;
		public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
		{
			// Only when PRS() returns true is the custom packet built; any other session gets the
			// base payload unchanged.
			if(session.Is<IPanelSession>().PRS())
			{
                var i = new byte[2] { 176, 255 };

                // Uses the AlarmModeCommand packet types instead of PacketType, and passes null
                // where StopSoundCommand passes its failure reply type.
                var payloadPacket = new TablePacket(PanelId, ServerPacketType.AlarmModeCommand, PanelPacketType.AlarmModeCommand_Panel, null, 1);
                // The buffer is sized from the array about to be set, so its length and the
                // payload both stay at 2 bytes.
                payloadPacket.InitPayloadBuffer(0, i.Length);
                payloadPacket.SetPayload(i);

                return new List<TablePacket>() { payloadPacket };
            }
			return base.GetPayloadData(session);
		} 

		public override bool HasIDByte => true;
		public override byte CommandIdentifier => (byte)PacketType;
		public override bool IsAcknowledgement => false;
		public override bool RequiresReponse => true;
		public override PanelPacketType? SuccessResponse => PanelPacketType.Stop_Fire_Alarm_Mode_Response;
		public override PanelPacketType? FailedResponse => null;
		public override ServerPacketType PacketType => ServerPacketType.Stop_Fire_Alarm_Mode;

		public override uint PanelId
		{
			get { return panelId; }
			set { panelId = value; }
		}

		public StopEmergencyAlarmModeCommand(uint panelId) : base(panelId)
		{
			this.panelId = panelId;
		}

		/// <summary>
		/// The cast makes the null argument select the session-taking base constructor; panelId
		/// stays 0.
		/// </summary>
		public StopEmergencyAlarmModeCommand() : base((IGen1PanelSession)null)
		{
		}
	}
}
