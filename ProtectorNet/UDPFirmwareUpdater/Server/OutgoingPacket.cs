/*
 * Builds the bytes for one packet sent to a panel. ToByteArray places the command byte first, then
 * the data, then a two-byte CRC. It escapes every framing byte in that run and wraps the result in
 * start-of-header and end-of-transmission markers, which is the framing that
 * UDPFirmwareUpdateServer takes apart on receipt.
 */
using System;
using System.Collections.Generic;

namespace ProtectorNet.UDPFirmwareUpdater.Server
{
    class OutgoingPacket
    {
        public OutgoingPacket(Commands commandType, byte[] data = null)
        {
            this.CommandType = commandType;
            // A null data argument becomes an empty array, so ToByteArray can always read
            // Data.Length and a command-only packet still gets its CRC.
            this.Data = data ?? Array.Empty<byte>();
        }

        public byte[] ToByteArray()
        {
            var packet = new List<byte>();
            packet.Add((byte)UDPFirmwareUpdateServer.ReceivedCharType.StartOfHeader);
            // Three extra bytes: one in front for the command and two at the end for the CRC.
            var bytes = new byte[this.Data.Length + 3];

            Array.Copy(this.Data, 0, bytes, 1, this.Data.Length);
            bytes[0] = (byte)this.CommandType;

            // The CRC covers the command and data bytes but not the two CRC slots, and it is
            // stored low byte first.
            var crc = Helpers.CalculateCrc(bytes, bytes.Length - 2);
            bytes[bytes.Length - 2] = (byte)(crc >> 0);
            bytes[bytes.Length - 1] = (byte)(crc >> 8);

            // The CRC bytes are escaped too, because either of them can take a framing value. For
            // example, data { 0x01 } is sent as 01, command, 10 01, CRC low, CRC high, 04, with
            // more 10 bytes if the CRC bytes are 01, 04 or 10.
            for (var i = 0; i < bytes.Length; i++)
            {
                if (bytes[i] == (byte)UDPFirmwareUpdateServer.ReceivedCharType.EndOfTransmission
                    || bytes[i] == (byte)UDPFirmwareUpdateServer.ReceivedCharType.StartOfHeader
                    || bytes[i] == (byte)UDPFirmwareUpdateServer.ReceivedCharType.EscapeChar)
                    packet.Add((byte)UDPFirmwareUpdateServer.ReceivedCharType.EscapeChar);

                packet.Add(bytes[i]);
            }

            packet.Add((byte)UDPFirmwareUpdateServer.ReceivedCharType.EndOfTransmission);
            return packet.ToArray();
        }

        public Commands CommandType { get; }
        public byte[] Data { get; }
    }
}
