/*
 * Builds a byte image of per-user floor records and turns it into a list of table packets, one per
 * bank/sector that holds data. The constructor lays down the empty image: every byte is 0xFF and
 * every sector and bank count is zero. PopulateDataArray then works in stages. It groups
 * consecutive users by site code and gives each group a starting bank. It writes one 128-byte
 * record per user: 64 time-zone bytes, then 64 holiday-group bytes. Finally it sets per-sector
 * word counts and per-bank sector counts. GetTablePackets reads those counts through
 * GetTheNextBankSector2, so PopulateDataArray must run first on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Controllers;
using ProtectorNet.Db;

namespace ProtectorNet.ByteTable
{
	/// <summary>
	/// Per-panel formatter; the panelId passed to the base constructor comes back as PanelId and is
	/// stamped on every packet built here.
	/// </summary>
	public class PRSFloorUserTableFormatter : PRSMultiBankTableFormatter<PRSUserTable, PRSUserTableCollection>
	{
		/// <summary>
		/// Sets up the empty image that PopulateDataArray relies on. Its trimming pass treats 0xFF
		/// as an unwritten byte, and its marking passes start from zero counts.
		/// </summary>
		public PRSFloorUserTableFormatter(uint panelId)
			: base(panelId)
		{
			// Slots that PopulateDataArray does not reach keep these all-ones values; it
			// overwrites one slot per site-code run, starting at slot 0.
			for (var i = 0; i < SITE_CODE_COUNT; i++)
			{
				siteCodeArray[i].SiteCode = ushort.MaxValue;
				siteCodeArray[i].BankNum = ushort.MaxValue;
				siteCodeArray[i].NumOfSiteCodeUsers = uint.MaxValue;
			}

			for (var bank = 0; bank < BANK_COUNT_FLASH2; bank++)
			{
				for (var sector = 0; sector < SECTOR_COUNT_MAX; sector++)
				{
					for (var word = 0; word < SECTOR_SIZE; word++)
					{
						// bank << 15 is bank * BANK_SIZE and sector << 8 is sector * SECTOR_SIZE.
						// For example, bank 2, sector 3, byte 4 lands at 65536 + 768 + 4 = 66308.
						// Only the first 391 banks are filled; banks 391 to 511 of the array stay
						// at zero.
						userTableRawByte2[(bank << 15) + (sector << 8) + word] = 0xFF;
					}
				}
			}

			// Counts are cleared for all 512 banks. (bank << 7) + sector gives each bank 128
			// consecutive entries in the word-count array.
			for (var bank = 0; bank < BANK_COUNT_MAX; bank++)
			{
				numOfValidSectorsInBank2[bank] = 0;
				for (var sector = 0; sector < SECTOR_COUNT_MAX; sector++)
					numOfValidWordsInSector2[(bank << 7) + sector] = 0;
			}
		}

		/// <summary>
		/// BANK_SIZE equals SECTOR_COUNT_MAX * SECTOR_SIZE (128 * 256), which is why the
		/// shift-based indexes in this class line up with the byte offsets.
		/// </summary>
		public const int BANK_COUNT_MAX = 512;
		public const int SECTOR_COUNT_MAX = 128;
		public const int BANK_SIZE = 0x8000;
		public const int SECTOR_SIZE = 0x100;
		public const int START_BANK = 0;

		public const int BANK_COUNT_FLASH1 = 199;
		public const int BANK_COUNT_TOTAL_FLASH1 = 397; //0-396
		/// <summary>
		/// Upper bound for every bank loop in this class, so only banks 0 to 390 are ever populated
		/// or sent.
		/// </summary>
		public const int BANK_COUNT_FLASH2 = 391; //198-588
		public const int RECORD_BYTE_SIZE_FLASH1 = 0x40; //64 bytes
		/// <summary>
		/// One user record is 64 time-zone bytes followed by 64 holiday-group bytes, so two records
		/// fit in a 256-byte sector.
		/// </summary>
		public const int RECORD_BYTE_SIZE_FLASH2 = 0x80; //128 bytes

		//site code
		public const int SITE_CODE_COUNT = 64;
		public const int SITE_CODE_BANK = 198;
		public const int SITE_CODE_RECORD_BYTE_SIZE = 8; //8 bytes

		//added users
		public const int ADDED_USER_DATA_BANK = 199;

		/// <summary>
		/// One entry per run of consecutive users sharing a site code: the site code, the run's
		/// starting bank in the halved bank count used by PopulateDataArray, and the run length.
		/// </summary>
		private readonly SiteCodeFormat[] siteCodeArray = new SiteCodeFormat[SITE_CODE_COUNT];
		/// <summary>
		/// Flat image addressed as bank * 0x8000 + sector * 0x100 + byte offset, 16,777,216 bytes
		/// in total.
		/// </summary>
		private readonly byte[] userTableRawByte2 = new byte[BANK_COUNT_MAX * SECTOR_COUNT_MAX * SECTOR_SIZE];
		/// <summary>
		/// After PopulateDataArray, each entry is the last used sector index in that bank plus one,
		/// or 0 for an empty bank; it is sent as the fourth header byte.
		/// </summary>
		private readonly byte[] numOfValidSectorsInBank2 = new byte[BANK_COUNT_MAX];
		/// <summary>
		/// PopulateDataArray first stores 1 here as a "sector touched" marker, then replaces it
		/// with the number of 2-byte words to send (1 to 128). A value of 0 means the sector is
		/// never sent.
		/// </summary>
		private readonly byte[] numOfValidWordsInSector2 = new byte[BANK_COUNT_MAX * SECTOR_COUNT_MAX];
		/// <summary>
		/// Set by PopulateDataArray to the first bank with a non-zero sector count. It stays 0 when
		/// no bank has data.
		/// </summary>
		private ushort startBankNumber2;
		/// <summary>
		/// Set by PopulateDataArray to the highest bank with data, paired with the index of that
		/// bank's last sector to send.
		/// </summary>
		private ushort lastBankNumber2;
		private byte lastSectorNumberOfTheLastBank2;
		/// <summary>
		/// Fixed-layout entry describing one site-code run: 2 + 2 + 4 bytes.
		/// </summary>
		public struct SiteCodeFormat
		{
			public UInt16 SiteCode;
			public UInt16 BankNum;
			public UInt32 NumOfSiteCodeUsers;
		}

		/// <summary>
		/// Each member is a single bit, so values combine with bitwise OR. The bits 0x08, 0x10,
		/// 0x20 and 0x40 have no name here.
		/// </summary>
		[Flags]
		public enum UserOptions : Int16
		{
			FirstCardIn = 0b_0000_0001,
			HandicapEnabled = 0b_0000_0010,
			DisengageEmergencyAlarm = 0b_0000_0100,
			USER_ENABLED = 0b_1000_0000
		};

		/// <summary>
		/// Single-bit flags combined with bitwise OR. The bits 0x01, 0x02 and 0x08 have no name
		/// here.
		/// </summary>
		[Flags]
		public enum UserSecuritySettings : Int16
		{
			IsMaster = 0b_1000_0000,
			IsSupervisor = 0b_0100_0000,
			IsSecurity = 0b_0010_0000,
			OverrankAlarm = 0b_0000_0100,
			HasTripleSwipe = 0b_0001_0000
		}

		/// <summary>
		/// The list holds packets in ascending bank, then sector, order. It is empty if
		/// PopulateDataArray has not marked any sector.
		/// </summary>
		public override IEnumerable<TablePacket> GetTablePackets()
		{
			List<TablePacket> tablePackets = new List<TablePacket>();

			//F2 REQ/ACK
			this.GetTablePacketsForFlash2(tablePackets);

			return tablePackets;
		}

		//Flash2 write
		private void GetTablePacketsForFlash2(List<TablePacket> results)
		{
			ushort bankNumber = 0;
			byte sectorNumber = 0;
			Tuple<ushort, byte> bankSector = null;
			// Sequence goes up once per visited position, not per packet. If bank 0, sector 0 has
			// no words, the first packet carries sequence 2.
			UInt32 Sequence = 1;

			do
			{
				// On the first pass bankSector is still null, so the walk starts at bank 0, sector
				// 0.
				if (bankSector != null)
				{
					bankNumber = bankSector.Item1;
					sectorNumber = bankSector.Item2;
				}
				// Positions with a zero word count are visited but produce no packet. With no data
				// at all, the walk skips straight past bank 0 and returns an empty list.
				if (numOfValidWordsInSector2[(bankNumber << 7) + sectorNumber] != 0)
				{
					//panelId, sendPacket, ackPacket, nakPacket, sequence
					var packet = new TablePacket(
						PanelId,
						ServerPacketType.UpdateFlashUserFloorTable,
						PanelPacketType.UpdateFlashUserFloorTable_Ack,
						PanelPacketType.UpdateFlashUserFloorTable_Nack,
						Sequence
						);

					// Five-byte header: bank number as little-endian ushort, sector number, the
					// bank's sector count, then the sector's word count.
					byte[] header = new byte[]
					{
						(byte)bankNumber,
						(byte)(bankNumber >> 8),            //ushort
						sectorNumber,
						numOfValidSectorsInBank2[bankNumber],
						numOfValidWordsInSector2[(bankNumber << 7) + sectorNumber]  //word count
					};
					//words
					packet.InitPayloadBuffer(header.Length, (ushort)(numOfValidWordsInSector2[(bankNumber << 7) + sectorNumber] * 2));
					// Each word is two bytes, so a count of 64 copies the first 128 bytes of the
					// sector, starting at its first byte in the image.
					byte[] payload = new byte[numOfValidWordsInSector2[(bankNumber << 7) + sectorNumber] * 2];
					for (var i = 0; i < payload.Length; i++)
						payload[i] = userTableRawByte2[((bankNumber << 15) + (sectorNumber << 8) + i)];

					packet.SetPayloadHeader(header);
					packet.SetPayload(payload);
					packet.SetPacketIdentifiers(Sequence, bankNumber, sectorNumber);

					results.Add(packet);
				}
				// Returns null once no later bank holds data, which ends the do/while.
				Tuple<ushort, byte> nextBankSector = GetTheNextBankSector2(bankNumber, sectorNumber);

				// Throws if the walk would revisit the position it just handled, which stops an
				// endless loop. The check is skipped on the first pass, when bankSector is null.
				if (nextBankSector != null && bankSector != null && nextBankSector.Item1 == bankSector.Item1 && nextBankSector.Item2 == bankSector.Item2)
				{
					throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");
				}

				bankSector = nextBankSector;
				Sequence++;
			} while (bankSector != null);
		}


		/// <summary>
		/// Returns the next sector in the same bank while sector + 1 is below the bank's sector
		/// count and that sector has words. Otherwise it returns sector 0 of the next bank with a
		/// non-zero sector count, or null. For example, at (3, 1) with a sector count of 2, it
		/// leaves bank 3 and scans from bank 4.
		/// </summary>
		public Tuple<ushort, byte> GetTheNextBankSector2(ushort bank, byte sector)
		{
			if (bank >= BANK_COUNT_FLASH2) return null;

			// The comparison uses sector + 1, so the last counted sector, index count - 1, moves
			// on to the next bank.
			if (numOfValidSectorsInBank2[bank] > (sector + 1))
			{
				sector++;
				if (numOfValidWordsInSector2[(bank << 7) + sector] != 0)
				{
					return new Tuple<ushort, byte>(bank, sector);
				}
			}
			// Reached both when the bank is used up and when the next sector in it has no words.
			// Either way the scan restarts at the following bank.
			bank++;
			sector = 0;
			if (bank >= BANK_COUNT_FLASH2) return null;
			for (; bank < BANK_COUNT_FLASH2; bank++)
			{
				if (numOfValidSectorsInBank2[bank] != 0)
				{
					// Sector 0 is returned without checking its words. PopulateDataArray's fill
					// pass gives every sector from 0 up to the bank's last used sector at least
					// one word, so sector 0 has data.
					return new Tuple<ushort, byte>(bank, 0);
				}
			}

			return null;
		}
		/// <summary>
		/// Fills the image and count arrays from the ordered users. It relies on the 0xFF image and
		/// zero counts set by the constructor and writes only the sectors its records reach. It
		/// throws InvalidOperationException when the site-code runs need too many banks or too many
		/// slots.
		/// </summary>
		public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, PRSUserTableCollection data)
		{
			// Runs are formed from adjacent entries in this ordered array. Equal site codes that
			// are not next to each other start separate runs.
			var users = data.AsOrdered().ToArray();

			var total = data.Count;

			UInt16 LReaderBankNum = 0;
			UInt32 NumOfUsersWithSameSite;
			bool x18_AlreadyExists = false;

			int i = 0, j = 0, k = 0;

			// Grouping pass. j ends at the first user of the next run, and that becomes the next
			// index.
			for (var index = 0; index < total; index = j)
			{
				// The run starts at the current value of the running bank counter. That counter is
				// in units that the placement pass later doubles.
				siteCodeArray[k].BankNum = LReaderBankNum;
				siteCodeArray[k].SiteCode = (ushort)users[index].SiteCode!;

				NumOfUsersWithSameSite = 1;

				// Counts how many users directly after index share its site code; the loop stops
				// at the first different code.
				for (j = index + 1; j < total; j++)
				{
					if (users[j].SiteCode == users[index].SiteCode)
						NumOfUsersWithSameSite++;
					else
					{
						break;
					}
				}

				siteCodeArray[k].NumOfSiteCodeUsers = NumOfUsersWithSameSite;
				// A run reserves count / 256 + 1 units. For example, 300 users add 1 here and 1
				// more in the check below, so the next run starts two units later.
				LReaderBankNum += (ushort)(NumOfUsersWithSameSite / 256);
				// Each bank counted here is doubled when the records are placed below, so going
				// past half of BANK_COUNT_FLASH2 stops the grouping. k is still bumped, and the
				// flag makes the check below throw.
				if ((++LReaderBankNum) > (BANK_COUNT_FLASH2 + 1) / 2)
				{
					k++;
					x18_AlreadyExists = true;
					break;
				}
				// Reaching 64 runs breaks out here, and the check below then throws, so at most 63
				// runs are accepted.
				if ((++k) >= SITE_CODE_COUNT)
				{
					break;
				}

			}
			i = (byte)k;

			if (k >= SITE_CODE_COUNT || x18_AlreadyExists) throw new InvalidOperationException("Maximum Number Site Code and User Combinations has been exceeded");

			UInt32 NumUsers = 0;
			UInt32 mm = 0;

			// Placement pass: k walks the same runs in order, and index moves forward by each
			// run's length.
			k = 0;
			for (var index = 0; index < total;)
			{
				NumUsers = siteCodeArray[k].NumOfSiteCodeUsers;
				// Each reserved unit becomes two image banks, because the offset is doubled below.
				// For example, BankNum 2 and j = 3 give (65536 + 192) << 1 = 131456, which is bank
				// 4, sector 1, byte 128 of the image.
				uint Address = siteCodeArray[k].BankNum * (uint)BANK_SIZE;
				for (j = 0; j < NumUsers; j++)
				{
					int where = index + j;
					uint xxx = Address + (UInt32)(RECORD_BYTE_SIZE_FLASH2 / 2 * j);
					xxx = xxx << 1;

					// When SendFloorTables is false, no record bytes or markers are written. Every
					// word count stays 0, so no packets are produced.
					if (data.SendFloorTables)
					{
						// xxx / SECTOR_SIZE equals bank * 128 + sector, the same index as (bank <<
						// 7) + sector. Each following byte maps a negative or null value to 0.
						numOfValidWordsInSector2[xxx / SECTOR_SIZE] = 1;

						// 00 Time Zone Floor 1
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor1 < 0 ? 0 : users[where].TimeZoneFloor1 ?? 0);

						// 01 Time Zone Floor 2
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor2 < 0 ? 0 : users[where].TimeZoneFloor2 ?? 0);

						// 02 Time Zone Floor 3
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor3 < 0 ? 0 : users[where].TimeZoneFloor3 ?? 0);

						// 03 Time Zone Floor 4
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor4 < 0 ? 0 : users[where].TimeZoneFloor4 ?? 0);

						// 04 Time Zone Floor 5
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor5 < 0 ? 0 : users[where].TimeZoneFloor5 ?? 0);

						// 05 Time Zone Floor 6
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor6 < 0 ? 0 : users[where].TimeZoneFloor6 ?? 0);

						// 06 Time Zone Floor 7
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor7 < 0 ? 0 : users[where].TimeZoneFloor7 ?? 0);

						// 07 Time Zone Floor 8
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor8 < 0 ? 0 : users[where].TimeZoneFloor8 ?? 0);

						// 08 Time Zone Floor 9
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor9 < 0 ? 0 : users[where].TimeZoneFloor9 ?? 0);

						// 09 Time Zone Floor 10
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor10 < 0 ? 0 : users[where].TimeZoneFloor10 ?? 0);

						// 0A Time Zone Floor 11
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor11 < 0 ? 0 : users[where].TimeZoneFloor11 ?? 0);

						// 0B Time Zone Floor 12
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor12 < 0 ? 0 : users[where].TimeZoneFloor12 ?? 0);

						// 0C Time Zone Floor 13
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor13 < 0 ? 0 : users[where].TimeZoneFloor13 ?? 0);

						// 0D Time Zone Floor 14
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor14 < 0 ? 0 : users[where].TimeZoneFloor14 ?? 0);

						// 0E Time Zone Floor 15
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor15 < 0 ? 0 : users[where].TimeZoneFloor15 ?? 0);

						// 0F Time Zone Floor 16
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor16 < 0 ? 0 : users[where].TimeZoneFloor16 ?? 0);

						// 10 Time Zone Floor 17
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor17 < 0 ? 0 : users[where].TimeZoneFloor17 ?? 0);

						// 11 Time Zone Floor 18
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor18 < 0 ? 0 : users[where].TimeZoneFloor18 ?? 0);

						// 12 Time Zone Floor 19
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor19 < 0 ? 0 : users[where].TimeZoneFloor19 ?? 0);

						// 13 Time Zone Floor 20
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor20 < 0 ? 0 : users[where].TimeZoneFloor20 ?? 0);

						// 14 Time Zone Floor 21
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor21 < 0 ? 0 : users[where].TimeZoneFloor21 ?? 0);

						// 15 Time Zone Floor 22
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor22 < 0 ? 0 : users[where].TimeZoneFloor22 ?? 0);

						// 16 Time Zone Floor 23
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor23 < 0 ? 0 : users[where].TimeZoneFloor23 ?? 0);

						// 17 Time Zone Floor 24
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor24 < 0 ? 0 : users[where].TimeZoneFloor24 ?? 0);

						// 18 Time Zone Floor 25
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor25 < 0 ? 0 : users[where].TimeZoneFloor25 ?? 0);

						// 19 Time Zone Floor 26
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor26 < 0 ? 0 : users[where].TimeZoneFloor26 ?? 0);

						// 1A Time Zone Floor 27
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor27 < 0 ? 0 : users[where].TimeZoneFloor27 ?? 0);

						// 1B Time Zone Floor 28
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor28 < 0 ? 0 : users[where].TimeZoneFloor28 ?? 0);

						// 1C Time Zone Floor 29
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor29 < 0 ? 0 : users[where].TimeZoneFloor29 ?? 0);

						// 1D Time Zone Floor 30
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor30 < 0 ? 0 : users[where].TimeZoneFloor30 ?? 0);

						// 1E Time Zone Floor 31
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor31 < 0 ? 0 : users[where].TimeZoneFloor31 ?? 0);

						// 1F Time Zone Floor 32
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor32 < 0 ? 0 : users[where].TimeZoneFloor32 ?? 0);

						// 20 Time Zone Floor 33
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor33 < 0 ? 0 : users[where].TimeZoneFloor33 ?? 0);

						// 21 Time Zone Floor 34
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor34 < 0 ? 0 : users[where].TimeZoneFloor34 ?? 0);

						// 22 Time Zone Floor 35
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor35 < 0 ? 0 : users[where].TimeZoneFloor35 ?? 0);

						// 23 Time Zone Floor 36
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor36 < 0 ? 0 : users[where].TimeZoneFloor36 ?? 0);

						// 24 Time Zone Floor 37
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor37 < 0 ? 0 : users[where].TimeZoneFloor37 ?? 0);

						// 25 Time Zone Floor 38
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor38 < 0 ? 0 : users[where].TimeZoneFloor38 ?? 0);

						// 26 Time Zone Floor 39
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor39 < 0 ? 0 : users[where].TimeZoneFloor39 ?? 0);

						// 27 Time Zone Floor 40
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor40 < 0 ? 0 : users[where].TimeZoneFloor40 ?? 0);

						// 28 Time Zone Floor 41
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor41 < 0 ? 0 : users[where].TimeZoneFloor41 ?? 0);

						// 29 Time Zone Floor 42
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor42 < 0 ? 0 : users[where].TimeZoneFloor42 ?? 0);

						// 2A Time Zone Floor 43
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor43 < 0 ? 0 : users[where].TimeZoneFloor43 ?? 0);

						// 2B Time Zone Floor 44
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor44 < 0 ? 0 : users[where].TimeZoneFloor44 ?? 0);

						// 2C Time Zone Floor 45
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor45 < 0 ? 0 : users[where].TimeZoneFloor45 ?? 0);

						// 2D Time Zone Floor 46
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor46 < 0 ? 0 : users[where].TimeZoneFloor46 ?? 0);

						// 2E Time Zone Floor 47
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor47 < 0 ? 0 : users[where].TimeZoneFloor47 ?? 0);

						// 2F Time Zone Floor 48
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor48 < 0 ? 0 : users[where].TimeZoneFloor48 ?? 0);

						// 30 Time Zone Floor 49
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor49 < 0 ? 0 : users[where].TimeZoneFloor49 ?? 0);

						// 31 Time Zone Floor 50
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor50 < 0 ? 0 : users[where].TimeZoneFloor50 ?? 0);

						// 32 Time Zone Floor 51
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor51 < 0 ? 0 : users[where].TimeZoneFloor51 ?? 0);

						// 33 Time Zone Floor 52
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor52 < 0 ? 0 : users[where].TimeZoneFloor52 ?? 0);

						// 34 Time Zone Floor 53
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor53 < 0 ? 0 : users[where].TimeZoneFloor53 ?? 0);

						// 35 Time Zone Floor 54
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor54 < 0 ? 0 : users[where].TimeZoneFloor54 ?? 0);

						// 36 Time Zone Floor 55
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor55 < 0 ? 0 : users[where].TimeZoneFloor55 ?? 0);

						// 37 Time Zone Floor 56
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor56 < 0 ? 0 : users[where].TimeZoneFloor56 ?? 0);

						// 38 Time Zone Floor 57
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor57 < 0 ? 0 : users[where].TimeZoneFloor57 ?? 0);

						// 39 Time Zone Floor 58
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor58 < 0 ? 0 : users[where].TimeZoneFloor58 ?? 0);

						// 3A Time Zone Floor 59
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor59 < 0 ? 0 : users[where].TimeZoneFloor59 ?? 0);

						// 3B Time Zone Floor 60
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor60 < 0 ? 0 : users[where].TimeZoneFloor60 ?? 0);

						// 3C Time Zone Floor 61
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor61 < 0 ? 0 : users[where].TimeZoneFloor61 ?? 0);

						// 3D Time Zone Floor 62
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor62 < 0 ? 0 : users[where].TimeZoneFloor62 ?? 0);

						// 3E Time Zone Floor 63
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor63 < 0 ? 0 : users[where].TimeZoneFloor63 ?? 0);

						// 3F Time Zone Floor 64
						userTableRawByte2[xxx++] = (byte)(users[where].TimeZoneFloor64 < 0 ? 0 : users[where].TimeZoneFloor64 ?? 0);

						// 40 Holiday Group Floor 1
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor1 < 0 ? 0 : users[where].UserHolidayGroupFloor1 ?? 0);

						// 41 Holiday Group Floor 2
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor2 < 0 ? 0 : users[where].UserHolidayGroupFloor2 ?? 0);

						// 42 Holiday Group Floor 3
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor3 < 0 ? 0 : users[where].UserHolidayGroupFloor3 ?? 0);

						// 43 Holiday Group Floor 4
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor4 < 0 ? 0 : users[where].UserHolidayGroupFloor4 ?? 0);

						// 44 Holiday Group Floor 5
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor5 < 0 ? 0 : users[where].UserHolidayGroupFloor5 ?? 0);

						// 45 Holiday Group Floor 6
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor6 < 0 ? 0 : users[where].UserHolidayGroupFloor6 ?? 0);

						// 46 Holiday Group Floor 7
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor7 < 0 ? 0 : users[where].UserHolidayGroupFloor7 ?? 0);

						// 47 Holiday Group Floor 8
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor8 < 0 ? 0 : users[where].UserHolidayGroupFloor8 ?? 0);

						// 48 Holiday Group Floor 9
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor9 < 0 ? 0 : users[where].UserHolidayGroupFloor9 ?? 0);

						// 49 Holiday Group Floor 10
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor10 < 0 ? 0 : users[where].UserHolidayGroupFloor10 ?? 0);

						// 4A Holiday Group Floor 11
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor11 < 0 ? 0 : users[where].UserHolidayGroupFloor11 ?? 0);

						// 4B Holiday Group Floor 12
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor12 < 0 ? 0 : users[where].UserHolidayGroupFloor12 ?? 0);

						// 4C Holiday Group Floor 13
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor13 < 0 ? 0 : users[where].UserHolidayGroupFloor13 ?? 0);

						// 4D Holiday Group Floor 14
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor14 < 0 ? 0 : users[where].UserHolidayGroupFloor14 ?? 0);

						// 4E Holiday Group Floor 15
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor15 < 0 ? 0 : users[where].UserHolidayGroupFloor15 ?? 0);

						// 4F Holiday Group Floor 16
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor16 < 0 ? 0 : users[where].UserHolidayGroupFloor16 ?? 0);

						// 50 Holiday Group Floor 17
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor17 < 0 ? 0 : users[where].UserHolidayGroupFloor17 ?? 0);

						// 51 Holiday Group Floor 18
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor18 < 0 ? 0 : users[where].UserHolidayGroupFloor18 ?? 0);

						// 52 Holiday Group Floor 19
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor19 < 0 ? 0 : users[where].UserHolidayGroupFloor19 ?? 0);

						// 53 Holiday Group Floor 20
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor20 < 0 ? 0 : users[where].UserHolidayGroupFloor20 ?? 0);

						// 54 Holiday Group Floor 21
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor21 < 0 ? 0 : users[where].UserHolidayGroupFloor21 ?? 0);

						// 55 Holiday Group Floor 22
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor22 < 0 ? 0 : users[where].UserHolidayGroupFloor22 ?? 0);

						// 56 Holiday Group Floor 23
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor23 < 0 ? 0 : users[where].UserHolidayGroupFloor23 ?? 0);

						// 57 Holiday Group Floor 24
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor24 < 0 ? 0 : users[where].UserHolidayGroupFloor24 ?? 0);

						// 58 Holiday Group Floor 25
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor25 < 0 ? 0 : users[where].UserHolidayGroupFloor25 ?? 0);

						// 59 Holiday Group Floor 26
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor26 < 0 ? 0 : users[where].UserHolidayGroupFloor26 ?? 0);

						// 5A Holiday Group Floor 27
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor27 < 0 ? 0 : users[where].UserHolidayGroupFloor27 ?? 0);

						// 5B Holiday Group Floor 28
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor28 < 0 ? 0 : users[where].UserHolidayGroupFloor28 ?? 0);

						// 5C Holiday Group Floor 29
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor29 < 0 ? 0 : users[where].UserHolidayGroupFloor29 ?? 0);

						// 5D Holiday Group Floor 30
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor30 < 0 ? 0 : users[where].UserHolidayGroupFloor30 ?? 0);

						// 5E Holiday Group Floor 31
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor31 < 0 ? 0 : users[where].UserHolidayGroupFloor31 ?? 0);

						// 5F Holiday Group Floor 32
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor32 < 0 ? 0 : users[where].UserHolidayGroupFloor32 ?? 0);

						// 60 Holiday Group Floor 33
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor33 < 0 ? 0 : users[where].UserHolidayGroupFloor33 ?? 0);

						// 61 Holiday Group Floor 34
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor34 < 0 ? 0 : users[where].UserHolidayGroupFloor34 ?? 0);

						// 62 Holiday Group Floor 35
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor35 < 0 ? 0 : users[where].UserHolidayGroupFloor35 ?? 0);

						// 63 Holiday Group Floor 36
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor36 < 0 ? 0 : users[where].UserHolidayGroupFloor36 ?? 0);

						// 64 Holiday Group Floor 37
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor37 < 0 ? 0 : users[where].UserHolidayGroupFloor37 ?? 0);

						// 65 Holiday Group Floor 38
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor38 < 0 ? 0 : users[where].UserHolidayGroupFloor38 ?? 0);

						// 66 Holiday Group Floor 39
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor39 < 0 ? 0 : users[where].UserHolidayGroupFloor39 ?? 0);

						// 67 Holiday Group Floor 40
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor40 < 0 ? 0 : users[where].UserHolidayGroupFloor40 ?? 0);

						// 68 Holiday Group Floor 41
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor41 < 0 ? 0 : users[where].UserHolidayGroupFloor41 ?? 0);

						// 69 Holiday Group Floor 42
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor42 < 0 ? 0 : users[where].UserHolidayGroupFloor42 ?? 0);

						// 6A Holiday Group Floor 43
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor43 < 0 ? 0 : users[where].UserHolidayGroupFloor43 ?? 0);

						// 6B Holiday Group Floor 44
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor44 < 0 ? 0 : users[where].UserHolidayGroupFloor44 ?? 0);

						// 6C Holiday Group Floor 45
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor45 < 0 ? 0 : users[where].UserHolidayGroupFloor45 ?? 0);

						// 6D Holiday Group Floor 46
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor46 < 0 ? 0 : users[where].UserHolidayGroupFloor46 ?? 0);

						// 6E Holiday Group Floor 47
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor47 < 0 ? 0 : users[where].UserHolidayGroupFloor47 ?? 0);

						// 6F Holiday Group Floor 48
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor48 < 0 ? 0 : users[where].UserHolidayGroupFloor48 ?? 0);

						// 70 Holiday Group Floor 49
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor49 < 0 ? 0 : users[where].UserHolidayGroupFloor49 ?? 0);

						// 71 Holiday Group Floor 50
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor50 < 0 ? 0 : users[where].UserHolidayGroupFloor50 ?? 0);

						// 72 Holiday Group Floor 51
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor51 < 0 ? 0 : users[where].UserHolidayGroupFloor51 ?? 0);

						// 73 Holiday Group Floor 52
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor52 < 0 ? 0 : users[where].UserHolidayGroupFloor52 ?? 0);

						// 74 Holiday Group Floor 53
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor53 < 0 ? 0 : users[where].UserHolidayGroupFloor53 ?? 0);

						// 75 Holiday Group Floor 54
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor54 < 0 ? 0 : users[where].UserHolidayGroupFloor54 ?? 0);

						// 76 Holiday Group Floor 55
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor55 < 0 ? 0 : users[where].UserHolidayGroupFloor55 ?? 0);

						// 77 Holiday Group Floor 56
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor56 < 0 ? 0 : users[where].UserHolidayGroupFloor56 ?? 0);

						// 78 Holiday Group Floor 57
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor57 < 0 ? 0 : users[where].UserHolidayGroupFloor57 ?? 0);

						// 79 Holiday Group Floor 58
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor58 < 0 ? 0 : users[where].UserHolidayGroupFloor58 ?? 0);

						// 7A Holiday Group Floor 59
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor59 < 0 ? 0 : users[where].UserHolidayGroupFloor59 ?? 0);

						// 7B Holiday Group Floor 60
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor60 < 0 ? 0 : users[where].UserHolidayGroupFloor60 ?? 0);

						// 7C Holiday Group Floor 61
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor61 < 0 ? 0 : users[where].UserHolidayGroupFloor61 ?? 0);

						// 7D Holiday Group Floor 62
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor62 < 0 ? 0 : users[where].UserHolidayGroupFloor62 ?? 0);

						// 7E Holiday Group Floor 63
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor63 < 0 ? 0 : users[where].UserHolidayGroupFloor63 ?? 0);

						// 7F Holiday Group Floor 64
						userTableRawByte2[xxx++] = (byte)(users[where].UserHolidayGroupFloor64 < 0 ? 0 : users[where].UserHolidayGroupFloor64 ?? 0);

						// xxx now points one past the record, so xxx - 1 is its last byte.
						numOfValidWordsInSector2[(xxx - 1) / SECTOR_SIZE] = 1;
					}
				}

				// The inner loop leaves j equal to the run length, which moves index to the first
				// user of the next run.
				index += j;
				k++;
			}

			// Trimming pass. Each sector marked 1 gets a word count from its last byte that is not
			// 0xFF, and each bank gets the number of marked sectors.
			for (i = 0; i < BANK_COUNT_FLASH2; i++)
			{
				var counter = (byte)0;
				for (j = 0; j < SECTOR_COUNT_MAX; j++)
				{
					if (numOfValidWordsInSector2[(i << 7) + j] == 1)
					{
						counter++;
						// The scan stops at offset 0 without testing it, so a marked sector always
						// ends with a count of at least one word.
						for (mm = SECTOR_SIZE - 1; mm > 0; mm--)
						{
							if (userTableRawByte2[(i << 15) + (j << 8) + mm] != 0xFF)
							{
								break;
							}
						}

						// For example, a last non-0xFF byte at offset 127 gives 127 / 2 + 1 = 64
						// words, and one at offset 255 gives 128 words.
						numOfValidWordsInSector2[(i << 7) + j] = (byte)(mm / 2 + 1);
					}
				}
				numOfValidSectorsInBank2[i] = counter;
			}

			// Fill pass. Every empty sector that lies before a bank's last used sector gets one
			// word, and the bank's count becomes that last index plus one. For example, with
			// sectors 0 and 3 used, the count goes from 2 to 4, and sectors 1 and 2 each send one
			// 0xFFFF word.
			for (i = 0; i < BANK_COUNT_FLASH2; i++)
			{
				if (numOfValidSectorsInBank2[i] != 0)
				{
					var counter = 0;
					var counter1 = (byte)0;
					for (j = 0; j < SECTOR_COUNT_MAX; j++)
					{
						if (numOfValidWordsInSector2[(i << 7) + j] != 0)
						{
							counter++;
							if (counter == numOfValidSectorsInBank2[i])
							{
								break;
							}
						}
						else
						{
							numOfValidWordsInSector2[(i << 7) + j] = 1;     // not valid sector but the 2nd sector and the 2nd word of the sector
							counter1++;												//		    should be written by sector write command
						}
					}

					// After this addition, sectors 0 through count - 1 all have non-zero word
					// counts. GetTheNextBankSector2 depends on that.
					numOfValidSectorsInBank2[i] += counter1;
				}
			}

			// Defaults to 0 when no bank holds data.
			startBankNumber2 = 0;
			for (i = 0; i < BANK_COUNT_FLASH2; i++)
			{
				if (numOfValidSectorsInBank2[i] != 0)
				{
					startBankNumber2 = (ushort)i;
					break;
				}
			}


			lastBankNumber2 = 0;
			lastSectorNumberOfTheLastBank2 = 0;
			for (i = BANK_COUNT_FLASH2 - 1; i >= 0; i--)
			{
				if (numOfValidSectorsInBank2[i] != 0)
				{
					lastBankNumber2 = (ushort)i;
					// Because of the fill pass, this is the index of the last sector in that bank
					// that holds record data.
					lastSectorNumberOfTheLastBank2 = (byte)(numOfValidSectorsInBank2[i] - 1);
					break;
				}
			}
		}
	}
}
