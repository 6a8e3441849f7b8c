/*
 * Builds the wire form of one outgoing command: a 0x01 header, then the command byte, the payload
 * and a two-byte CRC stored low byte first, then a 0x04 tail. Any of these middle bytes equal to
 * 0x01, 0x04 or 0x10 is preceded by 0x10, so header and tail bytes appear only at the ends.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.UDPFirmwareUpdater.Server
{
    class OutgoingPacket
    {
        public OutgoingPacket(Commands commandType, byte[] data = null)
        {
            CommandType = commandType;
            // A null payload becomes empty, which gives a three-byte body of command and CRC.
            Data = data ?? Array.Empty<byte>();
        }

        public byte[] ToByteArray()
        {

            // Storage for the resulting packet
            List<byte> byteBuffer = new List<byte>();

            // 8 bit header for packet
            byteBuffer.Add(0x01);
            
            // Construct our data block
            byte[] dataBuffer = new byte[Data.Length + 3];
            Array.Copy(Data, 0, dataBuffer, 1, Data.Length);

            dataBuffer[0] = (byte)CommandType;

            // Add Crc to the data buffer
            ushort crc = Helpers.CalculateCrc(dataBuffer, dataBuffer.Length - 2);
            dataBuffer[dataBuffer.Length - 2] = (byte)(crc);
            dataBuffer[dataBuffer.Length - 1] = (byte)(crc >> 8);

            for (int i = 0; i < dataBuffer.Length; i++)
            {
                if (dataBuffer[i] == 0x04 || dataBuffer[i] == 0x01 || dataBuffer[i] == 0x10)
                    byteBuffer.Add(0x10);
                byteBuffer.Add(dataBuffer[i]);
            }

            // Add a tail on the packet
            byteBuffer.Add(0x04);

            return byteBuffer.ToArray();
        }

        public Commands CommandType { get; }
        public byte[] Data { get; }
    }
}
