/*
 * Ends an emergency alarm mode on a panel. For PRS sessions it builds its own packet of server
 * type 32 carrying 176 and 0xFF and expecting response 33, the same success code the start command
 * uses. Other sessions get whatever CommandBase.GetPayloadData builds, while the overridden
 * properties declare Stop_Fire_Alarm_Mode and response 34.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System.Collections.Generic;

namespace ProtectorNet.Controllers
{
    public class StopEmergencyAlarmModeCommand : CommandBase, IGen1Command
    {
        public StopEmergencyAlarmModeCommand(uint panelId) : base(panelId)
        {
            this.panelId = panelId;
        }

        /// <summary>
        /// Passes a null session, so PanelId stays 0 until it is assigned.
        /// </summary>
        public StopEmergencyAlarmModeCommand() : base((IGen1PanelSession) null) { }

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            if (session.Is().PRS())
            {
                var buffer = new byte[]
                {
                    (byte)176, (byte) 0xFF
                };

                // This packet is built from literal type and response values rather than from
                // PacketType and SuccessResponse. The PRS path therefore expects 33 even though
                // SuccessResponse reports 34.
                var stopEmergPacket = new TablePacket(PanelId, (ServerPacketType)32, (PanelPacketType?)33, null, 1);
                stopEmergPacket.InitPayloadBuffer(0, buffer.Length);
                stopEmergPacket.SetPayload(buffer);

                return new List<TablePacket> { stopEmergPacket };
            }
            else
                return base.GetPayloadData(session);
        }


        private uint panelId;


        #region Properties

        public override bool HasIDByte => true;
        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;
        public override PanelPacketType? SuccessResponse => (PanelPacketType?)34;
        public override PanelPacketType? FailedResponse => null;
        public override ServerPacketType PacketType => ServerPacketType.Stop_Fire_Alarm_Mode;
        public override uint PanelId
        {
            get { return panelId; }
            set { panelId = value; }
        }

        #endregion
    }
}
