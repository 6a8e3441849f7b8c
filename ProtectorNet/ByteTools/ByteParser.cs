/*
 * Reads packet fields in sequence from an in-memory stream: every Read call consumes bytes at the
 * current position and advances it, so fields must be read in exactly the order and widths they
 * were written, with Skip and MoveTo adjusting the position between reads. Multi-byte integers
 * come back in BitConverter's native byte order, while MAC addresses are assembled most
 * significant byte first. MapTo wraps a buffer or stream in a parser and hands it, together with a
 * target object, to a callback that fills that object.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using ProtectorNet.NetworkingHeleprs;

namespace ProtectorNet.ByteTools
{
    public class ByteParser : IDisposable
    {
        private readonly MemoryStream dataStream;
        /// <summary>
        /// Left false by the byte[] constructor, so Dispose only closes streams that were passed in
        /// with autoDispose true.
        /// </summary>
        private readonly bool autoDispose;
        public long Length => dataStream.Length;
        public long Position => dataStream.Position;

        public ByteParser(byte[] data)
        {
            // MemoryStream wraps the caller's array without copying it, and the stream cannot
            // grow.
            dataStream = new MemoryStream(data);
        }

        public ByteParser(MemoryStream data, bool autoDispose = true)
        {
            dataStream = data;
            this.autoDispose = autoDispose;
        }

        public ByteParser Skip() => MoveAhead(1);
        public ByteParser Skip(int toSkip) => MoveAhead(toSkip);
        public ByteParser MoveTo(int position) => SetPosition(position);
        public byte ReadByte() => (byte)dataStream.ReadByte();

        public byte[] ReadBytes(int len)
        {
            // Zero or negative lengths return an empty array without moving the position.
            if (len <= 0) return Array.Empty<byte>();
            byte[] tmp = new byte[len];
            for (int i = 0; i < len; i++) tmp[i] = (byte)dataStream.ReadByte();
            return tmp;
        }

        /// <summary>
        /// The first byte read becomes the most significant, so bytes 00 1A 2B 3C 4D 5E give
        /// 0x001A2B3C4D5E before MacIntToString formats it.
        /// </summary>
        public string ReadMacAddress()
        {
            int numberOfBytes = 6;
            UInt64 intMAC = 0;
            for (int i = numberOfBytes - 1; i >= 0; i--)
                intMAC |= ((UInt64)ReadByte()) << (8 * i);
            return MacAndIPFormatter.MacIntToString(intMAC);
        }

        /// <summary>
        /// Always consumes exactly stringLength bytes so that later fields stay aligned. Characters
        /// stop at the first zero byte or at end of stream, and each byte becomes the code point of
        /// the same value. Bytes 41 42 00 43 with length 4 give "AB". A 0xFF padding byte is not a
        /// terminator and reads back as U+00FF.
        /// </summary>
        public string ReadString(int stringLength)
        {
            var done = false;
            string strValue = "";

            for (int i = 0; i < stringLength; i++)
            {
                var current = dataStream.ReadByte();
                if (current <= 0) done = true;
                if (!done)
                    strValue += Char.ConvertFromUtf32(current);
            }

            return strValue;
        }

        public short ReadInt16() => BitConverter.ToInt16(ReadBuffer(2), 0);
        public int ReadInt32() => BitConverter.ToInt32(ReadBuffer(4), 0);
        public long ReadInt64() => BitConverter.ToInt64(ReadBuffer(8), 0);
        public UInt16 ReadUInt16() => BitConverter.ToUInt16(ReadBuffer(2), 0);
        public UInt32 ReadUInt32() => BitConverter.ToUInt32(ReadBuffer(4), 0);
        public UInt64 ReadUInt64() => BitConverter.ToUInt64(ReadBuffer(8), 0);

        public IPAddress ReadIPAddress()
        {
            var val = ReadIPAddressAsString();
            return IPAddress.Parse(val);
        }

        /// <summary>
        /// The first byte read is the first octet, so C0 A8 01 0A yields 192.168.1.10.
        /// </summary>
        public string ReadIPAddressAsString()
        {
            var val = new StringBuilder();
            for (int i = 0; i < 4; i++)
            {
                val.Append(ReadByte());
                if (i < 3) val.Append(".");
            }

            return val.ToString();
        }

        public bool ReadBool()
        {
            byte val = this.ReadByte();
            return val > 0 ? true : false;
        }

        /// <summary>
        /// Reads six single bytes: the year as an offset from 2000, then month, day, hour, minute
        /// and second. Out-of-range values make the DateTime constructor throw.
        /// </summary>
        public DateTime ReadLoginDateTime()
        {
            int year = ReadByte() + 2000;
            byte month = ReadByte();
            byte day = ReadByte();
            byte hour = ReadByte();
            byte min = ReadByte();
            byte sec = ReadByte();

            return new DateTime(year, month, day, hour, min, sec, DateTimeKind.Utc);
        }

        /// <summary>
        /// Casts one byte to the enum without checking that the value is a defined member.
        /// </summary>
        public ET ReadEnum<ET>()
        {
            byte val = ReadByte();
            return (ET)Enum.ToObject(typeof(ET), val);
        }

        /// <summary>
        /// Errors raised while disposing are swallowed.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (dataStream != null && autoDispose)
                    dataStream.Dispose();
            }
            catch
            {
            }
        }

        private byte[] ReadBuffer(int numOfBytes)
        {
            var val = new byte[numOfBytes];
            dataStream.Read(val, 0, numOfBytes);
            return val;
        }

        private ByteParser MoveAhead(int toSkip)
        {
            dataStream.Position += toSkip;
            return this;
        }

        private ByteParser SetPosition(int position)
        {
            dataStream.Position = position;
            return this;
        }

        /// <summary>
        /// The parser is never disposed, so the callback must finish all of its reads before it
        /// returns.
        /// </summary>
        public static DT MapTo<DT>(DT dataObject, byte[] byteData, Action<ByteParser, DT> action)
        {
            ByteParser parser = new ByteParser(byteData);
            action.Invoke(parser, dataObject);
            return dataObject;
        }

        /// <summary>
        /// The caller's stream stays open because this parser is never disposed.
        /// </summary>
        public static void MapTo<DT>(DT dataObject, MemoryStream data, Action<ByteParser, DT> action)
        {
            ByteParser parser = new ByteParser(data);
            action.Invoke(parser, dataObject);
        }
    }
}
