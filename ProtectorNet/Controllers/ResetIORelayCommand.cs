/*
 * Builds one RelayCommand packet whose payload is a bitmap of the relays listed in RelayIndexs,
 * and expects a RelayCommand_Ack. Each index sets one bit in a 64-bit map. The map is then copied
 * into a 10-byte payload behind a header whose layout depends on session.IsNewFormat and ForDoor.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.Collections.Generic;
using System.Collections;

namespace ProtectorNet.Controllers
{
    public class ResetIORelayCommand : CommandBase, IGen1Command
    {
        private uint panelId;

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            var packet = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse, 1);
            var relayBitfield = new BitArray(64);
            // With no relay list nothing is sent and an empty list is returned. An index of 64 or
            // more makes BitArray.Set throw.
            if (RelayIndexs == null) return new List<TablePacket>();
            foreach (var r in RelayIndexs)
                relayBitfield.Set(r, true);

            // The payload is always 10 bytes (64 / 8 + 2). Shorter copies leave the tail zero; for
            // example, the door form fills only bytes 1 to 4.
            var data = new byte[relayBitfield.Length / 8 + 2];

            if (session.IsNewFormat)
            {
                if (ForDoor)
                {
                    // The door form copies only the first 4 bytes of the map, so only relays 0 to
                    // 31 reach the payload.
                    Array.Copy(BitArrayToByteArray(relayBitfield), 0, data, 1, 4);
                    data[0] = 4;
                }
                else
                {
                    Array.Copy(BitArrayToByteArray(relayBitfield), 0, data, 1, 8);
                    data[0] = 3;
                }
            }
            else
            {
                // The older format uses the two-byte header 7, 3 and places the full 8-byte map
                // from byte 2.
                Array.Copy(BitArrayToByteArray(relayBitfield), 0, data, 2, 8);
                data[0] = 7;
                data[1] = 3;
            }


            packet.InitPayloadBuffer(0, data.Length);
            packet.SetPayload(data);
            return new List<TablePacket>()
            {
                 packet
            };
        }

        byte[] BitArrayToByteArray(BitArray bits)
        {
            // Bit i lands in byte i / 8 at bit position i % 8, so relays 0 and 9 give 0x01 then
            // 0x02. For 64 bits the size is (63 / 8) + 1 = 8 bytes.
            byte[] ret = new byte[(bits.Length - 1) / 8 + 1];
            bits.CopyTo(ret, 0);
            return ret;
        }

        public override bool HasIDByte => true;
        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => PanelPacketType.RelayCommand_Ack;

        public override PanelPacketType? FailedResponse => null;

        public override ServerPacketType PacketType => ServerPacketType.RelayCommand;

        public override uint PanelId { get => panelId; set => panelId = value; }
        public bool ForDoor { get; set; }
        public byte[] RelayIndexs { get; set; }
        public ResetIORelayCommand(IGen1PanelSession associatedPanel, bool forDoor) : base(associatedPanel)
        {
            panelId = associatedPanel.PanelId;
            ForDoor = forDoor;
        }
        public ResetIORelayCommand(IGen1PanelSession associatedPanel, bool forDoor, params byte[] relayIndexs) : base(associatedPanel)
        {
            panelId = associatedPanel.PanelId;
            RelayIndexs = relayIndexs;
            ForDoor = forDoor;
        }
    }
}
