/*
 * Writes values byte by byte to a stream, least significant byte first, through chainable methods.
 * Every byte passes through WriteByte(byte). That method reports a label, the current group name
 * and the stream offset to the logger, then writes the byte. WriteTo creates a writer, runs a
 * caller's action on it, and always disposes it afterwards, which finishes the logger and flushes
 * the stream. PartitionBy moves the position to fixed-size slots and tags each slot's bytes with a
 * numbered group name.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using ProtectorNet.NetworkingHeleprs;

namespace ProtectorNet.ByteTools
{
    public class ByteWriter : IDisposable
    {
        private readonly Stream dataStream;
        private readonly bool autoDispose;
        private readonly IByteLogger logger;
        private string groupName = null;
        /// <summary>
        /// Used by WritePadding and WriteString whenever no padding byte is passed in.
        /// </summary>
        public byte PaddingCharacter { get; set; } = 0xFF;

        private readonly ByteLoggerConfig _config;



        private ByteWriter(ByteLoggerConfig config, Stream data, string logName = null, bool autoDispose = true)
        {
            _config = config;
            dataStream = data;
            this.autoDispose = autoDispose;
            logger = new NullByteLogger();
        }

        /// <summary>
        /// Logger failures are swallowed so that the stream is still flushed. The finally block
        /// disposes the stream when it is owned, even if Flush throws.
        /// </summary>
        public void Dispose()
        {
            try
            {
                logger.Finish();
                logger.Dispose();
            }
            catch
            {

            }
            if (dataStream != null)
            {
                try
                {
                    dataStream.Flush();
                }
                finally
                {
                    if (autoDispose) dataStream.Dispose();
                }
            }
        }

        public static void WriteTo(Stream stream, bool autoDispose, Action<ByteWriter> action, string logName = null) 
        { 
            // The stream is disposed at the end only when autoDispose is true. Otherwise the
            // caller keeps it open.
            var bw = new ByteWriter(new ByteLoggerConfig(), stream, logName, autoDispose);
            try
            {
                action(bw);
            }
            finally
            {
                bw.Dispose();
            }
        }


        public long Position => dataStream.Position;

        /// <summary>
        /// Each overload keeps only the low 8 bits, so 0x1FF is written as 0xFF. WriteShort(int)
        /// likewise keeps only the low 16 bits.
        /// </summary>
        public ByteWriter WriteByte(uint val, string label = null) { return WriteByte((byte)val, label); }
        public ByteWriter WriteByte(int val, string label = null) { return WriteByte((byte)val, label); }
        public ByteWriter WriteByte(ulong val, string label = null) { return WriteByte((byte)val, label); }
        public ByteWriter WriteByte(long val, string label = null) { return WriteByte((byte)val, label); }
        public ByteWriter WriteByte(short val, string label = null) { return WriteByte((byte)val, label); }
        public ByteWriter WriteByte(ushort val, string label = null) { return WriteByte((byte)val, label); }
        public ByteWriter WriteShort(int val, string label = null) { return WriteShort((short)val, label); }

        public ByteWriter WriteByte(byte val, string label = null)
        {
            // The entry is logged before the write so that it records the offset where the byte
            // lands.
            logger.LogEntry(label, groupName, (int)dataStream.Position, val);
            dataStream.WriteByte(val);
            return this;
        }

        public ByteWriter WritePadding(int numOfChars, byte? paddingChar = null, string label = null)
        {
            var padding = paddingChar ?? PaddingCharacter;
            for (int i = 0; i < numOfChars; i++)
                WriteByte(padding, label);
            return this;
        }

        public ByteWriter WriteShort(short val, string label = null)
        {
            // Writes in little-endian order regardless of platform. 0x1234 is written as 0x34 then
            // 0x12.
            var vals = new byte[] { (byte)(val >> 0), (byte)(val >> 8) };
            WriteBytes(vals, label);
            return this;
        }


        public ByteWriter WriteUShort(ushort val, string label = null)
        {
            var vals = new byte[] { (byte)(val >> 0), (byte)(val >> 8) };
            WriteBytes(vals, label);
            return this;
        }

        public ByteWriter WriteInt(int val, string label = null)
        {
            var vals = new byte[] { (byte)(val >> 0), (byte)(val >> 8), (byte)(val >> 16), (byte)(val >> 24) };
            WriteBytes(vals, label);
            return this;
        }

        public ByteWriter WriteInt(long val, string label = null)
        {
            // Only the low four bytes of the long are written. Higher bits are dropped.
            var vals = new byte[] { (byte)(val >> 0), (byte)(val >> 8), (byte)(val >> 16), (byte)(val >> 24) };
            WriteBytes(vals, label);
            return this;
        }

        public ByteWriter WriteUInt(uint val, string label = null)
        {
            var vals = new byte[] { (byte)(val >> 0), (byte)(val >> 8), (byte)(val >> 16), (byte)(val >> 24) };
            WriteBytes(vals, label);
            return this;
        }

        public ByteWriter WriteIP(string ip, string label = null)
        {
            var ipl = MacAndIPFormatter.IPStringToLong(ip);
            // Writes the four lowest bytes of the converted value, least significant first.
            for (int i = 0; i < 4; i++) WriteByte((byte)(ipl >> 8 * i), label);
            return this;
        }

        public ByteWriter WriteBytes(byte[] bytes, string label = null)
        {
            foreach (var b in bytes) WriteByte(b, label);
            return this;
        }

        public ByteWriter WriteIP(IPAddress ip, string label = null)
        {
            return WriteIP(ip.ToString(), label);
        }

        /// <summary>
        /// If val is null, it writes maxLen padding bytes, or nothing when maxLen is null.
        /// Otherwise it writes exactly maxLen bytes: a longer string is cut off and a shorter one
        /// is padded. "hi" with maxLen 4 becomes 'h', 'i', 0xFF, 0xFF. Each char is written through
        /// the ushort overload, so only its low 8 bits are kept.
        /// </summary>
        public ByteWriter WriteString(string val, int? maxLen = null, byte? paddingChar = null, string label = null)
        {
            if(val is null)
            {
                if (maxLen is null)
                    return this;
                else
                    return WritePadding(maxLen.Value, paddingChar ?? PaddingCharacter, label);
            }
            else
            {
                if (maxLen is null)
                    maxLen = val.Length;

                for (var i = 0; i < maxLen; i++)
                {
                    if (i >= val.Length)
                        WriteByte(paddingChar ?? PaddingCharacter, label);                        
                    else
                        WriteByte(val[i], label);
                }

                return this;
            }
        }

        public ByteWriter WriteBool(bool val)
        {
            // True is written as 1 and false as 0.
            return WriteByte(Convert.ToByte(val));
        }

        public ByteWriter WriteNibble(Nibble val) 
        {
            return WriteByte(val.values);
        }

        public ByteWriter WriteNibble(int low, int high) 
        {
            return WriteNibble(new Nibble(low, high));
        }


        public ByteWriter MoveToPos(long pos) 
        {
            dataStream.Position = pos;
            return this;
        }

        

        /// <summary>
        /// Places each item in its own slot of partitionSize bytes, measured from the position at
        /// the time of the call, and lets the action write that item. Numbering starts at
        /// currentIndex, so the slot offset includes it. With a start position of 10, a size of 16
        /// and currentIndex 2, the first item goes at 42. Afterwards the position is wherever the
        /// last action stopped, and the group name is cleared.
        /// </summary>
        public ByteWriter PartitionBy<DT>(System.Collections.Generic.IEnumerable<DT> data, int partitionSize, Action<DT, int> action, int currentIndex = 0, string partitionName = null) 
        {

            // The size check runs only when the stream already holds data.
            if (dataStream.Length > 0)
            {
                if (data.Count() * partitionSize > dataStream.Length)
                    throw new InvalidOperationException("Partition Data Size Will Exceed Stream Availability");
            }

            var oldPos = dataStream.Position;
            groupName = partitionName;

            var i = currentIndex;

            foreach (var d in data)
            {
                // Bytes written for item i are logged under "partitionName i", or with no group
                // when no name is given.
                groupName = ((partitionName is object) ? partitionName + " " + i.ToString() : null);
                MoveToPos(oldPos + partitionSize * i);
                action(d, i);
                i++;
            }
            groupName = null;
            return this;
        }
    }
}
