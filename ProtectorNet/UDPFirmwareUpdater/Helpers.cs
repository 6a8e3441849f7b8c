/*
 * Parses hex text into bytes and computes the 16-bit checksum that SimulatedFlashDeployment.Done
 * stores as CRC.
 */
using System.Linq;

namespace ProtectorNet.UDPFirmwareUpdater {
	public static class Helpers {
		public static byte[] ConvertToHex(params string[] inputStrings) {
			// Reads each string two characters per byte and joins the results, so ("0A", "FF10")
			// gives 0x0A, 0xFF, 0x10; each string needs an even length.
			byte[] data = new byte[inputStrings.Sum(a => a.Length) / 2];
			int index1 = 0;

			foreach (string val in inputStrings) {
				int index2 = 0;
				for (int strIndex = 0; strIndex < val.Length; strIndex += 2) {
					data[index1 + index2] = byte.Parse(val.Substring(strIndex, 2), System.Globalization.NumberStyles.HexNumber);
					index2++;
				}

				index1 += index2;
			}

			return data;
		}

		static readonly ushort[] crc_table = new ushort[] {
								0x0000, 0x1021, 0x2042, 0x3063, 0x4084, 0x50A5, 0x60C6, 0x70E7,
								0x8108, 0x9129, 0xA14A, 0xB16B, 0xC18C, 0xD1AD, 0xE1CE, 0xF1EF, };



		internal static ushort CalculateCrc(byte[] data, int length, int startAddress = 0) {
			uint i;
			ushort crc = 0;
			int len = length;

			// Each byte is folded in as two four-bit steps, high nibble first. Each step indexes
			// the table with the top four bits of the running value xored with the nibble. The
			// value starts at zero, so a length of zero returns zero.
			while (len-- != 0) {
				i = (uint)(((crc >> 12) ^ ((0xff & data[startAddress]) >> 4)));
				crc = (ushort)(crc_table[(int)(i & 0x0f)] ^ (crc << 4));
				i = (uint)(((crc >> 12) ^ ((0xff & data[startAddress]))));
				crc = (ushort)(crc_table[(int)(i & 0x0f)] ^ (crc << 4));

				startAddress++;
			}
			return (ushort)(crc & 0xffff);
		}
	}
}
