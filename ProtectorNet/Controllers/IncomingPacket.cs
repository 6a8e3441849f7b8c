/*
 * Wraps one framed panel packet: an 8-byte header made of the marker 0xA5, a packet type byte, a
 * 4-byte panel id and a 2-byte payload length, followed by the payload. FromBytes walks a receive
 * buffer and cuts it into consecutive packets. ToByte writes one packet back in the same layout.
 * The public constructor builds a packet from a payload slice of a larger array. Both directions
 * use BitConverter, so the multi-byte fields follow the host's byte order.
 */
namespace ProtectorNet.Controllers
{
    using ProtectorNet.Controllers.Gen1.Abstract;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// A wrapper around a packet from the panel
    /// </summary>
    public class IncomingPacket
    {
        /// <summary>
        /// Always 1 when built by the public constructor; FromBytes stores the marker byte it read,
        /// which is 0xA5.
        /// </summary>
        private byte header;

        private uint panelID;

        private PanelPacketType packetType;

        public byte[] payload;

        /// <summary>
        /// Gets the header.
        /// </summary>
        public byte Header { get => header; private set => header = value; }

        /// <summary>
        /// Gets the panel identifier.
        /// </summary>
        public uint PanelId { get => panelID; private set => panelID = value; }

        /// <summary>
        /// Gets the type of the packet.
        /// </summary>
        public PanelPacketType PacketType { get => packetType; private set => packetType = value; }

        /// <summary>
        /// Gets the pay load.
        /// </summary>
        public byte[] PayLoad { get => payload; private set => payload = value; }

        /// <summary>
        /// Initializes a new instance of the <see cref="IncomingPacket"/> class.
        /// </summary>
        /// <param name="panelId">The panel identifier.</param>
        /// <param name="packetContentType">Type of the packet content.</param>
        /// <param name="dataLength">Length of the data.</param>
        /// <param name="dataIndex">Index of the data.</param>
        /// <param name="data">The data.</param>
        public IncomingPacket(uint panelId, PanelPacketType packetContentType, int dataLength, int dataIndex, byte[] data)
        {
            this.header = 1;
            this.panelID = panelId;
            this.PacketType = packetContentType;
            // The payload starts one byte after dataIndex: with dataIndex 7 and dataLength 3 it is
            // bytes 8, 9 and 10; Take returns fewer bytes if data ends sooner.
            this.PayLoad = data.Skip(dataIndex + 1).Take(dataLength).ToArray();
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="IncomingPacket"/> class from being created.
        /// </summary>
        protected IncomingPacket()
        { }

        public byte[] ToByte()
        {
            // The length field is capped at 1040, but the whole payload is still appended below,
            // so a longer payload fails the size check at the end and throws.
            var payLoadLength = this.PayLoad.Length > 1040 ? 1040 : this.PayLoad.Length;
            // Convert your object into an array of byte
            var result = new List<byte>();

            // Start marker that FromBytes requires at the beginning of every packet.
            result.Add(0xA5);
            result.Add((byte)this.PacketType);
            var panelId = BitConverter.GetBytes(this.PanelId);
            if (panelId.Length < 4)
            {
                var res = panelId.ToList();
                for (var i = 1; i < 4 - panelId.Length; i++)
                {
                    res.Insert(0, 0);
                }
                panelId = res.ToArray();
            }
            else if (panelId.Length > 4)
            {
                throw new InvalidOperationException($"Panel Id is allocated 4 bytes but currently occupies { panelId.Length } bytes");
            }

            result.AddRange(panelId);
            var payLoadSize = BitConverter.GetBytes((ushort)payLoadLength);
            if (payLoadSize.Length < 2)
            {
                var res = payLoadSize.ToList();
                for (var i = 1; i < 2 - payLoadSize.Length; i++)
                {
                    res.Insert(0, 0);
                }
                payLoadSize = res.ToArray();
            }
            else if (payLoadSize.Length > 2)
            {
                throw new InvalidOperationException($"Payload Size is allocated 2 bytes but currently occupies { payLoadSize.Length } bytes");
            }

            result.AddRange(payLoadSize);
            result.AddRange(this.PayLoad);
            // The header takes 8 bytes, so a 3-byte payload gives an 11-byte packet.
            var expectedPacketSize = 8 + payLoadLength;
            if (result.Count != expectedPacketSize)
            {
                throw new InvalidOperationException($"Expected packet size was {expectedPacketSize} bytes but actual packet size was {result.Count} bytes");
            }

            return result.ToArray();
        }

        /// <summary>
        /// Parses packets back to back from buffer[startIndex] up to startIndex + dataLength. It
        /// stops and returns what it has parsed so far, with invalidReason set to PacketTooBig_Error,
        /// when fewer than 8 bytes remain, when the marker is not 0xA5, or when the payload is
        /// shorter than its length field. Otherwise invalidReason ends as Null_Error. Keys are new
        /// instances compared by reference, so entries never collide, and each value is the Null_Error
        /// code current when it was added.
        /// </summary>
        public static Dictionary<IncomingPacket, PacketErrorCode> FromBytes(byte[] buffer, int startIndex, int dataLength, out PacketErrorCode invalidReason)
        {
            var packets = new Dictionary<IncomingPacket, PacketErrorCode>();
            bool foundAllocations = false;
            invalidReason = PacketErrorCode.Null_Error;
            var count = startIndex;
            while (!foundAllocations && count < (startIndex + dataLength))
            {
                var remains = (startIndex + dataLength) - count;
                if (remains < 8)
                {
                    invalidReason = PacketErrorCode.PacketTooBig_Error;
                    return packets;
                }

                invalidReason = PacketErrorCode.Null_Error;
                var header = buffer.Skip(count).Take(8).ToArray();
                var h = header[0];
                if (h != 0xA5)
                {
                    invalidReason = PacketErrorCode.PacketTooBig_Error;
                    invalidReason = PacketErrorCode.PacketTooBig_Error;
                    return packets;
                }

                // Get Type
                var pt = (PanelPacketType)header.Skip(1).Take(1).First();

                // Get ID
                var id = (uint)BitConverter.ToInt32(header.Skip(2).Take(4).ToArray(), 0);

                // Get Size
                var sizeBytes = header.Skip(6).Take(2).ToArray();
                // Read as unsigned, so lengths up to 65535 parse, although ToByte writes at most
                // 1040.
                var payloadSize = BitConverter.ToUInt16(sizeBytes, 0);

                // Get Data
                var data = buffer.Skip(count + 8).Take(Math.Min(payloadSize, remains - 8)).ToArray();

                if (data.Length != payloadSize)
                {
                    invalidReason = PacketErrorCode.PacketTooBig_Error;
                    return packets;
                }

                packets.Add(new IncomingPacket() { Header = h, PayLoad = data, PacketType = pt, PanelId = id }, invalidReason);

                // With dataLength 19 holding a packet with a 3-byte payload and one with none, the
                // first pass consumes 11 bytes and leaves exactly 8 for the second; after that
                // count reaches the end and the loop stops.
                count += 8 + payloadSize;
                if (!(count < (startIndex + dataLength)))
                {
                    foundAllocations = true;
                }
            }

            return packets;
        }
    }
}
