/*
 * Holds firmware image lines parsed from a binary buffer and serves runs of them as one byte
 * array. Load, the only way to build an instance, reads a header into the CRC, start address and
 * byte length properties, then reads the length-prefixed lines. GetLineSelection later joins
 * consecutive lines for sending.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.ByteTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers.Gen1;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.UDPFirmwareUpdater.Hex
{
    public class HexFile
    {
        /// <summary>
        /// One array per line, in file order, without the length prefixes that preceded them in the
        /// buffer.
        /// </summary>
        private byte[][] data;

        private HexFile(string fullPath, FirmwareDeviceType fileType)
        {
            this.FullPath = fullPath;
            this.FileType = fileType;
        }

        public string FullPath { get; }

        public FirmwareDeviceType FileType { get; }

        public int TotalLines => this.data == null ? 0 : this.data.Length;

        public ushort CRC { get; private set; }

        public uint VirtualStartAddress { get; private set; }

        public uint FirmwareByteLength { get; private set; }

        /// <summary>
        /// Reads in order a 1-byte device type, 2-byte CRC, 4-byte start address, 4-byte firmware
        /// length, 4-byte line count and 17 skipped bytes, then each line as a 2-byte length and
        /// that many bytes. Parsing is synchronous, so the task is already complete.
        /// </summary>
        public static Task<HexFile> Load(string fullPath, FirmwareDeviceType fileType, byte[] data)
        {
            var toReturn = new HexFile(fullPath, fileType);
            using (var bp = new ByteParser(data))
            {
                var toValidate = (FirmwareDeviceType)bp.ReadByte();
                var providedCRC = bp.ReadUInt16();
                var virtualStartAdd = bp.ReadUInt32();
                var providedFirmwareLength = bp.ReadUInt32();
                var lineCount = bp.ReadUInt32();
                toReturn.data = new byte[lineCount][];
                toReturn.CRC = providedCRC;
                toReturn.VirtualStartAddress = virtualStartAdd;
                toReturn.FirmwareByteLength = providedFirmwareLength;
                bp.ReadBytes(17); // Footer
                for (var i = 0; i < lineCount; i++)
                {
                    var lineLength = bp.ReadUInt16();
                    toReturn.data[i] = bp.ReadBytes(lineLength);
                }
            }
            return Task.FromResult(toReturn);
        }

        public byte[] GetLineSelection(int startIndex, int count, out int linesSent)
        {
            linesSent = 0;
            // Returns null when startIndex is past the last line.
            if (startIndex >= this.data.Length)
                return null;

            if (startIndex + count >= this.data.Length)
                count = this.data.Length - startIndex;

            var lines = new byte[count][];
            Array.Copy(this.data, startIndex, lines, 0, count);
            var toReturn = new byte[lines.Sum(a => a.Length)];
            var current = 0;
            for (int i = 0; i < lines.Length; i++)
            {
                Buffer.BlockCopy(lines[i], 0, toReturn, current, lines[i].Length);
                current += lines[i].Length;
            }
            linesSent = count;
            return toReturn;
        }
    }
}
