/*
 * Declares conversions between hex strings, text and bytes, symmetric encrypt and decrypt calls
 * that take a key, and the mapping of card data to and from an encoded credential string.
 */
using ProtectorNet.CommonActors;
using System;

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

        /// <summary>
        /// Takes the card number as a long, which is wide enough for any uint CardNumber held in
        /// CredentialInfo.
        /// </summary>
        string EncryptCredential(int SiteCode, long CardNumber, CardType cardType);

        Tuple<uint, int> ConvertCredentialString(string bitString, CardType cardType);

        string ConvertBinaryStringToHex(string binary);

        string DecryptString(string input, string key);
        string EncryptString(string input, string key);
    }
}
