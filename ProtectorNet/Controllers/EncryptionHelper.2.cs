/*
 * Builds and reads AES-ECB panel packets and masks session numbers. A packet is a four-byte header
 * (session number low byte, high byte, packet type, padding count) followed by the payload,
 * zero-padded to whole 16-byte blocks. EncryptPacket writes that layout. DecryptPacket decrypts
 * it, checks the session number and padding count, and derives the payload length.
 */
using System;
using ProtectorNet.Controllers.Gen1.Abstract;
using System.Security.Cryptography;

namespace ProtectorNet.Controllers {
	public static class EncryptionHelper {

		private const int PACKET_SIZE = 280;

		internal static string E_CP = "REPLACE_WITH_32_CHARACTER_SECRET";

		/// <summary>
		/// Clears bits 5–12 and 22–29 of a random value. It puts the session's low byte in bits
		/// 5–12 and its high byte in bits 22–29, then XORs the result with a fixed constant.
		/// </summary>
		internal static uint CipherSessionNumber(ushort sessionNum) {
			uint num = (uint)RandomNumberGenerator.GetInt32 (int.MaxValue);
			num &= 0xC03FE01F;
			uint num2 = (uint)sessionNum;
			num2 &= 0xFF00;
			num2 <<= 0x0E;
			num |= num2;
			num2 = (uint)sessionNum;
			num2 &= 0xFF;
			num2 <<= 0x5;
			num |= num2;
			num ^= 0x0037FE59; //3669593

			return num;
		}

		internal static byte[] DecryptPacket(IGen1PanelSession session, int packetSize, byte[] content, out PanelPacketType packetType, out int dataLength){
			int num;
			byte[] dstbuffer = new byte[PACKET_SIZE];

			// Only whole 16-byte blocks are decrypted; for example, packetSize 40 gives 2 blocks
			// and the trailing 8 bytes are ignored.
			int num2 = (packetSize >> 4);
			num = packetSize;
			dataLength = num;

			using (AesManaged aesManaged = new AesManaged {
					   Mode = CipherMode.ECB,
					   Key = session.EncryptionKey,
					   Padding = PaddingMode.None
				   }) {

				ICryptoTransform cryptoTransform = aesManaged.CreateDecryptor ();
				for (int i = 0; i < num2; i++) {
					cryptoTransform.TransformBlock (content, i * 16, 16, dstbuffer, i * 16);
				}

				// On a session mismatch or a padding count above 15, the packet type is NullPacket
				// and dataLength stays equal to packetSize.
				if (dstbuffer [0] != (byte)session.SessionId || dstbuffer [1] != (byte)(session.SessionId >> 8)) {
					packetType = PanelPacketType.NullPacket;
					return dstbuffer;
				}

				if (dstbuffer [3] > 15) {
					packetType = PanelPacketType.NullPacket;
					return dstbuffer;
				}

				// Strips the header and padding: packetSize 16 with padding byte 2 gives
				// dataLength 10.
				dataLength -= dstbuffer[3] + 4;
				packetType = (PanelPacketType)dstbuffer [2];

			}

			return dstbuffer;
		}

		internal static byte[] EncryptPacket(ServerPacketType packetType, byte[] toEncrypt, ushort sessionNum, byte[] key, out int targetDataLength){
			byte[] dataBuffer = new byte[PACKET_SIZE];

			int num1 = 0, randomBytes = 0;

			Array.Clear (dataBuffer, 0, dataBuffer.Length);
			dataBuffer [randomBytes++] = (byte)sessionNum;
			dataBuffer [randomBytes++] = (byte)(sessionNum >> 8);
			dataBuffer [randomBytes++] = (byte)packetType;
			dataBuffer [randomBytes++] = 0x00;

			Array.Copy (toEncrypt, 0, dataBuffer, randomBytes, toEncrypt.Length);
			randomBytes = toEncrypt.Length + 4;

			// Rounds header plus payload up to whole blocks. A 10-byte payload makes 14 bytes, so
			// one block, padding byte 2 and targetDataLength 16. A 28-byte payload fills two
			// blocks exactly, so the padding byte becomes 0.
			int num2 = randomBytes / 16;
			num1 = randomBytes % 16;
			if(num1 > 0)
				num2++;
			targetDataLength = (ushort)(num2 << 4);
			dataBuffer [3] = (byte)(16 - num1);
			if (dataBuffer [3] == 0x10)
				dataBuffer [3] = 0;
			
			byte[] encryptedData = new byte[targetDataLength];
			using (AesManaged aes = new AesManaged {
					   Mode = CipherMode.ECB,
					   Key = key,
					   Padding = PaddingMode.None
				   })
			{
				ICryptoTransform encrypt = aes.CreateEncryptor ();

				num1 = 0;
				for (; num1 < num2; num1++) {
					encrypt.TransformBlock (dataBuffer, num1 * 16, 16, encryptedData, num1 * 16);
				}
			}

			return encryptedData;
		}
	}
}
