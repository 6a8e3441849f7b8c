/*
 * Silences a panel sound with one general-command packet whose eight-byte payload carries the
 * sound code. It expects response 210, with no failure code.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System.Collections.Generic;

namespace ProtectorNet.Controllers
{
    public class StopSoundCommand : CommandBase, IGen1Command
    {
        public PanelSounds SoundToStop { get; set; }

        public StopSoundCommand(uint panelId) : base(panelId)
        {
            // With no sound given, sound code 17 is used.
            SoundToStop = (PanelSounds)17;
        }

        public StopSoundCommand(uint panelId, PanelSounds sound) : base(panelId)
        {
            SoundToStop = sound;
        }

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            // One packet covers the whole command, so the returned array always has a single
            // element.
            var packet = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse, 1);

            // The code is sent as 16 bits little-endian in bytes 3 and 4, so code 17 gives 01 00
            // 00 11 00 00 00 00.
            var soundValue = (ushort) SoundToStop;
            var data = new byte[]
            {
                (byte)0x01, (byte)0x00, (byte)0x00,
                (byte)soundValue, (byte)(soundValue >> 8),
                (byte)0x00, (byte)0x00, (byte)0x00
            };

            packet.InitPayloadBuffer(0, data.Length);
            packet.SetPayload(data);

            return new[] { packet };
        }

        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => (PanelPacketType?)210;
        public override PanelPacketType? FailedResponse => null;
        public override ServerPacketType PacketType => ServerPacketType.GeneralCommand;
        public override uint PanelId { get; set; }
        public override bool HasIDByte => true;
    }
}
