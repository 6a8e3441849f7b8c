/*
 * Builds one OverrideFloorTzMode packet that resumes a run of floors and expects an
 * OverrideFloorTzMode_Ack. The run is given by StartIndex and NumberOfFloors, which are read only
 * when the payload is built.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System.Collections.Generic;

namespace ProtectorNet.Controllers
{
    public class ResumeFloorCommand : CommandBase, IGen1Command
    {
        private uint panelId;


        /// <summary>
        /// Groups a floor override's relay, mode, override length and auto-resume flag;
        /// GetPayloadData in this class does not read it.
        /// </summary>
        public struct FloorOverrideDetails
        {
            public int RelayIndex { get; set; }
            public bool AutoResumeOnNextTZ { get; set; }
            public FloorTimeZoneMode Mode { get; set; }
            public int LengthOfOverride { get; set; }
        }
        public ResumeFloorCommand(uint panelId, int startIndex, int numberOfFloors) : base(panelId)
        {
            StartIndex = startIndex;
            NumberOfFloors = numberOfFloors;
        }

        public int StartIndex { get; set; }
        public int NumberOfFloors { get; set; }


        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            // The payload is six bytes: untimed flag 0, start index, floor count, then three zero
            // bytes. Start and count are each cut to one byte, so they must be 0 to 255. For
            // example, start 10 with 4 floors gives 00 0A 04 00 00 00.
            var data = new byte[6];
            data[0] = 0; // Not Timed --- 1, Timed
            data[1] = (byte)StartIndex;
            data[2] = (byte)NumberOfFloors;
            var packet = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse, 1);
            packet.InitPayloadBuffer(0, data.Length);
            packet.SetPayload(data);
            return new List<TablePacket>()
            {
                packet
            };
        }

        public override bool HasIDByte => true;

        public override ServerPacketType PacketType => ServerPacketType.OverrideFloorTzMode;

        public override uint PanelId { get => panelId; set => panelId = value; }
        public override PanelPacketType? SuccessResponse => PanelPacketType.OverrideFloorTzMode_Ack;
        public override PanelPacketType? FailedResponse => null;

        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;
    }
}
