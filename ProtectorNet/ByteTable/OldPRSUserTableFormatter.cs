/*
 * Packs card holders into an image of flash banks, each 32768 bytes split into 128 sectors of 256
 * bytes, and then cuts every sector that holds data into one numbered download packet. The
 * constructor fills the whole image with 0xFF and zeroes the per-sector counters.
 * PopulateDataArray writes a 64-byte record for each user, bank by bank per site code. It puts
 * per-reader dates for readers 2 to 8 into a second area 199 banks higher, and an 8-byte index
 * entry per site code into bank 198. While writing, it flags each touched sector with 1;
 * afterwards it turns each flag into a count of 16-bit words to send, and each bank's run of
 * sectors into a sector count. GetTablePackets must run after PopulateDataArray, because it walks
 * only sectors with nonzero counts and only banks below the limit that PopulateDataArray sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtectorNet.Controllers;
using ProtectorNet.Db;

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// Builds one table per instance: the image and counters are prepared only in the constructor,
    /// and PopulateDataArray turns sector flags into word counts in place, so the code relies on
    /// one PopulateDataArray call per instance followed by GetTablePackets.
    /// </summary>
    public class OldPRSUserTableFormatter : PRSMultiBankTableFormatter<PRSUserTable, PRSUserTableCollection>
    {
        /// <summary>
        /// One index entry per site code: the site code, the first bank holding its users, and how
        /// many users it has; written to bank 198 as 8 little-endian bytes (2 + 2 + 4).
        /// </summary>
        public struct SiteCodeFormat
        {
            public ushort SiteCode;
            public ushort BankNum;
            public uint NumOfSiteCodeUsers;
        };

        /// <summary>
        /// Bits of the options byte in each user record; bits 4 to 6 are never set here, and
        /// USER_ENABLED is set on every record written.
        /// </summary>
        [Flags]
        public enum UserOptions : short
        {
            USER_ENABLED = 1 << 7,
            UserValidPeriodPerReader = 1 << 3,
            DisengageEmergencyAlarm = 1 << 2,
            HandicapEnabled = 1 << 1,
            FirstCardIn = 1
        }

        /// <summary>
        /// Flag bits in the upper half of the security byte; PopulateDataArray ORs the user's
        /// security level into the same byte unshifted, so a level of 16 or more would overlap
        /// these bits.
        /// </summary>
        [Flags]
        public enum UserSecuritySettings : short
        {
            IsMaster = 1 << 7,
            IsSupervisor = 1 << 6,
            IsSecurity = 1 << 5,
            HasTripleSwipe = 1 << 4
        }

        /// <summary>
        /// Upper bounds that size the counter arrays: 512 banks of 128 sectors each.
        /// </summary>
        public const int BANK_COUNT_MAX = 512;
        public const int SECTOR_COUNT_MAX = 128;
        /// <summary>
        /// 0x8000 = 32768 bytes per bank, i.e. 128 sectors of 256 bytes, so an image offset splits
        /// into bank (offset &gt;&gt; 15), sector ((offset &gt;&gt; 8) &amp; 127) and byte within
        /// the sector.
        /// </summary>
        public const int BANK_SIZE = 0x8000;
        public const int SECTOR_SIZE = 256;

        public const int START_BANK = 0;
        /// <summary>
        /// Banks 0 to 198 hold user records and the site-code index; banks 199 to 396 (397 in
        /// total) hold the per-reader date slots, each exactly BANK_COUNT_FLASH1 banks after its
        /// user record.
        /// </summary>
        public const int BANK_COUNT_FLASH1 = 199;
        public const int BANK_COUNT_TOTAL_FLASH1 = 397;
        public const int BANK_COUNT_FLASH2 = 293;

        /// <summary>
        /// 0x40 = 64 bytes is the user record stride, so one bank holds 512 users and one sector
        /// holds 4; PopulateDataArray uses the literal 64 for this stride.
        /// </summary>
        public const int RECORD_BYTE_SIZE_FLASH1 = 0x40;
        public const int RECORD_BYTE_SIZE_FLASH2 = 0x60;
        /// <summary>
        /// Up to 64 index entries at 8 bytes each fill the first two sectors of bank 198;
        /// ADDED_USER_DATA_BANK matches the 199-bank offset of the per-reader area.
        /// </summary>
        public const int SITE_CODE_COUNT = 64;
        public const int SITE_CODE_BANK = 198;
        public const int SITE_CODE_RECORD_BYTE_SIZE = 8;
        public const int ADDED_USER_DATA_BANK = 199;
        
        /// <summary>
        /// The last bank with any sectors to send and the index of its last sector, both set at the
        /// end of PopulateDataArray.
        /// </summary>
        ushort lastBankNumber;
        byte lastSectorNumberOfTheLastBank;

        ushort startBankNumber2;
        ushort lastBankNumber2;
        byte lastSectorNumberOfTheLastBank2;

        /// <summary>
        /// One slot per possible site code; the constructor marks every slot with all-ones values.
        /// </summary>
        SiteCodeFormat[] siteCodeArray = new SiteCodeFormat[SITE_CODE_COUNT];

        /// <summary>
        /// 13008896 = 397 × 32768, exactly banks 0 to 396, the range PopulateDataArray writes.
        /// </summary>
        byte[] userTableRawByte = new byte[13008896];
        /// <summary>
        /// Per-bank count of sectors to send; a byte is enough because a bank has at most 128
        /// sectors.
        /// </summary>
        byte[] numOfValidSectorsInBank = new byte[BANK_COUNT_MAX];
        /// <summary>
        /// Indexed by (bank &lt;&lt; 7) + sector, which equals an image offset divided by 256.
        /// During PopulateDataArray an entry is first a written-flag of 1, then becomes the number
        /// of 16-bit words to send from that sector.
        /// </summary>
        byte[] numOfValidWordsInSector = new byte[BANK_COUNT_MAX * SECTOR_COUNT_MAX];
        /// <summary>
        /// Upper bank limit for packet generation; it stays 0 until PopulateDataArray sets it to
        /// 199, or to 397 when any user has per-reader dates.
        /// </summary>
        int bank_Count_Flash1;
    
        /// <summary>
        /// Fills every byte of banks 0 to 396 with 0xFF, so any record field or slot that
        /// PopulateDataArray skips reaches the packets as 0xFF.
        /// </summary>
        public OldPRSUserTableFormatter(uint panelId)
            : base(panelId)
        {
            // All-ones values mark a slot as not yet assigned; PopulateDataArray overwrites only
            // the slots for the site codes it finds.
            int b;
            for (b = 0; b < SITE_CODE_COUNT; b++)
            {
                siteCodeArray[b].SiteCode = 0xFFFF;
                siteCodeArray[b].BankNum = 0xFFFF;
                siteCodeArray[b].NumOfSiteCodeUsers = 0xFFFFFFFF;
            }

            // Not @ Master
            for (b = 0; b < BANK_COUNT_FLASH1; b++)
            {
                for (int sector = 0; sector < SECTOR_COUNT_MAX; sector++)
                {
                    for (int w = 0; w < SECTOR_SIZE; w++)
                    {
                        // The address is bank × 32768 + sector × 256 + byte; this loop and the one
                        // below together cover banks 0 to 396 without overlap.
                        userTableRawByte[(b << 15) + (sector << 8) + w] = 0xFF;
                    }
                }
            }

            // Counters for all 512 banks start at zero, so a sector is sent only if
            // PopulateDataArray flags it.
            for (b = 0; b < BANK_COUNT_MAX; b++)
            {
                numOfValidSectorsInBank[b] = 0;
                for (int sector = 0; sector < SECTOR_COUNT_MAX; sector++)
                {
                    numOfValidWordsInSector[(b << 7) + sector] = 0;
                }
            }

            // Reserved for Master
            for (b = BANK_COUNT_FLASH1; b < BANK_COUNT_TOTAL_FLASH1; b++)
            {
                for (int sector = 0; sector < SECTOR_COUNT_MAX; sector++)
                {
                    for (int w = 0; w < SECTOR_SIZE; w++)
                    {
                        userTableRawByte[(b << 15) + (sector << 8) + w] = 0xFF;
                    }
                }
            }
        }

        /// <summary>
        /// Returns one packet per sector holding data, in ascending bank and sector order; without
        /// a prior PopulateDataArray, the walk stops after bank 0 sector 0 and the list is empty.
        /// </summary>
        public override IEnumerable<TablePacket> GetTablePackets()
        {
            var results = new List<TablePacket>();

            GetTablePacketsForFlash1(results);
            return results;
        }

        /// <summary>
        /// Although it starts at bank 0 and names the first flash, this also covers banks 199 to
        /// 396 when bank_Count_Flash1 is 397, because GetTheNextBankSector keeps moving until that
        /// limit.
        /// </summary>
        void GetTablePacketsForFlash1(List<TablePacket> results)
        {
            ushort bankNum = START_BANK;
            byte sectorNum = 0;

            Tuple<ushort, byte> nextSub = null;
            // packetNumber advances for every visited position, including a skipped bank 0 sector
            // 0, so numbering starts at 2 if that first sector is empty.
            uint packetNumber = 1;

            do
            {
                if (nextSub != null)
                {
                    bankNum = nextSub.Item1;
                    sectorNum = nextSub.Item2;
                }

                // Only sectors with a nonzero word count become packets; after PopulateDataArray,
                // the count covers the sector from its start up to its last non-0xFF byte.
                if (numOfValidWordsInSector[(bankNum << 7) + sectorNum] != 0)
                {
                    var tablePacket = new TablePacket(PanelId, ServerPacketType.UpdateFlashUserTable, PanelPacketType.UpdateFlashUserTable_Ack, PanelPacketType.UpdateFlashUserTable_Nack, packetNumber);
                    // Five-byte header: bank number low byte then high byte, sector, the bank's
                    // sector count, and the word count; for example, bank 199 sector 3 of a
                    // 4-sector bank with 118 words gives C7 00 03 04 76.
                    var headerBuf = new byte[] { (byte)bankNum, (byte)(bankNum >> 8), sectorNum, numOfValidSectorsInBank[bankNum], numOfValidWordsInSector[(bankNum << 7) + sectorNum] };
                    tablePacket.InitPayloadBuffer(headerBuf.Length, (ushort)((ushort)(numOfValidWordsInSector[(bankNum << 7) + sectorNum]) * 2));
                    // The payload is twice the word count in bytes, taken from the sector start;
                    // for example, 118 words send bytes 0 to 235.
                    var userTable = new byte[numOfValidWordsInSector[(bankNum << 7) + sectorNum] * 2];
                    for (int i = 0; i < userTable.Length; i++)
                        userTable[i] = userTableRawByte[(bankNum << 15) + (sectorNum << 8) + i];
                    tablePacket.SetPayloadHeader(headerBuf);
                    tablePacket.SetPayload(userTable);
                    tablePacket.SetPacketIdentifiers(packetNumber, bankNum, sectorNum);
                    results.Add(tablePacket);
                }

                var nextSub2 = GetTheNextBankSector(bankNum, sectorNum);

                // nextSub still holds the current position here, so this throws if the walk would
                // return the sector just handled instead of advancing.
                if (nextSub2 != null && nextSub != null)
                    if (nextSub2.Item1 == nextSub.Item1 && nextSub2.Item2 == nextSub.Item2)
                        throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");

                nextSub = nextSub2;
                // Incremented even when the position produced no packet.
                packetNumber++;
            } while (nextSub != null);
        }

        /// <summary>
        /// Returns the next sector to send after (bank, sector), or null once past
        /// bank_Count_Flash1. It steps within a bank only while the next sector is below the bank's
        /// sector count and has words. Otherwise it jumps to sector 0 of the next bank with any
        /// sectors, so sectors after a gap in a bank would be missed; this is why PopulateDataArray
        /// makes each bank's sectors contiguous from 0.
        /// </summary>
        public Tuple<ushort, byte> GetTheNextBankSector(ushort bank, byte sector)
        {
            if (bank >= bank_Count_Flash1)
                return null;

            // For example, in a bank with 4 sectors to send, sector 2 moves to 3, but sector 3
            // moves on to the next bank.
            if (numOfValidSectorsInBank[bank] > sector + 1)
            {
                sector++;
                if (numOfValidWordsInSector[((int)bank << 7) + sector] != 0)
                    return new Tuple<ushort, byte>(bank, sector);
            }

            bank++;
            sector = 0;
            if (bank >= bank_Count_Flash1)
                return null;

            // Sector 0 is returned without checking its word count; both finishing passes in
            // PopulateDataArray make a bank's sectors start at sector 0, so a bank with any
            // sectors has words there.
            for (; bank < bank_Count_Flash1; bank++)
                if (numOfValidSectorsInBank[bank] != 0)
                    return new Tuple<ushort, byte>(bank, sector);

            return null;
        }

        //
        //  Populate user array. Write Bank,Sector & # valid bytes into Record-0
        //  Subsequent sectors must be sequential
        //  ValidSectors are identified in Record-0 by setting NumOfValidWordsInSector=1
        //  and stored by caller. (See below to re-validate sector with all 0xFF)
        //
        public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, PRSUserTableCollection data)
        {
            // Users must arrive grouped by site code: each run of equal site codes becomes one
            // index entry, and the first pass finds runs by comparing neighbouring entries of
            // orderedData.
            var orderedData = data.AsOrdered().ToArray();

            int siteCodeIndex;
            int userIndex;
            int userCount = data.Count;
            ushort bankNum = 0;
            uint byteIndex;
            uint numSiteUsers;
            int totalSiteCodes = 0;
            int flash1SiteCodes = 0;
            bool usedExtraBanks = false;
            bool hasEnhancedUserData = false;

            // The first pass only assigns banks and writes nothing to the image: each site code
            // gets 1 + numSiteUsers / 512 banks, starting where the previous site code ended.
            for (userIndex = 0; userIndex < userCount; userIndex = siteCodeIndex)
            {
                siteCodeArray[flash1SiteCodes].BankNum = bankNum;
                siteCodeArray[flash1SiteCodes].SiteCode = (ushort)orderedData[userIndex].SiteCode.Value;
                numSiteUsers = 1;
                //
                //  Find number of users having this site code.
                //
                siteCodeIndex = userIndex + 1;
                while (siteCodeIndex < userCount)
                {
                    if (orderedData[siteCodeIndex].SiteCode == orderedData[userIndex].SiteCode)
                        numSiteUsers++;
                    else
                        break;

                    siteCodeIndex++;
                }

                siteCodeArray[flash1SiteCodes].NumOfSiteCodeUsers = numSiteUsers;
                // Compute bank numbers to be write SITE CODE table
                bankNum += (byte)(numSiteUsers / 512);
                // bankNum now holds the first free bank; going past 198 marks an overflow, and the
                // throw below rejects the whole table.
                if (++bankNum > SITE_CODE_BANK)
                {
                    flash1SiteCodes++;
                    usedExtraBanks = true;
                    break;
                }

                // A 64th site code also stops the loop and throws, so at most 63 site codes are
                // accepted.
                if (++flash1SiteCodes >= 64)
                    break;
            }

            // With empty input, both passes are skipped and no sector is flagged, so
            // GetTablePackets later returns nothing.
            if (flash1SiteCodes >= 64 || usedExtraBanks)
                throw new InvalidOperationException("Maximum Number Site Code and User Combinations has been exceeded");

            totalSiteCodes = (byte)flash1SiteCodes;
            uint j;
            uint uindex;
            var myBank = bankNum;

            uint siteCodeCount = 0;
            uint offset = 0;
            userIndex = 0;
            flash1SiteCodes = 0;
            // The second pass writes each user's 64-byte record; a site code's users are
            // consecutive records from its first bank, so user 600 of a group lands 600 × 64 =
            // 38400 bytes in, which is sector 22 of the following bank.
            while (userIndex < userCount)
            {
                siteCodeCount = siteCodeArray[flash1SiteCodes].NumOfSiteCodeUsers;
                myBank = siteCodeArray[flash1SiteCodes].BankNum;

                byteIndex = (uint)BANK_SIZE * myBank;

                for (siteCodeIndex = 0; siteCodeIndex < siteCodeCount; siteCodeIndex++)
                {
                    var userIndex_1 = userIndex + siteCodeIndex;

                    //
                    // check if not master size less than 64
                    offset = byteIndex + 64 * (uint)siteCodeIndex;

                    // The per-reader slot sits at the same position 199 banks higher (199 × 32768
                    // bytes), so a record and its slot share sector numbers.
                    uint enhancedDataOffset = offset + (uint)(BANK_SIZE * BANK_COUNT_FLASH1);

                    // Write user CARD NUMBER
                    var cardNumber = (uint)orderedData[userIndex_1].CardNumber.Value;
                    // Fields are little-endian. The record holds card number (4 bytes), security
                    // (1), start date (3), options (1), expiry date (3), PIN (4), eight reader
                    // schedules, eight holiday groups, eight actions and an 8-byte fixed trailer:
                    // 48 bytes in all, leaving the last 16 of the 64 at 0xFF.
                    userTableRawByte[offset++] = (byte)cardNumber;
                    userTableRawByte[offset++] = (byte)(cardNumber >> 8);
                    userTableRawByte[offset++] = (byte)(cardNumber >> 16);
                    userTableRawByte[offset++] = (byte)(cardNumber >> 24);

                    //
                    //Write user SECURITY SETTINGS
                    UserSecuritySettings userSecuritySetting = default(UserSecuritySettings);
                    
                    if (orderedData[userIndex_1].IsMaster) userSecuritySetting |= UserSecuritySettings.IsMaster;
                    if (orderedData[userIndex_1].IsSupervisor) userSecuritySetting |= UserSecuritySettings.IsSupervisor;
                    if (orderedData[userIndex_1].IsSecurity) userSecuritySetting |= UserSecuritySettings.IsSecurity;
                    if (orderedData[userIndex_1].CanTripleSwipe) userSecuritySetting |= UserSecuritySettings.HasTripleSwipe;

                    // Flags occupy bits 4 to 7, the level is ORed in unshifted, and only the low
                    // byte is stored.
                    var userSecuritySettingInt = (int)userSecuritySetting | (int)orderedData[userIndex_1].SecurityLevel;
                    userTableRawByte[offset++] = (byte)userSecuritySettingInt;

                    //
                    //Write user USER OPTIONS
                    //
                    var userOptions = default(UserOptions);

                    // If any reader's start or expiry differs from the user's own, the per-reader
                    // flag is set, and packet generation then also covers banks 199 to 396.
                    if (orderedData[userIndex_1].StartedOn != orderedData[userIndex_1].Reader1StartedOn ||
                        orderedData[userIndex_1].StartedOn != orderedData[userIndex_1].Reader2StartedOn ||
                        orderedData[userIndex_1].StartedOn != orderedData[userIndex_1].Reader3StartedOn ||
                        orderedData[userIndex_1].StartedOn != orderedData[userIndex_1].Reader4StartedOn ||
                        orderedData[userIndex_1].StartedOn != orderedData[userIndex_1].Reader5StartedOn ||
                        orderedData[userIndex_1].StartedOn != orderedData[userIndex_1].Reader6StartedOn ||
                        orderedData[userIndex_1].StartedOn != orderedData[userIndex_1].Reader7StartedOn ||
                        orderedData[userIndex_1].StartedOn != orderedData[userIndex_1].Reader8StartedOn ||
                        orderedData[userIndex_1].ExpiresOn != orderedData[userIndex_1].Reader1ExpiresOn ||
                        orderedData[userIndex_1].ExpiresOn != orderedData[userIndex_1].Reader2ExpiresOn ||
                        orderedData[userIndex_1].ExpiresOn != orderedData[userIndex_1].Reader3ExpiresOn ||
                        orderedData[userIndex_1].ExpiresOn != orderedData[userIndex_1].Reader4ExpiresOn ||
                        orderedData[userIndex_1].ExpiresOn != orderedData[userIndex_1].Reader5ExpiresOn ||
                        orderedData[userIndex_1].ExpiresOn != orderedData[userIndex_1].Reader6ExpiresOn ||
                        orderedData[userIndex_1].ExpiresOn != orderedData[userIndex_1].Reader7ExpiresOn ||
                        orderedData[userIndex_1].ExpiresOn != orderedData[userIndex_1].Reader8ExpiresOn)
                    {
                        userOptions |= UserOptions.UserValidPeriodPerReader;
                        hasEnhancedUserData = true;
                    }

                    DateTime? startDate = orderedData[userIndex_1].StartedOn;
                    DateTime? expireDate = orderedData[userIndex_1].ExpiresOn;
                    // Reader 1's window goes into the main record, narrowed to its overlap with
                    // the user window: the later start here and the earlier expiry below. Masters
                    // skip this and keep their own dates.
                    if ((userOptions.HasFlag(UserOptions.UserValidPeriodPerReader) && orderedData[userIndex_1].IsMaster == false) &&
                        (orderedData[userIndex_1].Reader1StartedOn != null && ((orderedData[userIndex_1].StartedOn == null) || (orderedData[userIndex_1].Reader1StartedOn.Value > orderedData[userIndex_1].StartedOn))))
                    {
                        startDate = orderedData[userIndex_1].Reader1StartedOn;
                    }

                    if ((userOptions.HasFlag(UserOptions.UserValidPeriodPerReader) && orderedData[userIndex_1].IsMaster == false) &&
                        (orderedData[userIndex_1].Reader1ExpiresOn != null && ((orderedData[userIndex_1].ExpiresOn == null) || (orderedData[userIndex_1].Reader1ExpiresOn.Value < orderedData[userIndex_1].ExpiresOn))))
                    {
                        expireDate = orderedData[userIndex_1].Reader1ExpiresOn;
                    }

                    // A missing start is stored as 1 January 2012 with no time-zone conversion; a
                    // given start is treated as UTC and converted to site time.
                    if (startDate == null)
                        startDate = new DateTime(2012, 1, 1);
                    else
                        startDate = TimeZoneInfo.ConvertTimeFromUtc(startDate.Value, siteTimeZone);

                    uint securityInfo = 0;
                    // Packs the date into 24 bits: year − 2000 (0 for 2000 or earlier) above month
                    // (4 bits), day (5), hour (5) and minute / 10 (3). For example, 2024-03-15
                    // 14:37 gives 24<<17 | 3<<13 | 15<<8 | 14<<3 | 3 = 0x306F73, stored as 73 6F
                    // 30.
                    if (startDate.Value.Year > 2000)
                        securityInfo = (byte)(startDate.Value.Year - 2000);
                    securityInfo = securityInfo << 4;
                    securityInfo = securityInfo | (uint)(byte)startDate.Value.Month;
                    securityInfo = securityInfo << 5;
                    securityInfo = securityInfo | (uint)(byte)startDate.Value.Day;
                    securityInfo = securityInfo << 5;
                    securityInfo = securityInfo | (uint)(byte)startDate.Value.Hour;
                    securityInfo = securityInfo << 3;
                    securityInfo = securityInfo | (uint)(byte)(startDate.Value.Minute / 10);

                    userTableRawByte[offset++] = (byte)securityInfo;
                    userTableRawByte[offset++] = (byte)(securityInfo >> 8);
                    userTableRawByte[offset++] = (byte)(securityInfo >> 16);

                    //anti-passback, double custody flags
                    if (orderedData[userIndex_1].FirstCardInEnabled) userOptions |= UserOptions.FirstCardIn;
                    if (orderedData[userIndex_1].HandicapOpener) userOptions |= UserOptions.HandicapEnabled;
                    if (orderedData[userIndex_1].CanDisengageEmergencyAlarm) userOptions |= UserOptions.DisengageEmergencyAlarm;

                    // The options byte is written only now, after the start date, so it carries
                    // these flags as well as the per-reader flag set earlier.
                    userOptions |= UserOptions.USER_ENABLED;
                    userTableRawByte[offset++] = (byte)(short)userOptions;

                    // A missing expiry becomes 1 January 2099, again without conversion; otherwise
                    // it is packed the same way as the start date.
                    if (expireDate == null)
                        expireDate = new DateTime(2099, 1, 1);
                    else
                        expireDate = TimeZoneInfo.ConvertTimeFromUtc(expireDate.Value, siteTimeZone);
                    securityInfo = 0;
                    if (expireDate.Value.Year > 2000)
                        securityInfo = (byte)(expireDate.Value.Year - 2000);
                    securityInfo = securityInfo << 4;
                    securityInfo = securityInfo | (uint)(byte)expireDate.Value.Month;
                    securityInfo = securityInfo << 5;
                    securityInfo = securityInfo | (uint)(byte)expireDate.Value.Day;
                    securityInfo = securityInfo << 5;
                    securityInfo = securityInfo | (uint)(byte)expireDate.Value.Hour;
                    securityInfo = securityInfo << 3;
                    securityInfo = securityInfo | (uint)(byte)(expireDate.Value.Minute / 10);

                    userTableRawByte[offset++] = (byte)securityInfo;
                    userTableRawByte[offset++] = (byte)(securityInfo >> 8);
                    userTableRawByte[offset++] = (byte)(securityInfo >> 16);

                    // The PIN is written as 4 little-endian bytes.
                    var userPin = (uint)orderedData[userIndex_1].UserPinNumber.Value;
                    securityInfo = userPin;
                    userTableRawByte[offset++] = (byte)securityInfo;
                    userTableRawByte[offset++] = (byte)(securityInfo >> 8);
                    userTableRawByte[offset++] = (byte)(securityInfo >> 16);
                    userTableRawByte[offset++] = (byte)(securityInfo >> 24);

                    // Schedule and holiday-group bytes become 0 when the value is null or
                    // negative; larger values keep only their low byte.
                    userTableRawByte[offset++] = (byte)(orderedData[userIndex_1].TimeZoneReader1 < 0 || !orderedData[userIndex_1].TimeZoneReader1.HasValue ? 0 : orderedData[userIndex_1].TimeZoneReader1.Value);
                    userTableRawByte[offset++] = (byte)(orderedData[userIndex_1].TimeZoneReader2 < 0 || !orderedData[userIndex_1].TimeZoneReader2.HasValue ? 0 : orderedData[userIndex_1].TimeZoneReader2.Value);
                    userTableRawByte[offset++] = (byte)(orderedData[userIndex_1].TimeZoneReader3 < 0 || !orderedData[userIndex_1].TimeZoneReader3.HasValue ? 0 : orderedData[userIndex_1].TimeZoneReader3.Value);
                    userTableRawByte[offset++] = (byte)(orderedData[userIndex_1].TimeZoneReader4 < 0 || !orderedData[userIndex_1].TimeZoneReader4.HasValue ? 0 : orderedData[userIndex_1].TimeZoneReader4.Value);
                    userTableRawByte[offset++] = (byte)(orderedData[userIndex_1].TimeZoneReader5 < 0 || !orderedData[userIndex_1].TimeZoneReader5.HasValue ? 0 : orderedData[userIndex_1].TimeZoneReader5.Value);
                    userTableRawByte[offset++] = (byte)(orderedData[userIndex_1].TimeZoneReader6 < 0 || !orderedData[userIndex_1].TimeZoneReader6.HasValue ? 0 : orderedData[userIndex_1].TimeZoneReader6.Value);
                    userTableRawByte[offset++] = (byte)(orderedData[userIndex_1].TimeZoneReader7 < 0 || !orderedData[userIndex_1].TimeZoneReader7.HasValue ? 0 : orderedData[userIndex_1].TimeZoneReader7.Value);
                    userTableRawByte[offset++] = (byte)(orderedData[userIndex_1].TimeZoneReader8 < 0 || !orderedData[userIndex_1].TimeZoneReader8.HasValue ? 0 : orderedData[userIndex_1].TimeZoneReader8.Value);

                    userTableRawByte[offset++] = (byte)(orderedData[userIndex_1].UserHolidayGroupReader1 < 0 || !orderedData[userIndex_1].UserHolidayGroupReader1.HasValue ? 0 : orderedData[userIndex_1].UserHolidayGroupReader1.Value);
                    userTableRawByte[offset++] = (byte)(orderedData[userIndex_1].UserHolidayGroupReader2 < 0 || !orderedData[userIndex_1].UserHolidayGroupReader2.HasValue ? 0 : orderedData[userIndex_1].UserHolidayGroupReader2.Value);
                    userTableRawByte[offset++] = (byte)(orderedData[userIndex_1].UserHolidayGroupReader3 < 0 || !orderedData[userIndex_1].UserHolidayGroupReader3.HasValue ? 0 : orderedData[userIndex_1].UserHolidayGroupReader3.Value);
                    userTableRawByte[offset++] = (byte)(orderedData[userIndex_1].UserHolidayGroupReader4 < 0 || !orderedData[userIndex_1].UserHolidayGroupReader4.HasValue ? 0 : orderedData[userIndex_1].UserHolidayGroupReader4.Value);
                    userTableRawByte[offset++] = (byte)(orderedData[userIndex_1].UserHolidayGroupReader5 < 0 || !orderedData[userIndex_1].UserHolidayGroupReader5.HasValue ? 0 : orderedData[userIndex_1].UserHolidayGroupReader5.Value);
                    userTableRawByte[offset++] = (byte)(orderedData[userIndex_1].UserHolidayGroupReader6 < 0 || !orderedData[userIndex_1].UserHolidayGroupReader6.HasValue ? 0 : orderedData[userIndex_1].UserHolidayGroupReader6.Value);
                    userTableRawByte[offset++] = (byte)(orderedData[userIndex_1].UserHolidayGroupReader7 < 0 || !orderedData[userIndex_1].UserHolidayGroupReader7.HasValue ? 0 : orderedData[userIndex_1].UserHolidayGroupReader7.Value);
                    userTableRawByte[offset++] = (byte)(orderedData[userIndex_1].UserHolidayGroupReader8 < 0 || !orderedData[userIndex_1].UserHolidayGroupReader8.HasValue ? 0 : orderedData[userIndex_1].UserHolidayGroupReader8.Value);
                    
                    // A null action is stored as 255.
                    userTableRawByte[offset++] = (byte)(orderedData[userIndex_1].ActionReader1 ?? 255);
                    userTableRawByte[offset++] = (byte)(orderedData[userIndex_1].ActionReader2 ?? 255);
                    userTableRawByte[offset++] = (byte)(orderedData[userIndex_1].ActionReader3 ?? 255);
                    userTableRawByte[offset++] = (byte)(orderedData[userIndex_1].ActionReader4 ?? 255);
                    userTableRawByte[offset++] = (byte)(orderedData[userIndex_1].ActionReader5 ?? 255);
                    userTableRawByte[offset++] = (byte)(orderedData[userIndex_1].ActionReader6 ?? 255);
                    userTableRawByte[offset++] = (byte)(orderedData[userIndex_1].ActionReader7 ?? 255);
                    userTableRawByte[offset++] = (byte)(orderedData[userIndex_1].ActionReader8 ?? 255);

                    // Fixed trailer FF FF 00 00 FF FF FF FF; its two 00 bytes make record byte 43
                    // the last non-0xFF byte, which fixes the word count later.
                    userTableRawByte[offset++] = byte.MaxValue;
                    userTableRawByte[offset++] = byte.MaxValue;
                    userTableRawByte[offset++] = byte.MinValue;
                    userTableRawByte[offset++] = byte.MinValue;
                    userTableRawByte[offset++] = byte.MaxValue;
                    userTableRawByte[offset++] = byte.MaxValue;
                    userTableRawByte[offset++] = byte.MaxValue;
                    userTableRawByte[offset++] = byte.MaxValue;

                    //Validate sectors with Enhanced User Data
                    if (userOptions.HasFlag(UserOptions.UserValidPeriodPerReader))
                    {
                        // Readers 2 to 8 each get a start and then an expiry, 3 bytes each (42
                        // bytes). Masters pass null, so their slots stay 0xFF, and each helper
                        // advances 3 bytes whether or not it writes.
                        SetStartDate(ref enhancedDataOffset, orderedData[userIndex_1].StartedOn, siteTimeZone, orderedData[userIndex_1].IsMaster ? null : orderedData[userIndex_1].Reader2StartedOn);
                        SetExpireDate(ref enhancedDataOffset, orderedData[userIndex_1].ExpiresOn, siteTimeZone, orderedData[userIndex_1].IsMaster ? null : orderedData[userIndex_1].Reader2ExpiresOn);
                        SetStartDate(ref enhancedDataOffset, orderedData[userIndex_1].StartedOn, siteTimeZone, orderedData[userIndex_1].IsMaster ? null : orderedData[userIndex_1].Reader3StartedOn);
                        SetExpireDate(ref enhancedDataOffset, orderedData[userIndex_1].ExpiresOn, siteTimeZone, orderedData[userIndex_1].IsMaster ? null : orderedData[userIndex_1].Reader3ExpiresOn);
                        SetStartDate(ref enhancedDataOffset, orderedData[userIndex_1].StartedOn, siteTimeZone, orderedData[userIndex_1].IsMaster ? null : orderedData[userIndex_1].Reader4StartedOn);
                        SetExpireDate(ref enhancedDataOffset, orderedData[userIndex_1].ExpiresOn, siteTimeZone, orderedData[userIndex_1].IsMaster ? null : orderedData[userIndex_1].Reader4ExpiresOn);
                        SetStartDate(ref enhancedDataOffset, orderedData[userIndex_1].StartedOn, siteTimeZone, orderedData[userIndex_1].IsMaster ? null : orderedData[userIndex_1].Reader5StartedOn);
                        SetExpireDate(ref enhancedDataOffset, orderedData[userIndex_1].ExpiresOn, siteTimeZone, orderedData[userIndex_1].IsMaster ? null : orderedData[userIndex_1].Reader5ExpiresOn);
                        SetStartDate(ref enhancedDataOffset, orderedData[userIndex_1].StartedOn, siteTimeZone, orderedData[userIndex_1].IsMaster ? null : orderedData[userIndex_1].Reader6StartedOn);
                        SetExpireDate(ref enhancedDataOffset, orderedData[userIndex_1].ExpiresOn, siteTimeZone, orderedData[userIndex_1].IsMaster ? null : orderedData[userIndex_1].Reader6ExpiresOn);
                        SetStartDate(ref enhancedDataOffset, orderedData[userIndex_1].StartedOn, siteTimeZone, orderedData[userIndex_1].IsMaster ? null : orderedData[userIndex_1].Reader7StartedOn);
                        SetExpireDate(ref enhancedDataOffset, orderedData[userIndex_1].ExpiresOn, siteTimeZone, orderedData[userIndex_1].IsMaster ? null : orderedData[userIndex_1].Reader7ExpiresOn);
                        SetStartDate(ref enhancedDataOffset, orderedData[userIndex_1].StartedOn, siteTimeZone, orderedData[userIndex_1].IsMaster ? null : orderedData[userIndex_1].Reader8StartedOn);
                        SetExpireDate(ref enhancedDataOffset, orderedData[userIndex_1].ExpiresOn, siteTimeZone, orderedData[userIndex_1].IsMaster ? null : orderedData[userIndex_1].Reader8ExpiresOn);

                        // Flags the sector holding the slot's last byte; since (offset − 1) / 256
                        // equals (bank << 7) + sector, the image offset indexes the counter array
                        // directly.
                        numOfValidWordsInSector[(int)((enhancedDataOffset - 1) / SECTOR_SIZE)] = 1;
                    }

                    //Validate sector
                    numOfValidWordsInSector[(int)((offset - 1) / SECTOR_SIZE)] = 1;
                } //  for site_index

                // The main record's sector was flagged the same way; the loop then moves to the
                // next run of users and the next index entry.
                userIndex += (int)siteCodeCount;
                flash1SiteCodes++;
            }

            //
            //Write SITE CODE configuration
            //
            const int base_addr = SITE_CODE_BANK * BANK_SIZE;
            // Index entries are 8 bytes apart from the start of bank 198 (198 × 32768); each one
            // flags its own sector.
            byteIndex = (uint)base_addr;
            uindex = byteIndex;
            for (j = 0; j < totalSiteCodes; j++)
            {
                if (siteCodeArray[j].BankNum == 255)
                    break;

                byteIndex = (uint)(base_addr + 8 * j);
                uindex = byteIndex;
                numOfValidWordsInSector[(int)(uindex / SECTOR_SIZE)] = 1;
                userTableRawByte[uindex++] = (byte)siteCodeArray[j].SiteCode;
                userTableRawByte[uindex++] = (byte)(siteCodeArray[j].SiteCode >> 8);
                userTableRawByte[uindex++] = (byte)siteCodeArray[j].BankNum;
                userTableRawByte[uindex++] = (byte)(siteCodeArray[j].BankNum >> 8);
                userTableRawByte[uindex++] = (byte)siteCodeArray[j].NumOfSiteCodeUsers;
                userTableRawByte[uindex++] = (byte)(siteCodeArray[j].NumOfSiteCodeUsers >> 8);
                userTableRawByte[uindex++] = (byte)(siteCodeArray[j].NumOfSiteCodeUsers >> 16);
                userTableRawByte[uindex++] = (byte)(siteCodeArray[j].NumOfSiteCodeUsers >> 24);
            }

            // From here on, packet generation covers banks 0 to 198, or 0 to 396 when any user has
            // per-reader dates.
            bank_Count_Flash1 = hasEnhancedUserData ? BANK_COUNT_TOTAL_FLASH1 : BANK_COUNT_FLASH1;

            // In FLASH1 valid bytes are identified in Record-0 of each sequential sector
            for (int bankIndex = 0; bankIndex < BANK_COUNT_FLASH1; bankIndex++)
            {
                var numSectorsOfBank = (byte)0;
                for (int sectorIndex = 0; sectorIndex < SECTOR_COUNT_MAX; sectorIndex++)
                {
                    // User banks count only the run of flagged sectors from sector 0 and stop at
                    // the first unflagged one, which matches records written one after another.
                    if (numOfValidWordsInSector[(bankIndex << 7) + sectorIndex] == 1)
                    {
                        numSectorsOfBank++;

                        // Scans down from byte 255 for the last non-0xFF byte; an all-0xFF sector
                        // ends at 0 and gets 1 word.
                        for (uindex = SECTOR_SIZE - 1; uindex > 0; uindex--)
                            if (userTableRawByte[(bankIndex << 15) + (sectorIndex << 8) + (int)uindex] != 0xFF)
                                break;

                        // The word count covers bytes 0 to uindex, rounded up to even. For
                        // example, four records whose last non-0xFF byte is 192 + 43 = 235 give
                        // 235 / 2 + 1 = 118 words (236 bytes), and one record gives 43 / 2 + 1 =
                        // 22 words.
                        numOfValidWordsInSector[(bankIndex << 7) + sectorIndex] = (byte)((uindex >> 1) + 1);
                    }
                    else
                        break;
                }
                numOfValidSectorsInBank[bankIndex] = numSectorsOfBank;
            }

            // In FLASH2 valid bytes are identified in Record-0 of each sequential sector
            if (hasEnhancedUserData)
            {
                // Per-reader banks count every flagged sector, gaps included, because a slot is
                // flagged only for users whose reader dates differ.
                for (int bankIndex = BANK_COUNT_FLASH1; bankIndex < BANK_COUNT_TOTAL_FLASH1; bankIndex++)
                {
                    var numSectorsOfBank = (byte)0;
                    for (int sectorIndex = 0; sectorIndex < SECTOR_COUNT_MAX; sectorIndex++)
                    {
                        if (numOfValidWordsInSector[(bankIndex << 7) + sectorIndex] == 1)
                        {
                            numSectorsOfBank++;
                            for (uindex = SECTOR_SIZE - 1; uindex > 0; uindex--)
                            {
                                if (userTableRawByte[(bankIndex << 15) + (sectorIndex << 8) + (int)uindex] != 0xFF)
                                    break;
                            }
                            numOfValidWordsInSector[(bankIndex << 7) + sectorIndex] = (byte)((uindex >> 1) + 1);
                        }
                    }
                    numOfValidSectorsInBank[bankIndex] = numSectorsOfBank;
                }
            }

            // Ensure in each bank the sectors are sequential
            if (hasEnhancedUserData)
            {
                // Fills gaps so each bank's sectors run from 0 without holes, as
                // GetTheNextBankSector requires; an unflagged sector before the last counted one
                // gets a count of 1, i.e. one 0xFF word.
                for (int bankIndex = BANK_COUNT_FLASH1; bankIndex < BANK_COUNT_TOTAL_FLASH1; bankIndex++)
                {
                    if (numOfValidSectorsInBank[bankIndex] != 0)
                    {
                        var numSectorsOfBank = (byte)0;
                        var sectorCounter = (byte)0;
                        for (int sectorIndex = 0; sectorIndex < SECTOR_COUNT_MAX; sectorIndex++)
                        {
                            if (numOfValidWordsInSector[(bankIndex << 7) + sectorIndex] != 0)
                            {
                                sectorCounter++;
                                // For example, flagged sectors 0 and 3 give a count of 2; sectors
                                // 1 and 2 are set to 1, the loop stops at sector 3, and the count
                                // becomes 4.
                                if (sectorCounter == numOfValidSectorsInBank[bankIndex])
                                {
                                    break;
                                }
                            }
                            else
                            {
                                numOfValidWordsInSector[(bankIndex << 7) + sectorIndex] = 1;
                                numSectorsOfBank++;
                            }
                        }
                        numOfValidSectorsInBank[bankIndex] += numSectorsOfBank;
                    }
                }
            }

            // Finds the highest bank below bank_Count_Flash1 with sectors to send and the index of
            // its last sector, taking the sectors to run from 0.
            lastBankNumber = 0;
            lastSectorNumberOfTheLastBank = 0;
            for (int bankIndex = bank_Count_Flash1 - 1; bankIndex >= 0; bankIndex--)
            {
                if (numOfValidSectorsInBank[bankIndex] != 0)
                {
                    lastBankNumber = (ushort)bankIndex;
                    lastSectorNumberOfTheLastBank = (byte)(numOfValidSectorsInBank[bankIndex] - 1);
                    break;
                }
            }
        }

        /// <summary>
        /// Writes one reader's 3-byte start date at byteIndex and always advances it by 3. A null
        /// date leaves the bytes at 0xFF. Otherwise the UTC date is converted to site time, raised
        /// to referenceDate if that is later, and packed like the main record dates; referenceDate
        /// is converted to site time the same way.
        /// </summary>
        void SetStartDate(ref uint byteIndex, DateTime? referenceDate, TimeZoneInfo siteTimeZone, DateTime? date)
        {
            int encoded = 0;
            if (date == null)
            {
                byteIndex += 3;
            }
            else
            {
                date = TimeZoneInfo.ConvertTimeFromUtc(date.Value, siteTimeZone);
                if (referenceDate != null)
                    referenceDate = TimeZoneInfo.ConvertTimeFromUtc(referenceDate.Value, siteTimeZone);

                if ((referenceDate != null) && (referenceDate > date))
                    date = referenceDate;

                if (date.Value.Year > 2000)
                    encoded = (byte)(date.Value.Year - 2000);
                encoded = encoded << 4;
                encoded = encoded | (byte)date.Value.Month;
                encoded = encoded << 5;
                encoded = encoded | (byte)date.Value.Day;
                encoded = encoded << 5;
                encoded = encoded | (byte)date.Value.Hour;
                encoded = encoded << 3;
                encoded = encoded | (ushort)(date.Value.Minute / 10);

                // A date equal to the user-wide one is not written, so the slot stays 0xFF.
                if (referenceDate != date.Value)
                {
                    userTableRawByte[byteIndex++] = (byte)encoded;
                    userTableRawByte[byteIndex++] = (byte)(encoded >> 8);
                    userTableRawByte[byteIndex++] = (byte)(encoded >> 16);
                }
                else
                {
                    byteIndex += 3;
                }
            }
        }

        /// <summary>
        /// Works like SetStartDate but for an expiry: referenceDate replaces the date when it is
        /// earlier, so the stored value is the earlier of the two, and an equal value leaves the
        /// slot at 0xFF.
        /// </summary>
        void SetExpireDate(ref uint byteIndex, DateTime? referenceDate, TimeZoneInfo siteTimeZone, DateTime? date)
        {
            int encoded = 0;
            if (date == null)
            {
                byteIndex += 3;
            }
            else
            {
                date = TimeZoneInfo.ConvertTimeFromUtc(date.Value, siteTimeZone);
                if (referenceDate != null)
                    referenceDate = TimeZoneInfo.ConvertTimeFromUtc(referenceDate.Value, siteTimeZone);

                if ((referenceDate != null) && (referenceDate < date))
                    date = referenceDate;

                if (date.Value.Year > 2000)
                    encoded = (byte)(date.Value.Year - 2000);
                encoded = encoded << 4;
                encoded = encoded | (byte)date.Value.Month;
                encoded = encoded << 5;
                encoded = encoded | (byte)date.Value.Day;
                encoded = encoded << 5;
                encoded = encoded | (byte)date.Value.Hour;
                encoded = encoded << 3;
                encoded = encoded | (ushort)(date.Value.Minute / 10);

                if (referenceDate != date.Value)
                {
                    userTableRawByte[byteIndex++] = (byte)encoded;
                    userTableRawByte[byteIndex++] = (byte)(encoded >> 8);
                    userTableRawByte[byteIndex++] = (byte)(encoded >> 16);
                }
                else
                {
                    byteIndex += 3;
                }
            }
        }
    }
}
