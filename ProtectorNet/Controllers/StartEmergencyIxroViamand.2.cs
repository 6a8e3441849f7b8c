/*
 * Builds one Go_Fire_Alarm_Mode packet that starts an emergency action on the panel, and expects
 * Notify_Fire_Mode_Started back. When PanelModelHelpers.PRS returns true for the session,
 * ActionCode is translated to a PanelActionCode and sent with a trailing 0xFF. Otherwise the
 * action code's own value is sent as a single byte. ActionCode is read only when the payload is
 * built.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System.Collections.Generic;

namespace ProtectorNet.Controllers
{
    public class StartEmergencyIxroViamand : CommandBase, IGen1Command
    {
        private uint panelId;

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            var packet = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse, 1);
            byte[] data;
            if (PanelModelHelpers.PRS<IPanelSession>(PanelModelHelpers.Is<IPanelSession>(session)))
            {
                // Action codes without a case below keep this None value and are still sent, as
                // None's numeric value.
                var virtualInput = PanelActionCode.None;
                switch (ActionCode)
                {
                    case InputActionCodeOld.Panic:
                        virtualInput = PanelActionCode.VirtualInput_Panic; // Virtual Input Mode
                        break;
                    case InputActionCodeOld.Secure:
                        virtualInput = PanelActionCode.Schedule_Backup_Battery_Alarm; // Virtual Input Mode
                        break;
                    case InputActionCodeOld.Silent:
                        virtualInput = PanelActionCode.VirtualInput_Silent;
                        break;
                    case InputActionCodeOld.Emergency_Unlock:
                        virtualInput = PanelActionCode.VirtualInput_AllUnlock; // Virtual Input Mode
                        break;
                    case InputActionCodeOld.Emergency_Lock:
                        virtualInput = PanelActionCode.VirtualInput_AllLock;  // Virtual Input Mode
                        break;
                    case InputActionCodeOld.AlarmResetOff:
                        virtualInput = PanelActionCode.VirtualInput_AlarmReset;
                        break;
                }
                // The payload is two bytes: the translated code, then 0xFF.
                data = new byte[] { (byte)virtualInput, 0xFF };
            }
            else
            {
                // Only the low byte of the old action code's value is sent.
                data = new byte[] { (byte)ActionCode };
            }
            packet.InitPayloadBuffer(0, data.Length);
            packet.SetPayload(data);
            return new List<TablePacket>()
            {
                packet
            };
        }

        public override bool HasIDByte => true;

        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => PanelPacketType.Notify_Fire_Mode_Started;

        public override PanelPacketType? FailedResponse => null;

        public override ServerPacketType PacketType => ServerPacketType.Go_Fire_Alarm_Mode;

        public override uint PanelId { get => panelId; set => panelId = value; }

        public InputActionCodeOld ActionCode { get; set; }

        public StartEmergencyIxroViamand(uint panelId, InputActionCodeOld actionCode) : base(panelId)
        {
            this.panelId = panelId;
            ActionCode = actionCode;
        }
        /// <summary>
        /// Passes a null session to the base; panelId stays 0 and ActionCode keeps its default
        /// until they are set.
        /// </summary>
        public StartEmergencyIxroViamand() : base((IGen1PanelSession)null) { }
    }
}
