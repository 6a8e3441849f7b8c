/*
 * Sends a command for one Aperio lock behind an Aperio hub panel: reset the lock or ask for its
 * firmware version. The payload is the command type and the door index; the panel answers
 * AperioCommand_Ack, which has no nack.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System.Collections.Generic;

namespace ProtectorNet.Controllers
{
    public class AperioCommand : CommandBase, IGen1Command
    {
        public enum AperioCommandType : byte
        {
            Reset = 0,
            FirmwareVersion = 1,
        }

        private uint panelId;

        public AperioCommand(uint panelId, AperioCommandType commandType, int doorIndex) : base(panelId)
        {
            this.panelId = panelId;
            CommandType = commandType;
            DoorIndex = doorIndex;
        }

        public AperioCommandType CommandType { get; set; }

        public int DoorIndex { get; set; }

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            var packet = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse, 1);
            var data = new byte[] { (byte)CommandType, (byte)DoorIndex };
            packet.InitPayloadBuffer(0, data.Length);
            packet.SetPayload(data);
            return new List<TablePacket> { packet };
        }

        public override bool HasIDByte => true;

        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => PanelPacketType.AperioCommand_Ack;

        public override PanelPacketType? FailedResponse => null;

        public override ServerPacketType PacketType => ServerPacketType.AperioCommand;

        public override uint PanelId { get => panelId; set => panelId = value; }
    }
}
