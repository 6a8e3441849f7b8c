/*
 * Holds one command and its payload, either parsed from received bytes or built directly as an
 * expected reply.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System;

namespace ProtectorNet.UDPFirmwareUpdater.Server
{
    class Packet
    {
        public Packet(byte[] packetData, ushort crc)
        {
            Command = (Commands)packetData[0];
            // The first byte is the command and the last two are left out as CRC, so five bytes
            // leave a two-byte payload.
            PacketData = new byte[packetData.Length - 1 - 2];
            CRC = crc;
            Array.Copy(packetData, 1, PacketData, 0, PacketData.Length);

        }

        public Packet(Commands command, byte[] data) {
            Command = command;
            PacketData = data;
        }

        public Commands Command { get; }
        public byte[] PacketData { get; }
        public ushort CRC { get;  }


    }
}
