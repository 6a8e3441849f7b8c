/*
 * Encrypts and decrypts panel packets with AES in ECB mode without padding, and produces a
 * randomised 32-bit value that carries a session number. Each plain packet starts with a 4-byte
 * header: the session number low byte first, the packet type, and a pad count. The payload follows
 * the header, and zero bytes fill it out to whole 16-byte blocks. EncryptPacket builds that
 * header, and DecryptPacket checks it against the session's id before it reports a type and data
 * length.
 */
#nullable enable
using System.Security.Cryptography;

namespace ProtectorNet.Controllers;

public class DecryptionFailedException : Exception
{
    public DecryptionFailedException(string message) : base(message)
    {
    }

    public DecryptionFailedException()
    {
    }
}
public static class EncryptionHelper
{
    private static readonly Random myRandom = new();
    /// <summary>
    /// Both directions work in a zeroed buffer of this size, so a payload longer than 276 bytes
    /// makes the copy in EncryptPacket throw.
    /// </summary>
    private const int PACKET_SIZE = 280;
    internal static string E_CP = "REPLACE_WITH_CONTROLLER_PASSPHRASE";

    /// <summary>
    /// A masked random draw gets the high byte of sessionNum shifted left 14 bits and the low byte
    /// shifted left 5 bits ORed in, then is XORed with a fixed constant, so one session number
    /// gives different values per call.
    /// </summary>
    internal static uint CipherSessionNumber(ushort sessionNum)
    {
        uint num = (uint) myRandom.Next();
        num &= 3225411615U;
        uint num2 = sessionNum;
        num2 &= 65280U;
        num2 <<= 14;
        num |= num2;
        num2 = sessionNum;
        num2 &= 255U;
        num2 <<= 5;
        num |= num2;
        num ^= 3669593U;
        return num;
    }

    internal static byte[] DecryptPacket(IGen1PanelSession session, int packetSize, byte[] content, out PanelPacketType packetType, out int dataLength)
    {
        byte[] decrypted = new byte[PACKET_SIZE];
        // Only whole 16-byte blocks are decrypted: packetSize 40 gives 2 blocks, or 32 bytes.
        int length = packetSize >> 4;
        int payloadLength = packetSize;
        dataLength = payloadLength;
        // Rejected sizes return the zeroed buffer as a NullPacket, with dataLength left at
        // packetSize.
        if (packetSize < 0 || packetSize > PACKET_SIZE || length * 16 > content.Length)
        {
            packetType = PanelPacketType.NullPacket;
            return decrypted;
        }
        using (var aesManaged = new AesManaged())
        {
            aesManaged.Mode = CipherMode.ECB;
            aesManaged.Key = session.EncryptionKey;
            aesManaged.Padding = PaddingMode.None;
            using ICryptoTransform cryptoTransform = aesManaged.CreateDecryptor();
            for (var index = 0; index < length; ++index)
                cryptoTransform.TransformBlock(content, index * 16, 16, decrypted, index * 16);
            
            // A session id that does not match the one in bytes 0 and 1 yields a NullPacket.
            if (decrypted[0] != (byte) session.SessionId || decrypted[1] != (byte) (session.SessionId >> 8))
            {
                packetType = PanelPacketType.NullPacket;
                return decrypted;
            }

            // Byte 3 is the pad count, which padding keeps below 16.
            if (decrypted[3] > 15)
            {
                packetType = PanelPacketType.NullPacket;
                return decrypted;
            }

            // Removes the header and padding: packetSize 32 with pad 6 gives dataLength 22, and
            // the payload starts at offset 4 of the returned buffer.
            payloadLength -= (ushort) (decrypted[3] + 4);
            dataLength = payloadLength;
            packetType = (PanelPacketType) decrypted[2];
            return decrypted;
        }
    }

    internal static byte[] EncryptPacket(ServerPacketType packetType, byte[] toEncrypt, ushort sessionNum, byte[] key, out int targetDataLength)
    {
        byte[] plainPacket = new byte[PACKET_SIZE];
        int num = 0;
        int index = 0;
        Array.Clear(plainPacket, 0, plainPacket.Length);
        plainPacket[index++] = (byte) sessionNum;
        plainPacket[index++] = (byte) (sessionNum >> 8);
        plainPacket[index++] = (byte) packetType;
        plainPacket[index++] = 0;
        Array.Copy(toEncrypt, 0, plainPacket, index, toEncrypt.Length);
        // The block count rounds up: 10 data bytes make 14 bytes, one block, pad 2 and
        // targetDataLength 16; 28 bytes make exactly 32, two blocks and pad 0.
        int headerAndDataLength = toEncrypt.Length + 4;
        int length = headerAndDataLength / 16;
        num = headerAndDataLength % 16;
        if (num > 0)
            ++length;
        targetDataLength = (ushort) (length << 4);
        plainPacket[3] = (byte) (16 - num);
        if (plainPacket[3] == 16)
            plainPacket[3] = 0;
        var encrypted = new byte[targetDataLength];
        using (var aesManaged = new AesManaged())
        {
            aesManaged.Mode = CipherMode.ECB;
            aesManaged.Key = key;
            aesManaged.Padding = PaddingMode.None;
            using ICryptoTransform cryptoTransform = aesManaged.CreateEncryptor();
            num = 0;
            while (num < length)
            {
                cryptoTransform.TransformBlock(plainPacket, num * 16, 16, encrypted, num * 16);
                ++num;
            }
        }

        return encrypted;
    }
}
