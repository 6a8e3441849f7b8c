/*
 * Parses one panel packet from a receive buffer: an 8-byte header holding a marker byte, the
 * packet type, the panel id and a signed 16-bit body length, followed by the body. For new-format
 * sessions, every packet except login and prelogin starts its body with a packet id. Encrypted
 * packets are decrypted with the session key to recover the real type, packet id and content. The
 * caller learns how many bytes were consumed and whether more remain in the buffer.
 */
using ProtectorNet.ByteTools;
using System.Diagnostics.CodeAnalysis;

namespace ProtectorNet.Controllers
{
    public class PanelHeader : IPanelHeader
    {
        private const byte EXPECTED_HEADER = 0xA5;
        /// <summary>
        /// Instances are only created through FromBytes.
        /// </summary>
        private PanelHeader()
        {

        }

        public PanelPacketType PacketType { get; set; }
        public uint PanelId { get; set; }
        public byte HeaderByte { get; set; }
        public byte[] Content { get; set; }
        public bool IsEncrypted { get; set; }
        public byte? PacketId { get; set; }

        /// <summary>
        /// Returns false with a null header and zero bytes consumed when the buffer holds less than
        /// a full packet. It also returns false, with a header set, when the packet exactly fills
        /// the buffer. True means a full packet was parsed and more bytes follow, and malformed
        /// headers throw.
        /// </summary>
        public static bool FromBytes(PanelSession session, byte[] data, int offset, int bytesRemaining, [NotNullWhen(true)] out PanelHeader? header, out int bytesProcessed)
        {
            if (bytesRemaining < 8 || data == null)
            {
                bytesProcessed = 0;
                header = null;
                return false;
            }

            PanelHeader hdr = new PanelHeader();
            int length = 0;

            using (var mem = new MemoryStream(data, offset, bytesRemaining))
            using (var parser = new ByteParser(mem, true))
            {
                hdr.HeaderByte = parser.ReadByte();

                if (hdr.HeaderByte != EXPECTED_HEADER)
                    throw new InvalidOperationException($"Invalid Header Received From Panel {session.MacAddress}. {hdr.HeaderByte}");

                hdr.PacketType = parser.ReadEnum<PanelPacketType>();

                if (hdr.PacketType == PanelPacketType.Encryped2)
                    hdr.IsEncrypted = true;

                hdr.PanelId = parser.ReadUInt32();
                // The length counts only the body after the 8 header bytes; a negative value means
                // the top bit was set, and it is rejected.
                length = parser.ReadInt16();

                if (length < 0)
                    throw new InvalidOperationException($"Invalid Packet Length Received From Panel {session.MacAddress}. {length}");

                bytesProcessed = 8;

                // Example: with bytesRemaining 20 and length 15, only 12 body bytes are present,
                // so the packet is incomplete and nothing is consumed.
                if (bytesRemaining - 8 < length)
                {
                    bytesProcessed = 0;
                    header = null;
                    return false;
                }

                if (session.IsNewFormat && hdr.PacketType != PanelPacketType.Login && hdr.PacketType != PanelPacketType.Prelogin)
                {
                    // At least one body byte is required because the packet id occupies it.
                    if (length < 1)
                        throw new InvalidOperationException($"Invalid Packet Length Received From Panel {session.MacAddress}. {length}");

                    if (hdr.IsEncrypted)
                    {
                        if (session.EncryptionKey == null || session.EncryptionKey.Length == 0)
                            throw new DecryptionFailedException($"Failed to decrypt packet from panel {session.MacAddress}. No decryption key is set");

                        var dec = EncryptionHelper.DecryptPacket(session, length, parser.ReadBytes(length), out PanelPacketType packetType, out int decryptedLength);
                        if (packetType == PanelPacketType.NullPacket)
                            throw new DecryptionFailedException("Failed to decrypt packet from panel " + session.MacAddress);

                        using var m = new ByteParser(dec);
                        // The first four bytes of the decrypted buffer are skipped before the
                        // packet id is read.
                        m.MoveTo(4);
                        hdr.PacketId = m.ReadByte();
                        hdr.PacketType = packetType;
                        hdr.Content = m.ReadBytes(decryptedLength - 1);
                        // Consumption uses the encrypted length from the header, not
                        // decryptedLength, because the encrypted bytes are what occupied the
                        // receive buffer.
                        bytesProcessed += (1 + (length - 1));
                    }
                    else
                    {
                        hdr.PacketId = parser.ReadByte();
                        hdr.Content = parser.ReadBytes(length - 1);
                        bytesProcessed += length;
                    }
                }
                else
                {
                    hdr.Content = parser.ReadBytes(length);
                    bytesProcessed += length;
                }

                header = hdr;
                // Example: a 30-byte buffer holding a packet with length 22 is consumed exactly,
                // so this returns false even though header is set.
                return (bytesRemaining - bytesProcessed) > 0;
            }
        }

    }
}
