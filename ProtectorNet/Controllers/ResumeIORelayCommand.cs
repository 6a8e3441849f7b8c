/*
 * Builds one OverrideRelay2 packet that resumes every override on a single relay, and expects an
 * OverrideRelay2_Ack. Door relays share the same one-byte address space as plain relays by being
 * shifted up by 64.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.Collections.Generic;

namespace ProtectorNet.Controllers
{
    public class ResumeIORelayCommand : CommandBase, IGen1Command
    {
        private uint panelId;

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            var packet = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse, 1);
            // Door relay 3 becomes 67, while plain relay 3 stays 3. The sum is cut to one byte, so
            // door relays must be below 192 to keep their value; door relay 200 would wrap to 8.
            var ri = RelayIndex + (ForDoor ? 64 : 0);
            var data = new byte[]
            {
                (byte)1, // No Extra Flags
                (byte)2, // Resume all overrides.
                (byte)ri // relay to resume.
            };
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

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => PanelPacketType.OverrideRelay2_Ack;

        public override PanelPacketType? FailedResponse => null;

        public override ServerPacketType PacketType => ServerPacketType.OverrideRelay2;

        public override uint PanelId { get => panelId; set => panelId = value; }
        public byte RelayIndex { get; set; }
        public bool ForDoor { get; set; }

        /// <summary>
        /// RelayIndex stays 0 and ForDoor stays false until they are set.
        /// </summary>
        public ResumeIORelayCommand(IGen1PanelSession associatedPanel) : base(associatedPanel)
        {
            panelId = associatedPanel.PanelId;
        }
        public ResumeIORelayCommand(IGen1PanelSession associatedPanel, byte relayIndex, bool forDoor) : base(associatedPanel)
        {
            panelId = associatedPanel.PanelId;
            RelayIndex = relayIndex;
            ForDoor = forDoor;
        }
    }
}
