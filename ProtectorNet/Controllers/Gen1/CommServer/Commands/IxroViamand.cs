/*
 * Tells a door controller that an alarm partition its doors belong to was armed or disarmed: one
 * general-command packet whose payload is SoftwareExternalAlarmTurnOn (armed) or
 * SoftwareExternalAlarmTurnOff, then the door byte, one bit per door as DoorFlag holds them.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System.Collections.Generic;

namespace ProtectorNet.Controllers.Gen1.CommServer.Commands
{
    public class IxroViamand : CommandBase
    {
        public override byte CommandIdentifier => (byte)PacketType;
        public override bool IsAcknowledgement => false;
        public override bool RequiresReponse => true;
        public override PanelPacketType? SuccessResponse => PanelPacketType.GeneralCommand_Ack;
        public override PanelPacketType? FailedResponse => PanelPacketType.GeneralCommand_Nack;
        public override ServerPacketType PacketType => ServerPacketType.GeneralCommand;

        public override uint PanelId { get; set; }
        public override bool HasIDByte => true;
        public bool Armed { get; set; }
        public DoorFlag Doors { get; set; }

        public IxroViamand(uint panelId, bool armed, DoorFlag doors) : base(panelId)
        {
            Armed = armed;
            Doors = doors;
        }

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            TablePacket table = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse, 1);
            var payloadData = new byte[] { (byte)(Armed ? GeneralCommandType.SoftwareExternalAlarmTurnOn : GeneralCommandType.SoftwareExternalAlarmTurnOff), (byte)Doors };
            table.InitPayloadBuffer(0, payloadData.Length);
            table.SetPayload(payloadData);
            return new[] { table };
        }
    }
}
