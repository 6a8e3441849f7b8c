/*
 * Builds the single packet that tells one panel to empty its temporary-user table. It travels
 * under the shared user-control packet type, which the query and remove commands also use, and it
 * differs from them only by its one-byte selector, 6. A reply is expected, with separate success
 * and failure packet types.
 */
using ProtectorNet.ByteTools;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.ByteTables;

namespace ProtectorNet.Controllers.Gen1.CommServer.Commands
{
    public class UserControlClearTempTableCommand : CommandBase
    {
        private uint panelId;

        public override bool HasIDByte => true;

        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => PanelPacketType.UserControlCommand_Ack;

        public override PanelPacketType? FailedResponse => PanelPacketType.UserControlCommand_Nack;

        public override ServerPacketType PacketType => ServerPacketType.UserControlCommand;

        public override uint PanelId
        {
            get => panelId;
            set => panelId = value;
        }

        public UserControlClearTempTableCommand(uint panelId) : base(panelId)
        {
               
        }

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            // The packet is addressed by PanelId and carries the success and failure reply types
            // that the command expects.
            var command = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse);

            using var memoryStream = new MemoryStream();
            ByteWriter.WriteTo(memoryStream, false, writer => {
                writer.WriteByte(6);
            }); ;

            // The payload buffer is sized from the stream length before the bytes are copied in.
            // Here that length is one byte.
            command.InitPayloadBuffer(0, (int)memoryStream.Length);
            command.SetPayload(memoryStream.ToArray());

            return new List<TablePacket>() { command };
        }
    }
}
