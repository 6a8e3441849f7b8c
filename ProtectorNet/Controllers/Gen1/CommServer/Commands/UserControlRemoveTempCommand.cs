/*
 * Builds the packet that removes one credential from a panel's temporary table, naming it by site
 * code and card number. It shares the user-control packet type with the clear and query commands.
 * The payload starts with selector byte 5 and then carries the credential.
 * TempUserManager.DeleteTempUser sends one of these for each credential it removes.
 */
using ProtectorNet.ByteTools;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Controllers.Gen1.CommServer.Commands
{
    public class UserControlRemoveTempCommand : CommandBase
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

        /// <summary>
        /// Site code and card number can still be set after construction. GetPayloadData reads
        /// their current values each time it runs.
        /// </summary>
        public ushort SiteCode { get; set; }
        public uint CardNumber { get; set; }

        public UserControlRemoveTempCommand(uint panelId, ushort siteCode, uint cardNumber) : base(panelId)
        {
            SiteCode = siteCode;
            CardNumber = cardNumber;
        }

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            var command = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse);

            using var memoryStream = new MemoryStream();
            ByteWriter.WriteTo(memoryStream, false, writer => {
                // The layout is the selector byte, then the site code written through WriteShort
                // (cast to int for that call), then the card number as a uint.
                writer.WriteByte(5)
                    .WriteShort((int)SiteCode)
                    .WriteUInt(CardNumber);
            });

            command.InitPayloadBuffer(0, (int)memoryStream.Length);
            command.SetPayload(memoryStream.ToArray());

            return new List<TablePacket>() { command };
        }
    }
}
