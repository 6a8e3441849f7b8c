/*
 * Declares credential conversions: hex and text to and from bytes, and byte and password
 * encryption with a caller-given key. It also covers encoding a site code and card number for a
 * card type, and parsing a bit string back into two numbers.
 */
using System;
using ProtectorNet.CommonActors;
using System.Security.Cryptography;

namespace ProtectorNet.Lockset.Schlage.Common
{
    public interface ICredentialConverter
    {
        byte[] HexStringToByteArray(string hex);
        string ByteArrayToHexString(byte[] ba);
        byte[] StringToByteArray(string input);
        string ByteArrayToString(byte[] input);
        byte[] Encrypt(byte[] input, byte[] key);
        byte[] Decrypt(byte[] input, byte[] key);
        string EncryptPassword(string input, string key);
        string DecryptPassword(string input, string key);
        string EncryptCredential(int SiteCode, long CardNumber, CardType cardType);
        Tuple<uint, int> ConvertCredentialString(string bitString, CardType cardType);
    }
}
