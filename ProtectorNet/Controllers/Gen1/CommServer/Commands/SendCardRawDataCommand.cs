/*
 * Wraps the on/off flag in one general-command table packet, tagged with the panel id and the
 * reply types expected for success and for failure.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System.Collections.Generic;

namespace ProtectorNet.Controllers.Gen1.CommServer.Commands
{
    public class SendCardRawDataCommand : CommandBase
    {

        /// <summary>
        /// Taken from the packet type, so it is the same for every instance.
        /// </summary>
        public override byte CommandIdentifier => (byte)PacketType;
        public override bool IsAcknowledgement => false;
        public override bool RequiresReponse => true;
        public override PanelPacketType? SuccessResponse => PanelPacketType.GeneralCommand_Ack;
        public override PanelPacketType? FailedResponse => PanelPacketType.GeneralCommand_Nack;
        public override ServerPacketType PacketType => ServerPacketType.GeneralCommand;

        public override uint PanelId { get; set; }
        public override bool HasIDByte => true;
        public bool Enable { get; set; }

        public SendCardRawDataCommand(uint panelId, bool enable) : base(panelId)
        {
            this.Enable=enable;
        }
        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            TablePacket table = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse, 1);

            // True becomes 0x01 and false becomes 0x00.
            var payloadData = new byte[] { 0x28, (byte)( Enable ? 0x01 : 0x00  ) };

            // The buffer is sized from the payload length, here 2, at offset 0, before the bytes
            // are copied in.
            table.InitPayloadBuffer(0, payloadData.Length);

            table.SetPayload(payloadData);

            // Each call always returns exactly one packet.
            return new[] { table };
        }
    }
}
