/*
 * Builds the one packet that overrides the time-zone mode of a run of floors on a panel. The
 * constructor stores the floor range, mode and resume options. GetPayloadData packs them into a
 * fixed six-byte payload inside one TablePacket. The overridden properties give the packet type
 * and expect an acknowledgement, with no separate failure reply.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.Collections.Generic;
using System.Text;

namespace ProtectorNet.Controllers
{
    public class OverrideFloorCommand : CommandBase, IGen1Command
    {
        private UInt32 panelId;

        public Int32 StartIndex { get; set; }

        public Int32 NumberOfFloors { get; set; }

        public Boolean AutoResumeOnNextTZ { get; set; }

        public FloorTimeZoneMode Mode { get; set; }

        public Int32 LengthOfOverride { get; set; }

        public OverrideFloorCommand(UInt32 panelId, Int32 startIndex, Int32 numberOfFloors, 
            FloorTimeZoneMode mode, Boolean autoResumeOnNextTZ = false, 
            Int32 lengthOfOverride = 0)
            : base(panelId)
        {
            this.StartIndex = startIndex;
            this.NumberOfFloors = numberOfFloors;
            this.Mode = mode;
            this.AutoResumeOnNextTZ = autoResumeOnNextTZ;
            this.LengthOfOverride = lengthOfOverride;
        }

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            var payloadData = new byte[6];
            // The first byte picks one of three forms by priority: a positive LengthOfOverride
            // wins, then AutoResumeOnNextTZ, then the plain form. For example, length 30 with
            // auto-resume set still gives 0x03.
            payloadData[0] = LengthOfOverride > 0 ? (byte)0x03 : AutoResumeOnNextTZ ? (byte)0x02 : (byte)0x01;
            // Start index and floor count are each narrowed to one byte, so values above 255 keep
            // only their low 8 bits.
            payloadData[1] = (byte)this.StartIndex;
            payloadData[2] = (byte)this.NumberOfFloors;
            payloadData[3] = (byte)this.Mode;
            // GetBytes returns four bytes in platform byte order. The loop copies only the first
            // two into positions 4 and 5. On a little-endian machine 300 (0x012C) becomes 0x2C,
            // 0x01, and lengths above 65535 lose their upper bits. A zero length leaves both bytes
            // zero.
            byte[] lengthBytes = BitConverter.GetBytes(LengthOfOverride);
            for (int i = 0; i < (lengthBytes.Length > 2 ? 2 : lengthBytes.Length); i++)
                payloadData[4 + i] = lengthBytes[i];

            var ar = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse, 1);
            // The buffer is sized to exactly the six payload bytes before SetPayload fills it.
            ar.InitPayloadBuffer(0, payloadData.Length);
            ar.SetPayload(payloadData);
            return new List<TablePacket> { ar };
        }

        #region ICommand Implementation

        public override bool HasIDByte { get { return true; } }

        public override ServerPacketType PacketType
        {
            get
            {
                return ServerPacketType.OverrideFloorTzMode;
            }
        }

        public override uint PanelId
        {
            get { return this.panelId; }
            set { this.panelId = value; }
        }
        public override PanelPacketType? SuccessResponse
        {
            get
            {
                return PanelPacketType.OverrideFloorTzMode_Ack;
            }
        }
        public override PanelPacketType? FailedResponse
        {
            get
            {
                // Null here means this command has no distinct failure response type.
                return null;
            }
        }
        public override byte CommandIdentifier
        {
            get
            {
                // The identifier is the packet type's numeric value narrowed to a byte.
                return (byte)this.PacketType;
            }
        }

        public override bool IsAcknowledgement { get { return false; } }

        public override bool RequiresReponse { get { return true; } }
        #endregion
    }
}
