/*
 * Builds an in-memory image of program flash from decoded Intel HEX records, then measures and
 * checksums the range that was written. Records must go to AddLine in file order, because an
 * extended linear address record changes where every later data record lands. Done is called once
 * at the end to derive VirtualStartAddress, FirmwareByteLength and CRC from the lowest and highest
 * written addresses. Gaps between records keep the 0xff fill and are included in the checksum.
 */
using ProtectorNet;
using ProtectorNet.UDPFirmwareUpdater;
using System;

namespace FirmwareCompiler {
	public class SimulatedFlashDeployment {
		internal enum HexRecordType : byte {
			DATA_RECORD = 0x00,
			END_OF_FILE_RECORD = 0x01,
			EXT_SEG_ADDRESS_RECORD = 0x02,
			EXT_LIN_ADDRESS_RECORD = 0x04
		}

		const uint SECTOR = 0x100;
		const uint KB = 1024;
		const uint MB = 1024 * KB;
		const uint MAX_DATA_ARRAY = 1024 * KB;
		const uint MAX_HEX_FILE_SIZE = 3 * MB;
		const uint NUM_OF_SECTOR = (1024 * KB) / SECTOR;
		const uint MAX_LINE_NUM = 65535;
		const uint MAX_BYTE_PER_LINE = 21;
		const uint BOOT_SECTOR_BEGIN = 0x9fc00000;
		const uint APPLICATION_START = 0x9d000000;

		/// <summary>
		/// Offsets into this array are counted from APPLICATION_START, so a record must fall within
		/// APPLICATION_START plus the array length, or Array.Copy throws.
		/// </summary>
		private readonly byte[] dataFlashImage = new byte[MAX_DATA_ARRAY * 2];
		public SimulatedFlashDeployment() {
			for (int i = 0; i < dataFlashImage.Length; i++)
				dataFlashImage[i] = 0xff;
			// Min starts at uint.MaxValue and max at zero so that the first copied data record
			// sets both.
			HexMinAddress = uint.MaxValue;
			HexMaxAddress = 0;
		}

		private uint extLineAddress;
		private uint extSegAddress;
		private uint virtProgramAddress;
		private uint localFlashAddress;

		public ushort CRC {
			get;
			set;
		}

		public uint HexMinAddress {
			get;
			private set;
		}

		public uint HexMaxAddress {
			get;
			private set;
		}

		public uint HexTotalLines {
			get;
			private set;
		}

		public uint VirtualStartAddress {
			get;
			private set;
		}

		public uint FirmwareByteLength {
			get;
			private set;
		}

		/// <summary>
		/// Takes one record already converted from text to bytes: byte 0 is the data length, bytes
		/// 1 and 2 the 16-bit address, byte 3 the record type, and data starts at byte 4.
		/// </summary>
		public void AddLine(byte[] line) {
			HexTotalLines++;

			byte dataLength = line[0];
			HexRecordType recordType = (HexRecordType)line[3];

			switch (recordType) {
				case HexRecordType.DATA_RECORD:
					// Example: address bytes 0x10 0x00 with extLineAddress 0x1D000000 give
					// 0x1D001000; setting the top bit gives 0x9D001000, which is local offset
					// 0x1000.
					uint addressPointer = (((uint)line[1] << 8 & 0xff00) | ((uint)line[2] & 0xff)) & MAX_LINE_NUM;
					addressPointer += extLineAddress;
					virtProgramAddress = PA_TO_KVA0(addressPointer);

					// Records at or above BOOT_SECTOR_BEGIN count toward HexTotalLines but are
					// neither copied nor included in the address range.
					if (virtProgramAddress < BOOT_SECTOR_BEGIN)          // if less than boot sector begin
					{
						if (HexMaxAddress < (virtProgramAddress + dataLength))
							HexMaxAddress = virtProgramAddress + dataLength;

						if (HexMinAddress > (virtProgramAddress))
							HexMinAddress = virtProgramAddress;

						localFlashAddress = VA_TO_LOCAL_0Base(virtProgramAddress);

						Array.Copy(line, 4, dataFlashImage, localFlashAddress, dataLength);
					}
					break;
				case HexRecordType.EXT_SEG_ADDRESS_RECORD:
					extSegAddress = ((uint)line[4] << 12) & 0xff000 | ((uint)line[5] << 4) & 0xff0;
					extLineAddress = 0;
					break;
				case HexRecordType.EXT_LIN_ADDRESS_RECORD:
					// The two data bytes form the upper 16 address bits, e.g. 0x1D 0x00 gives
					// 0x1D000000.
					extLineAddress = ((uint)line[4] << 24) & 0xff000000 | ((uint)line[5] << 16) & 0x00ff0000;
					extSegAddress = 0;
					break;
				case HexRecordType.END_OF_FILE_RECORD:
					extLineAddress = extSegAddress = 0;
					break;
			}
		}

		public void Done() {
			// Min is rounded down to a multiple of four and max is rounded up to a multiple of four,
			// e.g. 0x9D000106 becomes 0x9D000108.
			HexMinAddress = HexMinAddress - (HexMinAddress % 4);
			HexMaxAddress = HexMaxAddress + ((4 - (HexMaxAddress % 4)) % 4);

			VirtualStartAddress = HexMinAddress;

			FirmwareByteLength = (HexMaxAddress - HexMinAddress);

			// Covers FirmwareByteLength bytes starting at the local offset of the rounded minimum,
			// fill bytes included.
			ushort crc = Helpers.CalculateCrc(dataFlashImage, (int)FirmwareByteLength, (int)VA_TO_LOCAL_0Base(HexMinAddress));

			CRC = crc;
		}

		private static uint PA_TO_KVA0(uint pa) {
			return pa | 0x80000000;
		}

		private static uint VA_TO_LOCAL_0Base(uint pa) {
			return pa - APPLICATION_START;
		}
	}
}
