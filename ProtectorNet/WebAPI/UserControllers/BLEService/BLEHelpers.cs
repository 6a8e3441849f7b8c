/*
 * Builds the parts of a Wavelynx BLE mobile credential. A random 16-hex-character id names the
 * phone. A site code and card number are packed into a 56- or 36-bit big-endian bit stream.
 * DiversifyKey derives 16-byte per-device keys from a master key and a credential key with an
 * AES-CMAC-style computation. GenerateAccessCredentialPayload frames the bit stream with the
 * device id, pads it and encrypts it under the credential-derived key. Every AES step of that path
 * goes through EncryptCBC, which uses the shared static IV field.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Server;
using ProtectorNet.BiDirectionalLink;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.VisitManagement;
using ProtectorNet.WebServices;
using System;
using System.Collections.Generic;
using System.Linq;
using ProtectorNet.Lang;
using ProtectorNet.Notifications;
using ProtectorNet.Cameras.Abstract.Recording;
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Cameras;
using ProtectorNet.Cameras.Recording;
using ProtectorNet.Cameras.Common;
using ProtectorNet.Health;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.AdminActivity;
using ProtectorNet.Cameras.Abstract;
using System.Security.Cryptography;
using System.Runtime.InteropServices.JavaScript;
using System.Reflection.PortableExecutable;

namespace ProtectorNet.WebAPI.UserControllers.BLEService

{
    public static class BLEHelpers
    {

        #region Generate BLE DeviceId

        /// <summary>
        /// Generate 16 character long hex for BLE DeviceId
        /// </summary>
        /// <returns></returns>
        public static string GenerateBLEDeviceId()
        {
            byte[] bytes = RandomNumberGenerator.GetBytes(8); // 8 bytes = 16 characters
            // Convert.ToHexString writes uppercase digits, so the result is always 16 characters
            // from 0-9 and A-F. Any code comparing it must use the same case.
            return Convert.ToHexString(bytes); //return the string
        }
        #endregion Generate BLE DeviceId

        /// <summary>
        /// EncryptCBC uses this array as the IV on every call. Because it is a public static array,
        /// changing its bytes changes every later encryption and every derived key.
        /// </summary>
        public static byte[] IV = new byte[16];

        #region  Generate General credential in BitStream form WaveLynx 

        /// <summary>
        /// In Wavelynx, we need to pack three elements for credential numbers.
        /// First is BitStream which represent the real card format
        /// I.E Site Code, Card Number, BYTE Array Stream we have to store on Credential. Total Bits Values in byte  
        /// Total bit amount you need to send also includes the 4 bit, I.E Total 56 bit will be packaged in 60 bits. 
        /// Wavelynx Side it will remove the 4 bit from left side 
        /// </summary>
        /// <returns></returns>
        public static BitStream GenerateCredentialToBitStream(long SiteCode, long CardNumber, string CardType = "w-56")
        {
            // The match is exact and case-sensitive. Only "w-36" selects the 36-bit layout; any
            // other value, including null, gets the 56-bit one.
            if (CardType == "w-36")
            {
                return Generate36BitCredentialToBitStream(SiteCode, CardNumber);
            }
            else
            {
                return Generate56CredentialToBitStream(SiteCode, CardNumber);
            }
        }

        public static BitStream Generate56CredentialToBitStream(long SiteCode, long CardNumber)
        {
            // Site codes are limited to 16 bits (0 to 65535) and card numbers to 31 bits.
            // Out-of-range input returns an empty BitStream with Bits 0 and no data instead of
            // throwing.
            if (SiteCode > 65535 || SiteCode < 0)
                return new BitStream();

            if (CardNumber > 2147483647 || CardNumber < 0)
                return new BitStream();

            // Bit 0 stays clear, the card number starts at bit 1 and the site code at bit 32.
            // Example: site 1 and card 5 give 0x10000000A, which the array below writes as 00 00
            // 01 00 00 00 0A.
            long tempCardNumb = CardNumber << 1; // Shift 1 bit
            long tempSitCode = SiteCode << 32; // Shift 32 bit
            long bitVal = tempSitCode | tempCardNumb; // Add the bits

            // Convert the bitstream to 7 byte array
            byte[] res = new byte[7]
            {
                (byte) ((bitVal >> 48) & 0xff),
                (byte) ((bitVal >> 40) & 0xff),
                (byte) ((bitVal >> 32)& 0xff),
                (byte) ((bitVal >> 24)& 0xff),
                (byte) ((bitVal >> 16) & 0xff),
                (byte) ((bitVal >> 8) & 0xff),
                (byte) ((bitVal) & 0xff),
            };

            // Bits is later written as the first content byte of the payload: 0x38 for this
            // layout.
            return new BitStream(SiteCode, CardNumber, res, 56);
        }

        public static BitStream Generate36BitCredentialToBitStream(long SiteCode, long CardNumber)
        {
            // Site codes are limited to 5 bits (0 to 31) and card numbers to 26 bits. Out-of-range
            // input returns an empty BitStream.
            if (SiteCode > 0x1F || SiteCode < 0)
                return new BitStream();

            if (CardNumber > 0x3ffffff || CardNumber < 0)
                return new BitStream();

            // Example: site 1 and card 1 give 0x8000000 | 0x2 = 0x8000002 before the parity bits
            // are set.
            long tempCardNumb = CardNumber << 1; // Shift 1 bit
            long tempSitCode = SiteCode << 27; // Shift 27 bit
            long bitVal = tempSitCode | tempCardNumb; // Add the bits

            //Calculate Parity 
            if (CalculateParity(bitVal, 0x003ffff, 36) != "E")
            {
                // Bit 0 is always clear after the shift, so setting it flips the set-bit count of
                // the low 18 bits (mask 0x3FFFF) to even. In the example only bit 1 is set there,
                // so the count is odd and the value becomes 0x8000003.
                bitVal |= 0x01; // Add a one to make even parity
            }

            if (CalculateParity(bitVal, 0xffffc0000, 36) != "O")
            {
                // Bit 35 lies above any value the shifts can produce, so setting it flips the
                // count of bits 18 to 35 to odd. In the example bit 27 alone already makes that
                // count odd, so 0x8000003 is kept and packs as 00 08 00 00 03.
                bitVal |= 0x800000000; // Add a one to make odd parity
            }

            // Convert the bitstream to 5 byte array
            byte[] res = new byte[5]
            {

                (byte) ((bitVal >> 32) & 0xff),
                (byte) ((bitVal >> 24)& 0xff),
                (byte) ((bitVal >> 16) & 0xff),
                (byte) ((bitVal >> 8) & 0xff),
                (byte) ((bitVal) & 0xff),
            };

            // Bits 36 becomes 0x24 as the first content byte of the payload.
            return new BitStream(SiteCode, CardNumber, res, 36);
        }

        #endregion  Generate General credential in BitStream form WaveLynx 

        #region Diversify Key
        /// <summary>
        /// AES CMAC (OMAC1) — NIST SP 800-38B
        /// Used in HID and SEOS. These protocols only use OMAC1 + 1 byte (0x01) as prefix tag')
        /// 
        /// K1 is the subkey used for diversification.
        /// </summary>
        public static byte[] DiversifyKey(byte[] key, byte[] deviceId)
        {
            // This 16-byte block is encrypted as a single CBC block under the shared IV, and the
            // result seeds the subkeys. The key must be 16, 24 or 32 bytes, or Aes rejects it.
            byte[] data = new byte[16]; // zeros
            byte[] cipherText = EncryptCBC(data, key);

            // Calculate Subkeys
            byte[] L = BytesShiftLeft(cipherText);
            // Each doubling shifts the 128-bit block left by one bit. When the bit pushed out was
            // set, it XORs 0x87 into the last byte, the reduction step of CMAC subkey generation.
            // The code applies two doublings, and the second result is what it names K1.
            if ((cipherText[0] & 0x80) > 0)
            {
                L[L.Length - 1] ^= 0x87;
            }
            byte[] K1 = BytesShiftLeft(L);
            if ((L[0] & 0x80) > 0)
                K1[K1.Length - 1] ^= 0x87;

            // Generate data2Mac AES-CMAC ATTRIBUTION :diversified_key(data2Mac, key) 
            byte[] paddingBytes = new byte[] { 0x80, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            // The MAC input is 0x01, then the device id, then 0x80 and six zero bytes, then K1 as
            // a separate block.
            List<byte> byteData2Mac = new List<byte>() { 0x01 };
            byteData2Mac.AddRange(deviceId);
            byteData2Mac.AddRange(paddingBytes);
            // With an 8-byte device id the buffer is 16 + 16 = 32 bytes. Any other id length gives
            // a size that is not a multiple of 16, and EncryptCBC then throws. The result is the
            // last 16 bytes of the CBC output, which is its final block.
            byteData2Mac.AddRange(K1);

            //Recalculate Message Authentication Code (MAC)
            byte[] CMAC = EncryptCBC(byteData2Mac.ToArray(), key);

            //Return minimum length of bytes since its only 16 bytes why bother.
            return CMAC.TakeLast(16).ToArray();

        }

        /// <summary>
        /// Encrypts the given bytes under a newly generated 128-bit key and IV, using CBC with
        /// PKCS7 padding. Output is the input length rounded up to the next multiple of 16, with a
        /// full extra block when the input is already aligned: 16 bytes in gives 32 out.
        /// </summary>
        public static byte[] EncryptKeyToAES128(byte[] masterKey)
        {
            var generateAKey = GenerateAES128Key();
            var generateIV = GenerateIV();

            using var aesAlgo = Aes.Create();
            aesAlgo.KeySize = 128;
            aesAlgo.Key = generateAKey;
            aesAlgo.IV = generateIV;
            aesAlgo.Mode = CipherMode.CBC;
            aesAlgo.Padding = PaddingMode.PKCS7;
            using var encryptor = aesAlgo.CreateEncryptor();

            return encryptor.TransformFinalBlock(masterKey, 0, masterKey.Length);
        }

        /// <summary>
        /// Aes.Create with KeySize 128 gives a 16-byte random key here. GenerateIV below likewise
        /// gives a 16-byte IV, one AES block.
        /// </summary>
        public static byte[] GenerateAES128Key()
        {
            using var aesAlgo = Aes.Create();
            aesAlgo.KeySize = 128;
            aesAlgo.GenerateKey();
            return aesAlgo.Key;
        }

        public static byte[] GenerateIV()
        {
            using var aesAlgo = Aes.Create();
            aesAlgo.KeySize = 128;
            aesAlgo.GenerateIV();
            return aesAlgo.IV;
        }

        /// Shift all the bytes one left.
        public static byte[] BytesShiftLeft(byte[] k0)
        {
            // Treats the array as one big-endian number. Each byte moves left one bit and takes
            // the top bit of the next byte, and the top bit of the first byte is dropped. Example:
            // { 0x80, 0x81 } becomes { 0x01, 0x02 }.
            byte[] ret = new byte[k0.Length];
            for (int i = 0; i < k0.Length; i++)
            {
                ret[i] = (byte)((k0[i] << 1) & 0xff);
                if (i < k0.Length - 1 && ((k0[i + 1] & 0x80) > 0))
                {
                    ret[i] |= 0x01;
                }
            }
            return ret;
        }

        /// <summary>
        /// Padding is off, so the input must be a whole number of 16-byte blocks or
        /// TransformFinalBlock throws. The output has the same length as the input.
        /// </summary>
        public static byte[] EncryptCBC(byte[] plainText, byte[] key)
        {
            using var aesAlgo = Aes.Create();
            aesAlgo.Key = key;
            aesAlgo.IV = IV;
            aesAlgo.Mode = CipherMode.CBC;
            aesAlgo.Padding = PaddingMode.None;

            using var encryptor = aesAlgo.CreateEncryptor();
            return encryptor.TransformFinalBlock(plainText, 0, plainText.Length);
        }
        #endregion Diversify Key


        #region Serialize and Package Credential and Diversified Key
        /// <summary>
        /// Derives two per-device keys. The master-derived key is returned as DiversifiedKey; the
        /// credential-derived key is used only to encrypt the payload. Message is set only on the
        /// size-check failure, which returns 1-byte placeholder arrays.
        /// </summary>
        public static AccessPayload GenerateAccessCredentialPayload(BitStream bitStream, byte[] byteDeviceId, byte[] masterKey, byte[] credentialKey)
        {
            byte[] diversifiedKey = DiversifyKey(masterKey, byteDeviceId);
            byte[] credentialDiversifiedKey = DiversifyKey(credentialKey, byteDeviceId);

            // Check sizes
            if (diversifiedKey.Length != 16 || credentialDiversifiedKey.Length != 16)
            {
                return new AccessPayload
                {
                    Message = "Failed to generate diversified key",
                    DiversifiedKey = new byte[1],
                    CredentialPayload = new byte[1]
                };
            }

            // Credential contents
            byte[] contents = new byte[] { (byte)(bitStream.Bits & 0xFF) }.Concat(bitStream.Data).ToArray();

            // Token - required token, 32 byte long
            byte[] bytesRequiredToken = new byte[32];

            //Credential Payload Object 
            CredentialPayload CP = new CredentialPayload
            {
                AccessId = new byte[] { 0x00, 0x01 },
                DeviceId = byteDeviceId,
                Token = bytesRequiredToken,
                Contents = contents
            };

            // Pack credential (credentialDiversifiedKey CredentialKey)
            byte[] encryptedCredentialPayload = PackBytes(CP, credentialDiversifiedKey);

            return new AccessPayload
            {
                CredentialPayload = encryptedCredentialPayload,
                DiversifiedKey = diversifiedKey
            };
        }

        //AES CBC
        public static byte[] PackBytes(CredentialPayload cp, byte[] credentialKey)
        {
            // Contents is one length byte, Bits & 0xFF, followed by the bit stream's bytes. The 42
            // counts AccessId (2), an 8-byte DeviceId and the 32-byte Token, so with an 8-byte id
            // the length field covers everything after the 3-byte header. For 56 bits: 8 + 42 =
            // 50, written as 0x00 0x32.
            int packageLength = cp.Contents.Length + 42;

            // Prepare message
            List<byte> bytePackage = new List<byte> { 0xCC, (byte)((packageLength & 0xFF00) >> 8), (byte)(packageLength & 0xFF) };
            bytePackage.AddRange(cp.AccessId);
            bytePackage.AddRange(cp.DeviceId);
            bytePackage.AddRange(cp.Token);
            bytePackage.AddRange(cp.Contents);
            byte[] finalCredentialPayLoad = bytePackage.ToArray();

            // KTX Pad the array
            int AES_BLOCK_SIZE = 16;
            // The pad count is between 1 and 16, and each pad byte holds that count. Example: 53
            // bytes (3 + 50) get 11 bytes of 0x0B, making 64. Input already on a block boundary
            // gets a full 16 bytes of 0x10.
            int padding = AES_BLOCK_SIZE - (finalCredentialPayLoad.Length % AES_BLOCK_SIZE);
            if (padding == 0) padding = AES_BLOCK_SIZE;

            byte[] padded = new byte[finalCredentialPayLoad.Length + padding];
            Buffer.BlockCopy(finalCredentialPayLoad, 0, padded, 0, finalCredentialPayLoad.Length);
            for (int i = finalCredentialPayLoad.Length; i < padded.Length; i++)
            {
                padded[i] = (byte)padding;
            }

            // Encrypt using CBC mode
            return EncryptCBC(padded, credentialKey);
        }
        #endregion Serialize and Package Credential and Diversified Key

        /// <summary>
        /// Counts the set bits of data &amp; mask within the lowest numBits bits. Returns "E" when
        /// the count is even and "O" when it is odd, and callers compare against those letters.
        /// </summary>
        private static string CalculateParity(long data, long mask, int numBits)
        {
            long d = (data & mask);
            long count = 0;
            for (int i = 0; i < numBits; i++)
            {
                count += (d & 1);
                d >>= 1;
            }

            if ((count % 2) == 0)
                return "E";
            else
                return "O";
        }
    }
}
