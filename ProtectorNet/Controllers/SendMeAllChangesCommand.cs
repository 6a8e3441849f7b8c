/*
 * Asks a panel to report real-time changes for a chosen set of device categories for a limited
 * number of minutes. The constructor stores the category flags and the duration. GetPayloadData
 * sends them as a two-byte payload and awaits no response. Selecting None sends nothing.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System.Collections.Generic;

namespace ProtectorNet.Controllers
{
    public class SendMeAllChangesCommand : CommandBase, IGen1Command
    {
        public SendMeAllChangesCommand(uint panelId, RealtimeChangeModes deviceType, int timeoutInMin = 255)
            : base(panelId)
        {
            this.panelId = panelId;
            DeviceType = deviceType;
            TimoutInMinutes = timeoutInMin;
        }

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            // An empty list comes back instead of a packet, so a None request puts nothing on the
            // wire.
            if (DeviceType == RealtimeChangeModes.None) return new List<TablePacket>();

            // Flags combine in the first byte, so Input_All | Door_Mode is 0x11. The minutes are
            // cast to a byte, so 255 is the most kept, and 300 would go out as 44.
            var buffer = new byte[]
            {
                (byte) DeviceType,
                (byte) TimoutInMinutes
            };

            var packet = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse, 1);
            packet.InitPayloadBuffer(0, buffer.Length);
            packet.SetPayload(buffer);

            return new List<TablePacket> { packet };
        }


        private uint panelId;


        #region Properties

        /// <summary>
        /// Each member is one bit, so any mix of categories fits in the single flag byte.
        /// </summary>
        public enum RealtimeChangeModes : byte
        {
            None = 0,
            Input_All = 1 << 0,
            Relay_All = 1 << 1,
            Input_Door = 1 << 2,
            Relay_Door = 1 << 3,
            Door_Mode = 1 << 4,
            Floor_Mode = 1 << 5,
            Input_Mode = 1 << 6,
        }

        public RealtimeChangeModes DeviceType { get; set; }
        /// <summary>
        /// Minutes to send change messages for.
        /// </summary>
        public int TimoutInMinutes { get; set; }
        public override bool HasIDByte => true;
        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => false;
        public override PanelPacketType? SuccessResponse => null;
        public override PanelPacketType? FailedResponse => null;
        public override ServerPacketType PacketType => ServerPacketType.SendMeAllChanges;
        public override uint PanelId
        {
            get { return panelId; }
            set { panelId = value; }
        }

        #endregion
    }
}
