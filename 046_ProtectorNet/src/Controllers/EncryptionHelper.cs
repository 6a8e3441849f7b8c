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
    private const int PACKET_SIZE = 280;
    internal static string E_CP = "REPLACE_WITH_CONTROLLER_PASSPHRASE";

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
        byte[] dstArray = new byte[280];
        int length = packetSize >> 4;
        int num = packetSize;
        dataLength = num;
        if (packetSize < 0 || packetSize > PACKET_SIZE || length * 16 > content.Length)
        {
            packetType = PanelPacketType.NullPacket;
            return dstArray;
        }
        using (var aesManaged = new AesManaged())
        {
            aesManaged.Mode = CipherMode.ECB;
            aesManaged.Key = session.EncryptionKey;
            aesManaged.Padding = PaddingMode.None;
            using ICryptoTransform cryptoTransform = aesManaged.CreateDecryptor();
            for (var index = 0; index < length; ++index)
                cryptoTransform.TransformBlock(content, index * 16, 16, dstArray, index * 16);
            
            if (dstArray[0] != (byte) session.SessionId || dstArray[1] != (byte) (session.SessionId >> 8))
            {
                packetType = PanelPacketType.NullPacket;
                return dstArray;
            }

            if (dstArray[3] > 15)
            {
                packetType = PanelPacketType.NullPacket;
                return dstArray;
            }

            num -= (ushort) (dstArray[3] + 4);
            dataLength = num;
            packetType = (PanelPacketType) dstArray[2];
            return dstArray;
        }
    }

    internal static byte[] EncryptPacket(ServerPacketType packetType, byte[] toEncrypt, ushort sessionNum, byte[] key, out int targetDataLength)
    {
        byte[] dstArray1 = new byte[280];
        int num = 0;
        int index = 0;
        Array.Clear(dstArray1, 0, dstArray1.Length);
        dstArray1[index++] = (byte) sessionNum;
        dstArray1[index++] = (byte) (sessionNum >> 8);
        dstArray1[index++] = (byte) packetType;
        dstArray1[index++] = 0;
        Array.Copy(toEncrypt, 0, dstArray1, index, toEncrypt.Length);
        int num1 = toEncrypt.Length + 4;
        int length = num1 / 16;
        num = num1 % 16;
        if (num > 0)
            ++length;
        targetDataLength = (ushort) (length << 4);
        dstArray1[3] = (byte) (16 - num);
        if (dstArray1[3] == 16)
            dstArray1[3] = 0;
        var dstArray2 = new byte[(int) targetDataLength];
        using (var aesManaged = new AesManaged())
        {
            aesManaged.Mode = CipherMode.ECB;
            aesManaged.Key = key;
            aesManaged.Padding = PaddingMode.None;
            using ICryptoTransform cryptoTransform = aesManaged.CreateEncryptor();
            num = 0;
            while (num < length)
            {
                cryptoTransform.TransformBlock(dstArray1, num * 16, 16, dstArray2, num * 16);
                ++num;
            }
        }

        return dstArray2;
    }
}
