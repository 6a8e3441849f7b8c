/*
 * Serializes packet fields to a stream in little-endian order; each call writes at the current
 * position and returns the writer for chaining. Every byte passes through WriteByte, which reports
 * its label, current group and position to the logger before writing, so all higher-level writers
 * share one logging path. Dates are packed into three bytes, validity windows choose between two
 * candidate dates, and PartitionBy places a sequence of fixed-size records at computed offsets.
 * WriteTo builds a writer, runs the callback and then disposes the writer, which flushes the
 * stream and closes it only when autoDispose is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using ProtectorNet.NetworkingHeleprs;

namespace ProtectorNet.ByteTools
{
    public class ByteWriter : IDisposable
    {
        private readonly Stream dataStream;
        private readonly bool autoDispose;
        private readonly IByteLogger logger;
        /// <summary>
        /// Set only during PartitionBy, to tag logged bytes with the current record; null
        /// otherwise.
        /// </summary>
        private string groupName;
        private readonly ByteLoggerConfig _config;

        /// <summary>
        /// Filler byte used by WritePadding and WriteString when no explicit padding byte is
        /// passed.
        /// </summary>
        public byte PaddingCharacter { get; set; } = 0xff;

        private ByteWriter(ByteLoggerConfig config, Stream data, string logName = null, bool autoDispose = true)
        {
            _config = config;
            dataStream = data;
            this.autoDispose = autoDispose;
            logger = new NullByteLogger();
        }

        /// <summary>
        /// Logger errors are swallowed so that the stream still gets flushed. The stream is
        /// disposed only when autoDispose was requested.
        /// </summary>
        public void Dispose()
        {
            try { logger.Finish(); logger.Dispose(); }
            catch { }

            if (dataStream != null) { try { dataStream.Flush(); } finally { if (autoDispose) dataStream.Dispose(); } }
        }
        
        public static void WriteTo(Stream stream, bool autoDispose, Action<ByteWriter> action, string logName = null)
        {
            var writer = new ByteWriter(new ByteLoggerConfig(), stream, logName, autoDispose);
            try { action.Invoke(writer); }
            finally { writer.Dispose(); }
        }

        public long Position => dataStream.Position;

        /// <summary>
        /// These overloads keep only the low 8 bits, so WriteByte(0x1234) writes 0x34.
        /// </summary>
        public ByteWriter WriteByte(uint val, string label = null) => WriteByte((byte)val, label);
        public ByteWriter WriteByte(int val, string label = null) => WriteByte((byte)val, label);
        public ByteWriter WriteByte(UInt64 val, string label = null) => WriteByte((byte)val, label);
        public ByteWriter WriteByte(Int64 val, string label = null) => WriteByte((byte)val, label);
        public ByteWriter WriteByte(Int16 val, string label = null) => WriteByte((byte)val, label);
        public ByteWriter WriteByte(UInt16 val, string label = null) => WriteByte((byte)val, label);
        /// <summary>
        /// Keeps only the low 16 bits of val.
        /// </summary>
        public ByteWriter WriteShort(int val, string label = null) => WriteShort((Int16)val, label);

        public ByteWriter WriteByte(byte val, string label = null)
        {
            logger.LogEntry(label, groupName, (int)dataStream.Position, val);
            dataStream.WriteByte(val);
            return this;
        }

        /// <summary>
        /// A null paddingChar falls back to PaddingCharacter; a numOfChars of zero or less writes
        /// nothing.
        /// </summary>
        public ByteWriter WritePadding(int numOfChars, byte? paddingChar = default, string label = null)
        {
            byte pad = paddingChar != null ? paddingChar.Value : PaddingCharacter;
            for (int i = 0; i < numOfChars; i++)
                WriteByte(pad, label);
            return this;
        }

        /// <summary>
        /// Writes the low byte first, so 0x1234 goes out as 34 12.
        /// </summary>
        public ByteWriter WriteShort(Int16 val, string label = null)
        {
            var bytes = new[]
            {
                (byte)val,
                (byte)(val >> 8)
            };

            WriteBytes(bytes, label);
            return this;
        }

        public ByteWriter WriteUShort(UInt16 val, string label = null)
        {
            var bytes = new[]
            {
                (byte)val,
                (byte)(val >> 8)
            };

            WriteBytes(bytes, label);
            return this;
        }

        public ByteWriter WriteInt(int val, string label = null)
        {
            var bytes = new[]
            {
                (byte)val,
                (byte)(val >> 8),
                (byte)(val >> 16),
                (byte)(val >> 24)
            };

            WriteBytes(bytes, label);
            return this;
        }

        /// <summary>
        /// Writes only the low four bytes of the 64-bit value, least significant first.
        /// </summary>
        public ByteWriter WriteInt(Int64 val, string label = null)
        {
            var bytes = new[]
            {
                (byte)val,
                (byte)(val >> 8),
                (byte)(val >> 16),
                (byte)(val >> 24)
            };

            WriteBytes(bytes, label);
            return this;
        }

        public ByteWriter WriteUInt(UInt32 val, string label = null)
        {
            var bytes = new[]
            {
                (byte)val,
                (byte)(val >> 8),
                (byte)(val >> 16),
                (byte)(val >> 24)
            };

            WriteBytes(bytes, label);
            return this;
        }

        /// <summary>
        /// Writes the four low bytes of the value from IPStringToLong, least significant first.
        /// </summary>
        public ByteWriter WriteIP(string ip, string label = null)
        {
            var ipInt = MacAndIPFormatter.IPStringToLong(ip);

            for (int i = 0; i < 4; i++)
                WriteByte((byte)(ipInt >> (8 * i)), label);

            return this;
        }

        public ByteWriter WriteBytes(byte[] bytes, string label = null)
        {
            foreach (var item in bytes)
                WriteByte(item, label);
            return this;
        }

        /// <summary>
        /// A null ip throws when ToString is called on it.
        /// </summary>
        public ByteWriter WriteIP(IPAddress ip, string label = null)
        {
            return WriteIP(ip.ToString(), label);
        }

        /// <summary>
        /// Packs a date into 24 bits and writes them low byte first: minute/10 in bits 0-2, hour in
        /// bits 3-7, day in bits 8-12, month in bits 13-16 and years since 2000 in bits 17-23. A
        /// null date writes FF FF FF.
        /// </summary>
        public ByteWriter WriteDateTime(DateTime? nullableDate, string tz = null, string label = null)
        {
            int dateTime = 0;
            if (nullableDate == null)
            {
                WriteByte(0xff, label);
                WriteByte(0xff, label);
                WriteByte(0xff, label);
            }
            else
            {
                var localTime = nullableDate.Value;
                // With a zone id, the value is taken as UTC and converted to that zone's local
                // time. A Local-kind value makes ConvertTimeFromUtc throw, and an unknown id makes
                // FindSystemTimeZoneById throw.
                if (!string.IsNullOrEmpty(tz))
                {
                    if (localTime.Kind == DateTimeKind.Unspecified)
                        localTime = DateTime.SpecifyKind(localTime, DateTimeKind.Utc);
                    localTime = TimeZoneInfo.ConvertTimeFromUtc(localTime, TimeZoneInfo.FindSystemTimeZoneById(tz));
                }

                // Years up to and including 2000 leave the year field at 0.
                if (localTime.Year > 2000)
                    dateTime = (byte)(localTime.Year - 2000);
                dateTime <<= 4;
                dateTime |= (byte)localTime.Month;
                dateTime <<= 5;
                dateTime |= (byte)localTime.Day;
                dateTime <<= 5;
                dateTime |= (byte)localTime.Hour;
                dateTime <<= 3;
                // Minutes keep only their tens digit, so 14:38 stores 3. For example, 2023-05-17
                // 14:38 packs to 3060083, which is written as 73 B1 2E.
                dateTime |= (byte)(localTime.Minute / 10);

                WriteByte((byte)dateTime, label);
                WriteByte((byte)(dateTime >> 8), label);
                WriteByte((byte)(dateTime >> 16), label);
            }
            return this;
        }

        /// <summary>
        /// Writes the later of the two start dates. A missing user date falls back to the reader
        /// date, and a missing reader date uses the user date; when both are null it writes FF FF
        /// FF.
        /// </summary>
        public ByteWriter WriteStartsOn(DateTime? readerStartsOn, string tz, DateTime? userStartsOn, string label = null)
        {
            if (userStartsOn != null && readerStartsOn != null && userStartsOn > readerStartsOn || userStartsOn != null && readerStartsOn == null)
                WriteDateTime(userStartsOn, tz, label);
            else
                WriteDateTime(readerStartsOn, tz, label);

            return this;
        }

        /// <summary>
        /// Works like WriteStartsOn but writes the earlier of the two expiry dates.
        /// </summary>
        public ByteWriter WriteExpiresOn(DateTime? readerExpiresOn, string tz, DateTime? userExpiresOn, string label = null)
        {
            if (userExpiresOn != null && readerExpiresOn != null && userExpiresOn < readerExpiresOn || userExpiresOn != null && readerExpiresOn == null)
                WriteDateTime(userExpiresOn, tz, label);
            else
                WriteDateTime(readerExpiresOn, tz, label);
            return this;
        }

        /// <summary>
        /// Writes a fixed-width field. A null string with no width writes nothing, a null string
        /// with a width writes only padding, and a missing width uses the string's length. Longer
        /// strings are cut at maxLen, shorter ones are padded, and each char keeps only its low 8
        /// bits. For example, "AB" with maxLen 4 and default padding writes 41 42 FF FF.
        /// </summary>
        public ByteWriter WriteString(string val, int? maxLen = default, byte? paddingChar = default, string label = null)
        {
            if (val == null && maxLen == null)
                return this;

            if (val == null && maxLen != null)
                return WritePadding(maxLen.Value, paddingChar != null ? paddingChar : PaddingCharacter, label);

            if (maxLen == null)
                maxLen = val.Length;

            for (int i = 0; i < maxLen; i++)
            {
                if (i + 1 > maxLen)
                    break;

                if (i < val.Length)
                    WriteByte((byte)val[i], label);
                else WriteByte(paddingChar != null ? paddingChar.Value : PaddingCharacter, label);
            }

            return this;
        }

        /// <summary>
        /// Writes 1 for true and 0 for false.
        /// </summary>
        public ByteWriter WriteBool(bool val)
        {
            return WriteByte(Convert.ToByte(val));
        }

        /// <summary>
        /// Writes the nibble's packed byte unchanged.
        /// </summary>
        public ByteWriter WriteNibble(Nibble val)
        {
            return WriteByte(val.values);
        }

        public ByteWriter WriteNibble(int low, int high)
        {
            return WriteNibble(new Nibble(low, high));
        }

        /// <summary>
        /// Absolute seek; PartitionBy relies on it to place each record.
        /// </summary>
        public ByteWriter MoveToPos(long pos)
        {
            dataStream.Position = pos;
            return this;
        }

        /// <summary>
        /// Calls action once per item after seeking to startPosition + partitionSize * index, so
        /// each record lands in its own slot whatever the previous action wrote. For example, start
        /// 100, size 16 and currentIndex 0 place items at 100, 116 and 132. A non-zero currentIndex
        /// shifts every slot by that many records.
        /// </summary>
        public ByteWriter PartitionBy<DT>(IEnumerable<DT> data, int partitionSize, Action<DT, int> action, int currentIndex = 0,
            string partitionName = null)
        {
            // Compares item count times record size with the stream length only when the stream
            // already has content. data is enumerated here and again in the loop.
            if (dataStream.Length > 0 && data.Count() * partitionSize > dataStream.Length)
                throw new InvalidOperationException("Partition Data Size Will Exceed Stream Availability");

            var startPosition = dataStream.Position;
            groupName = partitionName;
            var index = currentIndex;
            foreach (var item in data)
            {
                // Each record's log group gets its index appended, for example "Users 2".
                groupName = partitionName != null ? $"{partitionName} {index}" : null;
                MoveToPos(startPosition + (partitionSize * index));
                action.Invoke(item, index);
                index++;
            }
            // Cleared so that bytes written after the partition are logged without a group. The
            // position is left wherever the last action stopped.
            groupName = null;
            return this;
        }
    }
}
