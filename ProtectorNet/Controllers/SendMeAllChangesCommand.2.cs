/*
 * Asks the panel to report real-time changes for the device kinds flagged in DeviceType, for a
 * timeout given in minutes. A single two-byte SendMeAllChanges packet is built, and no reply is
 * expected.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System.Collections.Generic;

namespace ProtectorNet.Controllers
{
    public class SendMeAllChangesCommand : CommandBase, IGen1Command
    {
        private uint panelId;
        /// <summary>
        /// These are bit flags that combine with bitwise OR; for example, Input_All | Relay_All is
        /// sent as 0x03.
        /// </summary>
        public enum RealtimeChangeModes : byte
        {
            None = 0x00,
            Input_All = 1,
            Relay_All = 2,
            Input_Door = 4,
            Relay_Door = 8,
            Door_Mode = 0x10,
            Floor_Mode = 0x20,
            Input_Mode = 0x40
        }

        public SendMeAllChangesCommand(uint panelId, RealtimeChangeModes deviceType, int timeoutInMin = 255) : base(panelId)
        {
            this.panelId = panelId;
            DeviceType = deviceType;
            TimoutInMinutes = timeoutInMin;
            
        }

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            // None yields an empty list, so no packet goes out.
            if (DeviceType == RealtimeChangeModes.None)
                return new List<TablePacket>();
            var data = new byte[2];
            data[0] = (byte)DeviceType;
            // Only the low byte of the timeout is sent, so it must be 0 to 255. The constructor
            // default of 255 is the largest value that fits.
            data[1] = (byte)TimoutInMinutes;
            var packet = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse, 1);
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

        public override bool RequiresReponse => false;

        public override PanelPacketType? SuccessResponse => null;

        public override PanelPacketType? FailedResponse => null;

        public override ServerPacketType PacketType => ServerPacketType.SendMeAllChanges;

        public override uint PanelId { get => panelId; set => panelId = value; }

        public RealtimeChangeModes DeviceType { get; set; }
        public int TimoutInMinutes { get; set; }
    }
}
