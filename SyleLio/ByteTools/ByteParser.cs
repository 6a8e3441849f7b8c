/*
 * Reads values in sequence from a MemoryStream, advancing its position on every read. Fixed-width
 * integers go through BitConverter in the machine's byte order. Single bytes become flags, enums,
 * IP and MAC addresses, and a packed timestamp. Strings have a fixed width. MapTo builds a parser
 * over the data, hands it to a caller's action that reads fields into an object, and leaves the
 * stream where the action stopped.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using ProtectorNet.NetworkingHeleprs;

namespace ProtectorNet.ByteTools
{
    public class ByteParser : IDisposable
    {

        private readonly MemoryStream dataStream;
        private readonly bool autoDispose;
        public long Length => dataStream.Length;
        public long Position => dataStream.Position;

        #region Constructor
        /// <summary>
        /// This constructor leaves autoDispose false, so Dispose does not dispose the stream
        /// created here.
        /// </summary>
        public ByteParser(byte[] data)
        {
            dataStream = new MemoryStream(data);
        }

        /// <summary>
        /// With autoDispose true, the parser owns the caller's stream and disposes it in Dispose.
        /// </summary>
        public ByteParser(MemoryStream data, bool autoDispose = true)
        {
            dataStream = data;
            this.autoDispose = autoDispose;
        }

        #endregion
        #region "Position"
        public ByteParser Skip()
        {
            return MoveAhead(1);
        }

        public ByteParser Skip(int toSkip)
        {
            return MoveAhead(toSkip);
        }

        public ByteParser MoveTo(int position)
        {
            return SetPosition(position);
        }
        #endregion
        #region "Read"

        public byte ReadByte()
        {
            return (byte)dataStream.ReadByte();
        }

        public byte[] ReadBytes(int len)
        {
            // A zero or negative length reads nothing and returns an empty array.
            if (!(len > 0))
                return Array.Empty<byte>();

            var bytes = new byte[len];

            for (var i = 0; i < len; i++)
                bytes[i] = (byte)dataStream.ReadByte();

            return bytes;
        }

        public string ReadMacAddress()
        {
            int numOfBytes = 6;
            ulong res = 0;
            // The first byte read fills the most significant of the six byte positions, so the
            // bytes form a big-endian 48-bit value.
            for(int i = numOfBytes -1; i >= 0; i--)
            {
                res = res | ((ulong)ReadByte() << (8 * i));
            }
            return MacAndIPFormatter.MacIntToString(res);
        }
        /// <summary>
        /// Always consumes exactly stringLength bytes, so the next field starts at a fixed offset.
        /// Appending stops at the first byte that is zero or at end of stream (-1). For example,
        /// bytes 'A','B',0,'C' with length 4 give "AB" and advance the position by 4. Each byte
        /// maps to the code point of the same value, so multibyte UTF-8 sequences are not decoded.
        /// </summary>
        public string ReadString(int stringLength)
        {
            bool donewithname = false;
            var name = "";
            for (int i = 0; i < stringLength; i++)
            {
                var iname = dataStream.ReadByte();
                if (iname <= 0)
                    donewithname = true;
                if (!donewithname)
                    name += char.ConvertFromUtf32(iname);
            }
            return name;
        }
        public short ReadInt16()
        {
            // The same pattern applies to every fixed-width read below: it reads the exact byte
            // count into a buffer, and BitConverter interprets that buffer in the machine's byte
            // order.
            return BitConverter.ToInt16(ReadBuffer(2), 0);
        }

        public int ReadInt32()
        {
            return BitConverter.ToInt32(ReadBuffer(4), 0);
        }

        public long ReadInt64()
        {
            return BitConverter.ToInt64(ReadBuffer(8), 0);
        }

        public ushort ReadUInt16()
        {
            return BitConverter.ToUInt16(ReadBuffer(2), 0);
        }

        public uint ReadUInt32()
        {
            return BitConverter.ToUInt32(ReadBuffer(4), 0);
        }

        public ulong ReadUInt64()
        {
            return BitConverter.ToUInt64(ReadBuffer(8), 0);
        }

        public IPAddress ReadIPAddress()
        {
            var strIP = ReadIPAddressAsString();
            return IPAddress.Parse(strIP);
        }

        public string ReadIPAddressAsString()
        {
            StringBuilder ipAddress = new StringBuilder();
            for (int i = 0; i < 4; i++)
            {
                ipAddress.Append(ReadByte());
                if (i < 3)
                    ipAddress.Append(".");
            }
            return ipAddress.ToString();
        }

        public bool ReadBool()
        {
            var x = ReadByte();
            return x > 0;
        }

        public DateTime ReadLoginDateTime()
        {
            // The year byte is an offset from 2000, which covers 2000 to 2255. A month, day or
            // time byte out of range makes the DateTime constructor throw
            // ArgumentOutOfRangeException.
            var year = ReadByte() + 2000;
            var month = ReadByte();
            var day = ReadByte();
            var hour = ReadByte();
            var minute = ReadByte();
            var second = ReadByte();
            return new DateTime(year, month, day, hour, minute, second, DateTimeKind.Utc);
        }

        public ET ReadEnum<ET>()
        {
            var x = ReadByte();
            // The byte is converted without checking that ET defines that value.
            return (ET)Enum.ToObject(typeof(ET), x);
        }

        #endregion
        #region Cleanup
        public void Dispose()
        {
            try
            {
                // Errors from disposing are swallowed so that Dispose never throws.
                if (dataStream != null && autoDispose) dataStream.Dispose();
            }
            catch
            {

            }
        }
        #endregion
        #region Private Helpers

        byte[] ReadBuffer(int numOfBytes)
        {
            var buffer = new byte[numOfBytes];
            dataStream.Read(buffer, 0, numOfBytes);
            return buffer;
        }

        ByteParser MoveAhead(int toSkip)
        {
            dataStream.Position = dataStream.Position += toSkip;
            return this;
        }

        ByteParser SetPosition(int position)
        {
            dataStream.Position = position;
            return this;
        }
        #endregion
        #region Static

        /// <summary>
        /// Runs the action on a parser over a new stream of byteData and returns the same object
        /// the action filled.
        /// </summary>
        public static DT MapTo<DT>(DT dataObject, byte[] byteData, Action<ByteParser, DT> action) 
        {
            var byteParser = new ByteParser(byteData);
            action(byteParser, dataObject);
            return dataObject;
        }

        public static void MapTo<DT>(DT dataObject, MemoryStream data, Action<ByteParser, DT> action)
        {
            // This parser gets autoDispose true but is not disposed here, so the caller's stream
            // stays open. Its position ends wherever the action stopped reading.
            var byteParser = new ByteParser(data);
            action(byteParser, dataObject);
        }

        #endregion
    }
}
