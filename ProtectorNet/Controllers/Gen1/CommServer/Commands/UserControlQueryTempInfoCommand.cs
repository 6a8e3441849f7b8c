/*
 * Builds the single packet that asks one panel for its temporary-user figures. It uses the shared
 * user-control packet type with selector byte 7 and expects either a success or a failure reply.
 * TempUserManager.RequestTempUserInfo sends it but neither waits for nor reads the figures.
 */
using ProtectorNet.ByteTools;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Controllers.Gen1.CommServer.Commands
{
    public class UserControlQueryTempInfoCommand : CommandBase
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

        public UserControlQueryTempInfoCommand(uint panelId) : base(panelId)
        {
        }

        /// <summary>
        /// Returns a one-element list. Its one packet has a payload made only of the selector byte,
        /// so the buffer length is 1.
        /// </summary>
        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            var command = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse);

            using var memoryStream = new MemoryStream();
            ByteWriter.WriteTo(memoryStream, false, writer => {
                writer.WriteByte(7);
            });

            command.InitPayloadBuffer(0, (int)memoryStream.Length);
            command.SetPayload(memoryStream.ToArray());

            return new List<TablePacket>() { command };
        }
    }
}
