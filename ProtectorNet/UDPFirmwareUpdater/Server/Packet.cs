/*
 * Holds one received or built packet as a command plus its payload, with the CRC that was checked
 * for it when it came off the wire.
 */
using System;

namespace ProtectorNet.UDPFirmwareUpdater.Server
{
    class Packet
    {
        /// <summary>
        /// packetData must already be unescaped and hold the command byte, the payload and two CRC
        /// bytes. Fewer than three bytes gives a negative array size, which ParseData prevents by
        /// rejecting such input first.
        /// </summary>
        public Packet(byte[] packetData, UInt16 crc)
        {
            this.Command = (Commands)packetData[0];
            this.PacketData = new byte[packetData.Length - 1 - sizeof(UInt16)];
            this.CRC = crc;
            Array.Copy(packetData, 1, this.PacketData, 0, this.PacketData.Length);
        }

        /// <summary>
        /// Packets built this way keep a CRC of zero.
        /// </summary>
        public Packet(Commands command, byte[] data)
        {
            this.Command = command;
            this.PacketData = data;
        }

        public Commands Command { get; }
        public byte[] PacketData { get; }
        public UInt16 CRC { get; }
    }
}
