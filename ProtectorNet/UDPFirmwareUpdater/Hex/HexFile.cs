/*
 * Parses a binary firmware image and serves it in runs of lines. The header holds a type byte, a
 * CRC, a start address, a byte length, a line count and 17 padding bytes. Each line that follows
 * is prefixed by its length as a UInt16. Load fills the line table, and callers then use
 * GetLineSelection to take consecutive lines joined into one buffer.
 */
using ProtectorNet.ByteTools;
using ProtectorNet.CommonActors;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.UDPFirmwareUpdater.Hex
{
    public class HexFile
    {
        /// <summary>
        /// One array per line, in file order. It stays null until Load runs, and TotalLines reports
        /// 0 until then.
        /// </summary>
        private byte[][] data = null;

        private HexFile(string fullPath, FirmwareDeviceType fileType)
        {
            this.FullPath = fullPath;
            this.FileType = fileType;
        }

        public string FullPath { get; }
        public FirmwareDeviceType FileType { get; }
        public int TotalLines => this.data == null ? 0 : this.data.Length;
        public UInt16 CRC { get; private set; }
        public UInt32 VirtualStartAddress { get; private set; }
        public UInt32 FirmwareByteLength { get; private set; }

        /// <summary>
        /// Runs synchronously and returns a finished task. The line count in the header decides how
        /// many length-prefixed lines are read.
        /// </summary>
        public static Task<HexFile> Load(string fullPath, FirmwareDeviceType fileType, byte[] data)
        {
            HexFile til = new HexFile(fullPath, fileType);

            using (var bp = new ByteParser(data))
            {
                FirmwareDeviceType firmwareType = (FirmwareDeviceType)bp.ReadByte();
                UInt16 crc = bp.ReadUInt16();
                uint virtualStartAddress = bp.ReadUInt32();
                uint firmwareByteLength = bp.ReadUInt32();
                uint total = bp.ReadUInt32();
                til.data = new byte[total][];
                til.CRC = crc;
                til.VirtualStartAddress = virtualStartAddress;
                til.FirmwareByteLength = firmwareByteLength;
                // PadBytes for future reserved - just being careful
                bp.ReadBytes(17);

                for (ulong i = 0; i < total; i++)
                {
                    UInt16 numBytes = bp.ReadUInt16();

                    til.data[i] = bp.ReadBytes(numBytes);
                }
            }

            return Task.FromResult(til);
        }

        /// <summary>
        /// Copies up to count lines starting at startIndex into one buffer and reports how many
        /// lines it used, so a caller can move its start forward by linesSent.
        /// </summary>
        public byte[] GetLineSelection(int startIndex, int count, out int linesSent)
        {
            linesSent = 0;

            if (startIndex >= this.data.Length)
                return null;

            if (startIndex + count >= this.data.Length)
                count = this.data.Length - startIndex;

            var copy = new byte[count][];
            Array.Copy(data, startIndex, copy, 0, count);

            byte[] buffer = new byte[copy.Sum(a => a.Length)];
            int offset = 0;

            for (int i = 0; i < copy.Length; i++)
            {
                System.Buffer.BlockCopy(copy[i], 0, buffer, offset, copy[i].Length);
                offset += copy[i].Length;
            }

            linesSent = count;
            return buffer;
        }
    }
}
