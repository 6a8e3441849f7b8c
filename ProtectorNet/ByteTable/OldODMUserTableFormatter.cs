/*
 * Builds the Gen-I user table image in memory and slices it into upload packets. PopulateDataArray
 * groups the ordered user records by site code, reserves whole 0x8000-byte banks for each code
 * among banks 0–97, writes a 32-byte record per user, and writes a 4-byte entry per site code into
 * banks 98–105. It then trims each written sector to its used 16-bit words and stores how many
 * sectors each bank has. GetTablePackets reads those counts through GetTheNextBankSector and emits
 * one packet per non-empty sector, so it needs PopulateDataArray to have run first. The arrays are
 * put in their empty state only by the constructor, and nothing here resets them.
 */
using ProtectorNet.Controllers;
using ProtectorNet.Database;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// Gen-I supports 64K unique site codes
    /// Sector is the basic unit we can store in the table. 
    /// Each sector is 256 bytes(128 words).
    /// The format of site code is BankNumber[1]NumofSites[3] 
    /// 
    /// Note: It is advisable to setup multiple dummy users first and add users to the middle of the user table
    /// This is because firmware operates using binary search algorithm. When a user is added to the table, the 
    /// firmware does select binary to find the free space and splits the bank to accommodate the new user. A full
    /// bank requires splitting many times, which could potentially cause timeout between the panel and the server.
    /// A 50% full bank will cut the binary split iteration down to a bit less than half. This will be quicker.
    /// </summary>
    public class OldODMUserTableFormatter : MultiBankTableFormatter<ODMUserTable, ODMUserTableCollection>
    {
        public const int START_BANK = 0;
        /// <summary>
        /// Every bank is 128 sectors of 256 bytes (0x8000 bytes); 106 = 98 user banks plus 8
        /// site-code banks.
        /// </summary>
        public const int BANK_COUNT = 106;
        public const int UT_START_BANK = 0;
        public const int UT_BANK_COUNT = 98;
        /// <summary>
        /// The site-code table follows directly after the user banks, so it starts at bank 98.
        /// </summary>
        public const int SCT_START_BANK = UT_BANK_COUNT;
        public const int SCT_BANK_COUNT = 8;
        /// <summary>
        /// Highest bank with sectors across all 106 banks and the index of its last sector, both
        /// set at the end of PopulateDataArray.
        /// </summary>
        protected byte lastBankNumber;
        protected byte lastSectorNumberOfTheLastBank;
        /// <summary>
        /// Same pair as above but limited to the user banks 0–97.
        /// </summary>
        protected byte lastBankNumber2;
        protected byte lastSectorNumberOfTheLastBank2; 
        /// <summary>
        /// One entry per 16-bit site code, indexed by the code itself; a bankNum of 0xff marks a
        /// code that has no users.
        /// </summary>
        protected SiteCodeFormat[] siteCodeArray = new SiteCodeFormat[65536];
        /// <summary>
        /// 0x200 * 128 * 53 equals 106 * 0x8000, so byte offset = bank * 0x8000 + sector * 256 +
        /// byte; unused bytes hold 0xff.
        /// </summary>
        protected byte[] userTableRawByte = new byte[(0x200 * 128 * 53)];
        protected byte[] userNameTableRawByte = new byte[(0x200 * 128 * 53)];
        /// <summary>
        /// Per bank, how many sectors counted from sector 0 are sent.
        /// </summary>
        protected byte[] numOfValidSectorsInBank = new byte[128];
        /// <summary>
        /// Indexed bank * 128 + sector; PopulateDataArray first stores 1 as a 'sector written'
        /// flag, then replaces it with the number of 16-bit words to send (1–128).
        /// </summary>
        protected byte[] numOfValidWordsInSector = new byte[128 * 128];
        /// <summary>
        /// Paired with userNameTableRawByte in the same flag-then-count way.
        /// </summary>
        protected byte[] numOfValidWordsInSector2 = new byte[128 * 128];


        public OldODMUserTableFormatter(uint panelId)
            : base(panelId)
        {
            for (int i = 0; i < 65536; i++)
            {
                siteCodeArray[i].bankNum = 0xff;
                // 0x00ffffff fills exactly the 24 bits of the count that the site-code table
                // stores.
                siteCodeArray[i].numOfSiteCodeUsers = 0x00ffffff;
            }

            // Every bank, including the site-code banks, starts as 0xff, which the trimming passes
            // in PopulateDataArray read as unused space.
            for (int i = 0; i < OldODMUserTableFormatter.BANK_COUNT; i++)
            {
                for (int j = 0; j < 128; j++)
                {
                    for (int k = 0; k < 256; k++)
                    {
                        this.userTableRawByte[0x8000 * i + 0x100 * j + k] = 0xff;
                        this.userNameTableRawByte[0x8000 * i + 0x100 * j + k] = 0xff;
                    }
                }
            }

            for (int i = 0; i < 128; i++)
            {
                this.numOfValidSectorsInBank[i] = 0;
                for (int j = 0; j < 128; j++)
                {
                    this.numOfValidWordsInSector[i * 128 + j] = 0;
                    this.numOfValidWordsInSector2[i * 128 + j] = 0;
                }
            }
        }

        /// <summary>
        /// Emits one TablePacket per sector with a non-zero word count, in bank order and then
        /// sector order. Each payload header is bank, sector, the bank's sector count and the
        /// sector's word count, followed by words * 2 raw bytes from the start of that sector.
        /// Example: bank 2, sector 1 with 80 words gives the header {2, 1, n, 80} and 160 bytes
        /// copied from offset 2 * 0x8000 + 256.
        /// </summary>
        public override IEnumerable<TablePacket> GetTablePackets()
        {
            byte bank = 0;
            byte sector = 0;
            var result = new List<TablePacket>();

            // get first bank sector
            Tuple<byte, byte> bankSector = null;

            // The number advances on every visited position, including an empty bank 0 sector 0
            // that adds no packet, in which case the first packet is numbered 2.
            uint packetNumber = 1;
            do
            {
                // bankSector is null only on the first pass, so the walk starts at bank 0, sector
                // 0.
                if (bankSector != null)
                {
                    bank = bankSector.Item1;
                    sector = bankSector.Item2;
                }

                // After PopulateDataArray every position GetTheNextBankSector returns has words,
                // so this test only filters the starting bank 0, sector 0.
                if (this.numOfValidWordsInSector[bank * 128 + sector] != 0)
                {
                    TablePacket tablePacket = new TablePacket(
                                                  this.PanelId,
                                                  (ServerPacketType)0x50,
                                                  (PanelPacketType)0x50,
                                                  (PanelPacketType)0x51,
                                                  packetNumber);

                    byte[] payloadHeaderBuffer = new byte[] {
                            bank,
                            sector,
                            this.numOfValidSectorsInBank[bank],
                            this.numOfValidWordsInSector[bank * 128 + sector] };

                    tablePacket.InitPayloadBuffer(
                        payloadHeaderBuffer.Length,
                        this.numOfValidWordsInSector[bank * 128 + sector]*2);

                    // Only the trimmed prefix of the sector is sent; the 0xff tail after the word
                    // count stays behind.
                    byte[] payloadBuffer = new byte[this.numOfValidWordsInSector[bank * 128 + sector] * 2];
                    for (int i = 0; i < payloadBuffer.Length; i++)
                        payloadBuffer[i] = userTableRawByte[(bank * 0x8000) + (sector * 256) + i];
                    tablePacket.SetPayloadHeader(payloadHeaderBuffer);
                    tablePacket.SetPayload(payloadBuffer);
                    tablePacket.SetPacketIdentifiers(packetNumber, bank, sector);

                    result.Add(tablePacket);
                }

                // this part of the code advances to the next bank and sector
                var nextBankSector = this.GetTheNextBankSector(bank, sector);

                // check to see if next table sector is the same as its current sector
                if (nextBankSector != null
                    && bankSector != null
                    && nextBankSector.Item1 == bankSector.Item1
                    && nextBankSector.Item2 == bankSector.Item2)
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");

                // A null from GetTheNextBankSector ends the loop once no later bank has sectors.
                bankSector = nextBankSector;
                packetNumber++;
            }
            while (bankSector != null);
            return result;
        }

        /// <summary>
        /// Returns the position after (bank, sector), or null when none is left. It first tries the
        /// next sector of the same bank while that sector is inside numOfValidSectorsInBank and has
        /// words; otherwise it returns sector 0 of the next bank whose sector count is non-zero.
        /// Example: with bank 0 holding 3 sectors and banks 1–97 empty, (0, 2) moves to (98, 0)
        /// when the site-code table has sectors.
        /// </summary>
        public Tuple<byte, byte> GetTheNextBankSector(byte bank, byte sector)
        {
            if (bank >= OldODMUserTableFormatter.BANK_COUNT)
                return null;

            // A sector inside the count that has no words falls through to the next bank, so a
            // bank's sectors must be non-empty from 0 onward; PopulateDataArray keeps this by
            // stopping at the first gap in user banks and bridging gaps in site-code banks.
            if (this.numOfValidSectorsInBank[bank] > sector + 1)
            {
                sector++;
                if (this.numOfValidWordsInSector[bank * 128 + sector] != 0)
                {
                    return new Tuple<byte, byte>(bank, sector);
                }
            }

            bank++;
            sector = 0;
            if (bank >= OldODMUserTableFormatter.BANK_COUNT)
                return null;

            // bank is a byte, but the bound of 106 stops the increment before it could wrap.
            for (; bank < OldODMUserTableFormatter.BANK_COUNT; bank++)
            {
                if (this.numOfValidSectorsInBank[bank] != 0)
                    return new Tuple<byte, byte>(bank, sector);
            }

            return null;
        }

        /// <summary>
        /// Fills the table image from the user records and must run before GetTablePackets. Records
        /// with equal site codes must be adjacent in the AsOrdered sequence, because grouping only
        /// looks at runs. Throws InvalidOperationException when the site codes need more than the
        /// 98 user banks, and SiteCode.Value throws if a record has no site code. The StartedOn and
        /// ExpiresOn values in userArray are replaced with defaulted, site-local times.
        /// </summary>
        public override void PopulateDataArray(
            Guid tenantId,
            Customer customer,
            TimeZoneInfo siteTimeZone,
            ODMUserTableCollection data)
        {
            ODMUserTable[] userArray = data.AsOrdered().ToArray();
            // Starts at 1 for the first code and grows each time a run ends at a different code;
            // with no users it still reads 1.
            int siteCodeCount = 1;
            bool alarm = false;

            // for every sitecode in the user array
            int i, j;
            int len = userArray.Length;
            byte bankNum = 0;
            // First pass: gives each site code a starting bank and counts its users. j stops at
            // the first index with a different code, which becomes the start of the next run.
            for (i = 0; i < len; i = j)
            {
                uint count = 0;

                // set the bank number
                this.siteCodeArray[userArray[i].SiteCode.Value].bankNum = bankNum;
                count++;

                // get number of users for the same sitecode
                j = i + 1;
                while (j < len)
                {
                    if (userArray[j].SiteCode == userArray[i].SiteCode)
                    {
                        count++;
                    }
                    else
                    {
                        // not the same sitecode
                        siteCodeCount++;
                        break;
                    }

                    j++;
                }

                // store the number of users to the array
                this.siteCodeArray[userArray[i].SiteCode.Value].numOfSiteCodeUsers = count;

                // A bank holds 1024 records of 32 bytes, so a site code takes count / 1024 + 1
                // banks. Example: 1500 users starting at bank b put the next code at bank b + 2,
                // and exactly 1024 users also take 2 banks.
                bankNum += (byte)(count / 1024);
                // bankNum past 98 means the banks reserved so far run beyond bank 97, the last
                // user bank.
                if (++bankNum > OldODMUserTableFormatter.UT_BANK_COUNT)
                {
                    alarm = true;
                    break;
                }
            }

            if (siteCodeCount > 98 || alarm == true)
                throw new InvalidOperationException("Maximum Number Site Code and User Combinations has been exceeded");


            uint itemCount = 0;
            uint startSITENUM = 0;
            i = 0;

            uint v2;
            bool UnKnowCard = false;
            // Second pass: writes each site code's users one after another from its reserved bank,
            // 32 bytes each, running on into the following reserved banks when there are more than
            // 1024.
            while (i < len)
            {
                // gets number of users for the site code
                itemCount = siteCodeArray[userArray[i].SiteCode.Value].numOfSiteCodeUsers;

                // start offset of the bank
                startSITENUM = siteCodeArray[userArray[i].SiteCode.Value].bankNum * (uint)0x8000;

                // itemCount equals the run length from the first pass, so i + j stays on records
                // of one site code. Record layout: card (4), privilege flags and level (1), start
                // (3), options (1), expiry (3), PIN (4), then a time zone and holiday group for
                // each of readers 1–8 (16).
                for (j = 0; j < itemCount; j++)
                {
                    // Multi-byte values are stored little-endian, low byte first.
                    uint cardNumber = (uint)userArray[i + j].CardNumber;
                    this.userTableRawByte[startSITENUM++] = (byte)cardNumber;
                    this.userTableRawByte[startSITENUM++] = (byte)(cardNumber >> 8);
                    this.userTableRawByte[startSITENUM++] = (byte)(cardNumber >> 16);
                    this.userTableRawByte[startSITENUM++] = (byte)(cardNumber >> 24);

                    // The flags take the high nibble (bits 7–4), leaving the low four bits for the
                    // security level OR'd in below.
                    UserSecuritySettings usrSecuritySetting = 0x00;

                    if (userArray[i + j].IsMaster == true)
                        usrSecuritySetting |= UserSecuritySettings.IsMaster;

                    if (userArray[i + j].IsSupervisor == true)
                        usrSecuritySetting |= UserSecuritySettings.IsSupervisor;

                    if (userArray[i + j].IsSecurity == true)
                        usrSecuritySetting |= UserSecuritySettings.IsSecurity;

                    if (userArray[i + j].CanTripleSwipe == true)
                        usrSecuritySetting |= UserSecuritySettings.HasTripleSwipe;

                    int buf = (byte)usrSecuritySetting | userArray[i + j].SecurityLevel;
                    this.userTableRawByte[startSITENUM++] = (byte)buf;

                    // A missing start gets a fixed default before conversion.
                    if (userArray[i + j].StartedOn == null)
                        userArray[i + j].StartedOn = new DateTime(2012, 1, 1);

                    // The stored value is read as UTC and replaced by site-local time before
                    // packing.
                    userArray[i + j].StartedOn = TimeZoneInfo.ConvertTimeFromUtc(
                        userArray[i + j].StartedOn.Value,
                        siteTimeZone);

                    // Packs year - 2000 (0 for years up to 2000), month, day, hour and minute / 10
                    // into 7 + 4 + 5 + 5 + 3 = 24 bits, written as 3 bytes. Example: year offset
                    // 24, month 3, day 15, hour 13, minute 47 gives ((((24 << 4 | 3) << 5 | 15) <<
                    // 5 | 13) << 3) | 4 = 0x306F6C, stored as 6C 6F 30.
                    uint startCardTime = 0;
                    if (userArray[i + j].StartedOn.Value.Year > 2000)
                        startCardTime = (byte)(userArray[i + j].StartedOn.Value.Year - 2000);

                    startCardTime <<= 4;
                    startCardTime |= (byte)userArray[i + j].StartedOn.Value.Month;
                    startCardTime <<= 5;
                    startCardTime |= (byte)userArray[i + j].StartedOn.Value.Day;
                    startCardTime <<= 5;
                    startCardTime |= (byte)userArray[i + j].StartedOn.Value.Hour;
                    startCardTime <<= 3;
                    startCardTime |= (byte)(userArray[i + j].StartedOn.Value.Minute / 10);

                    this.userTableRawByte[startSITENUM++] = (byte)startCardTime;
                    this.userTableRawByte[startSITENUM++] = (byte)(startCardTime >> 8);
                    this.userTableRawByte[startSITENUM++] = (byte)(startCardTime >> 16);

                    // Bits 0–2 follow the user's options and bit 7 (enabled) is always set.
                    UserOptions userOptions = 0x00;
                    if (userArray[i + j].FirstCardInEnabled)
                        userOptions |= UserOptions.FirstCardIn;
                    if (userArray[i + j].HandicapOpener)
                        userOptions |= UserOptions.HandicapEnabled;
                    if (userArray[i + j].CanDisengageEmergencyAlarm)
                        userOptions |= UserOptions.DisengageEmergencyAlarm;

                    userOptions |= UserOptions.USER_ENABLED;

                    this.userTableRawByte[startSITENUM++] = (byte)userOptions;

                    // A missing expiry gets a fixed default, and the time is then converted and
                    // packed in the same way as the start.
                    if (userArray[i + j].ExpiresOn == null)
                        userArray[i + j].ExpiresOn = new DateTime(2099, 1, 1);

                    userArray[i + j].ExpiresOn = TimeZoneInfo.ConvertTimeFromUtc(
                        userArray[i + j].ExpiresOn.Value,
                        siteTimeZone);

                    uint endCardTime = 0;
                    if (userArray[i + j].ExpiresOn.Value.Year > 2000)
                        endCardTime = (byte)(userArray[i + j].ExpiresOn.Value.Year - 2000);

                    endCardTime <<= 4;
                    endCardTime |= (byte)userArray[i + j].ExpiresOn.Value.Month;
                    endCardTime <<= 5;
                    endCardTime |= (byte)userArray[i + j].ExpiresOn.Value.Day;
                    endCardTime <<= 5;
                    endCardTime |= (byte)userArray[i + j].ExpiresOn.Value.Hour;
                    endCardTime <<= 3;
                    endCardTime |= (byte)(userArray[i + j].ExpiresOn.Value.Minute / 10);

                    this.userTableRawByte[startSITENUM++] = (byte)endCardTime;
                    this.userTableRawByte[startSITENUM++] = (byte)(endCardTime >> 8);
                    this.userTableRawByte[startSITENUM++] = (byte)(endCardTime >> 16);

                    v2 = (uint)userArray[i + j].UserPinNumber;
                    this.userTableRawByte[startSITENUM++] = (byte)v2;
                    this.userTableRawByte[startSITENUM++] = (byte)(v2 >> 8);
                    this.userTableRawByte[startSITENUM++] = (byte)(v2 >> 16);
                    this.userTableRawByte[startSITENUM++] = (byte)(v2 >> 24);
                    // Each reader adds a time-zone byte and then a holiday-group byte; null or
                    // negative values become 0, and other values keep only their low byte.
                    if ((userArray[i + j].TimeZoneReader1 ?? 0) >= 0 && userArray[i + j].TimeZoneReader1 != null)
                        v2 = (byte)(userArray[i + j].TimeZoneReader1 ?? 0);
                    else
                        v2 = 0;

                    this.userTableRawByte[startSITENUM++] = (byte)v2;
                    if ((userArray[i + j].UserHolidayGroupReader1 ?? 0) >= 0 && userArray[i + j].UserHolidayGroupReader1 != null)
                        v2 = (byte)(userArray[i + j].UserHolidayGroupReader1 ?? 0);
                    else
                        v2 = 0;

                    this.userTableRawByte[startSITENUM++] = (byte)v2;

                    if ((userArray[i + j].TimeZoneReader2 ?? 0) >= 0 && userArray[i + j].TimeZoneReader2 != null)
                        v2 = (byte)(userArray[i + j].TimeZoneReader2 ?? 0);
                    else
                        v2 = 0;

                    this.userTableRawByte[startSITENUM++] = (byte)v2;
                    if ((userArray[i + j].UserHolidayGroupReader2 ?? 0) >= 0 && userArray[i + j].UserHolidayGroupReader2 != null)
                        v2 = (byte)(userArray[i + j].UserHolidayGroupReader2 ?? 0);
                    else
                        v2 = 0;

                    this.userTableRawByte[startSITENUM++] = (byte)v2;

                    if ((userArray[i + j].TimeZoneReader3 ?? 0) >= 0 && userArray[i + j].TimeZoneReader3 != null)
                        v2 = (byte)(userArray[i + j].TimeZoneReader3 ?? 0);
                    else
                        v2 = 0;

                    this.userTableRawByte[startSITENUM++] = (byte)v2;
                    if ((userArray[i + j].UserHolidayGroupReader3 ?? 0) >= 0 && userArray[i + j].UserHolidayGroupReader3 != null)
                        v2 = (byte)(userArray[i + j].UserHolidayGroupReader3 ?? 0);
                    else
                        v2 = 0;

                    this.userTableRawByte[startSITENUM++] = (byte)v2;

                    if ((userArray[i + j].TimeZoneReader4 ?? 0) >= 0 && userArray[i + j].TimeZoneReader4 != null)
                        v2 = (byte)(userArray[i + j].TimeZoneReader4 ?? 0);
                    else
                        v2 = 0;

                    this.userTableRawByte[startSITENUM++] = (byte)v2;
                    if ((userArray[i + j].UserHolidayGroupReader4 ?? 0) >= 0 && userArray[i + j].UserHolidayGroupReader4 != null)
                        v2 = (byte)(userArray[i + j].UserHolidayGroupReader4 ?? 0);
                    else
                        v2 = 0;

                    this.userTableRawByte[startSITENUM++] = (byte)v2;

                    if ((userArray[i + j].TimeZoneReader5 ?? 0) >= 0 && userArray[i + j].TimeZoneReader5 != null)
                        v2 = (byte)(userArray[i + j].TimeZoneReader5 ?? 0);
                    else
                        v2 = 0;

                    this.userTableRawByte[startSITENUM++] = (byte)v2;
                    if ((userArray[i + j].UserHolidayGroupReader5 ?? 0) >= 0 && userArray[i + j].UserHolidayGroupReader5 != null)
                        v2 = (byte)(userArray[i + j].UserHolidayGroupReader5 ?? 0);
                    else
                        v2 = 0;

                    this.userTableRawByte[startSITENUM++] = (byte)v2;

                    if ((userArray[i + j].TimeZoneReader6 ?? 0) >= 0 && userArray[i + j].TimeZoneReader6 != null)
                        v2 = (byte)(userArray[i + j].TimeZoneReader6 ?? 0);
                    else
                        v2 = 0;

                    this.userTableRawByte[startSITENUM++] = (byte)v2;
                    if ((userArray[i + j].UserHolidayGroupReader6 ?? 0) >= 0 && userArray[i + j].UserHolidayGroupReader6 != null)
                        v2 = (byte)(userArray[i + j].UserHolidayGroupReader6 ?? 0);
                    else
                        v2 = 0;

                    this.userTableRawByte[startSITENUM++] = (byte)v2;

                    if ((userArray[i + j].TimeZoneReader7 ?? 0) >= 0 && userArray[i + j].TimeZoneReader7 != null)
                        v2 = (byte)(userArray[i + j].TimeZoneReader7 ?? 0);
                    else
                        v2 = 0;

                    this.userTableRawByte[startSITENUM++] = (byte)v2;
                    if ((userArray[i + j].UserHolidayGroupReader7 ?? 0) >= 0 && userArray[i + j].UserHolidayGroupReader7 != null)
                        v2 = (byte)(userArray[i + j].UserHolidayGroupReader7 ?? 0);
                    else
                        v2 = 0;

                    this.userTableRawByte[startSITENUM++] = (byte)v2;

                    if ((userArray[i + j].TimeZoneReader8 ?? 0) >= 0 && userArray[i + j].TimeZoneReader8 != null)
                        v2 = (byte)(userArray[i + j].TimeZoneReader8 ?? 0);
                    else
                        v2 = 0;

                    this.userTableRawByte[startSITENUM++] = (byte)v2;
                    if ((userArray[i + j].UserHolidayGroupReader8 ?? 0) >= 0 && userArray[i + j].UserHolidayGroupReader8 != null)
                        v2 = (byte)(userArray[i + j].UserHolidayGroupReader8 ?? 0);
                    else
                        v2 = 0;

                    this.userTableRawByte[startSITENUM++] = (byte)v2;
                    // (startSITENUM - 1) / 256 is the global index bank * 128 + sector of the
                    // record's last byte, because banks lie 128 sectors apart; the 1 flags the
                    // sector for the trimming passes below. Records start bank-aligned and 8 fit
                    // in a sector, so none spans two sectors.
                    this.numOfValidWordsInSector[(startSITENUM - 1) / 256] = 1;
                    this.numOfValidWordsInSector2[(startSITENUM - 1) / 256] = 1;
                }

                // j equals itemCount here, so i moves to the first record of the next site code.
                i += j;
            }

            // Builds the site-code table in banks 98–105, where 1024 sectors of 64 four-byte
            // entries cover all 65536 codes. Because + binds tighter than >>, the index is (i *
            // 256 + j) >> 2 = i * 64 + j / 4. Example: site code 1000 = 15 * 64 + 40 sits in
            // sector 15 at byte 160.
            for (i = 0; i < 1024; i++)
            {
                for (j = 0; j < 256; j += 4)
                {
                    if (siteCodeArray[i * 256 + j >> 2].bankNum != 0xff)
                    {
                        // 98 * 128 + i runs on across banks 98–105, and 0x3100 * 256 = 98 * 0x8000
                        // is the same start in bytes.
                        this.numOfValidWordsInSector[98 * 128 + i] = 1;
                        // Each entry is the bank number followed by the low 3 bytes of the user
                        // count, little-endian; codes with no users keep 0xff.
                        this.userTableRawByte[0x3100 * 256 + i * 256 + j + 0] = siteCodeArray[i * 256 + j >> 2].bankNum;
                        this.userTableRawByte[0x3100 * 256 + i * 256 + j + 1] = (byte)siteCodeArray[i * 256 + j >> 2].numOfSiteCodeUsers;
                        this.userTableRawByte[0x3100 * 256 + i * 256 + j + 2] = (byte)(siteCodeArray[i * 256 + j >> 2].numOfSiteCodeUsers >> 8);
                        this.userTableRawByte[0x3100 * 256 + i * 256 + j + 3] = (byte)(siteCodeArray[i * 256 + j >> 2].numOfSiteCodeUsers >> 16);
                    }
                }
            }

            // Trims user banks 0–97: for each flagged sector it finds the last byte that is not
            // 0xff and turns its position into v2 / 2 + 1 words. Example: five records end at byte
            // 159, giving 80 words (160 bytes), and a full sector gives 128. Counting stops at the
            // first unflagged sector, so only sectors running on from 0 are sent.
            for (i = 0; i < 98; i++)
            {
                byte validSectorCount = 0;
                for (j = 0; j < 128; j++)
                {
                    if (this.numOfValidWordsInSector[i * 128 + j] == 1)
                    {
                        validSectorCount++;
                        // The scan never tests byte 0; if bytes 1–255 are all 0xff, v2 ends at 0
                        // and one word is kept.
                        for (v2 = 255; v2 != 0; v2--)
                        {
                            if (this.userTableRawByte[i * 0x8000 + j * 256 + v2] != 0xff)
                                break;
                        }

                        this.numOfValidWordsInSector[i * 128 + j] = (byte)(v2 / 2 + 1);
                    }
                    else
                    {
                        break;
                    }
                }

                this.numOfValidSectorsInBank[i] = validSectorCount;
            }

            // Same trimming for numOfValidWordsInSector2 against userNameTableRawByte, with no
            // sector count kept for it.
            for (i = 0; i < 98; i++)
            {
                for (j = 0; j < 128; j++)
                {
                    if (this.numOfValidWordsInSector2[i * 128 + j] == 1)
                    {
                        for (v2 = 255; v2 != 0; v2--)
                        {
                            if (this.userNameTableRawByte[i * 0x8000 + j * 256 + v2] != 0xff)
                                break;
                        }

                        this.numOfValidWordsInSector2[i * 128 + j] = (byte)(v2 / 2 + 1);
                    }
                    else
                    {
                        break;
                    }
                }
            }

            // Site-code banks are trimmed without stopping at gaps, because site codes with no
            // users can leave empty sectors between used ones.
            for (i = 98; i < OldODMUserTableFormatter.BANK_COUNT; i++)
            {
                byte validSectorCount = 0;
                for (j = 0; j < 128; j++)
                {
                    if (this.numOfValidWordsInSector[i * 128 + j] == 1)
                    {
                        validSectorCount++;
                        for (v2 = 255; v2 != 0; v2--)
                        {
                            if (this.userTableRawByte[i * 0x8000 + j * 256 + v2] != 0xff)
                                break;
                        }

                        this.numOfValidWordsInSector[i * 128 + j] = (byte)(v2 / 2 + 1);
                    }
                }

                this.numOfValidSectorsInBank[i] = validSectorCount;
            }

            // Bridges those gaps so that sectors 0 to count-1 all have words, as
            // GetTheNextBankSector requires: each empty sector before the last used one gets 1
            // word (two 0xff bytes) and is added to the count. Example: used sectors 0 and 3 give
            // a count of 2, then sectors 1 and 2 are filled and the count becomes 4.
            for (i = 98; i < OldODMUserTableFormatter.BANK_COUNT; i++)
            {
                if (this.numOfValidSectorsInBank[i] != 0)
                {
                    byte validSectorCount = 0;
                    byte v3 = 0;
                    for (j = 0; j < 128; j++)
                    {
                        if (this.numOfValidWordsInSector[i * 128 + j] != 0)
                        {
                            validSectorCount++;
                            if (validSectorCount == this.numOfValidSectorsInBank[i])
                                break;
                        }
                        else
                        {
                            this.numOfValidWordsInSector[i * 128 + j] = 1;
                            v3++;
                        }
                    }

                    this.numOfValidSectorsInBank[i] += v3;
                }
            }

            this.lastBankNumber2 = 0;
            this.lastSectorNumberOfTheLastBank2 = 0;

            // Highest user bank with sectors and its last sector index; both stay 0 when there are
            // none.
            for (i = (UT_BANK_COUNT - 1); i >= 0; i--)
            {
                if (this.numOfValidSectorsInBank[i] != 0)
                {
                    this.lastBankNumber2 = (byte)i;
                    this.lastSectorNumberOfTheLastBank2 = (byte)(this.numOfValidSectorsInBank[i] - 1);
                    break;
                }
            }

            this.lastBankNumber = 0;
            this.lastSectorNumberOfTheLastBank = 0;
            // Same search over all 106 banks; whenever any user exists the site-code table has
            // sectors in bank 98 or later, so that bank is found first.
            for (i = (OldODMUserTableFormatter.BANK_COUNT - 1); i >= 0; i--)
            {
                if (this.numOfValidSectorsInBank[i] != 0)
                {
                    this.lastBankNumber = (byte)i;
                    this.lastSectorNumberOfTheLastBank = (byte)(this.numOfValidSectorsInBank[i] - 1);
                    return;
                }
            }

            return;
        }

        /// <summary>
        /// bankNum 0xff marks an unused code; only the low 24 bits of numOfSiteCodeUsers reach the
        /// table.
        /// </summary>
        public struct SiteCodeFormat
        {
            public byte bankNum { get; set; }
            public UInt32 numOfSiteCodeUsers { get; set; }
        }

        /// <summary>
        /// Bits 7–4 of the record's privilege byte, written as a single byte despite the Int16
        /// base.
        /// </summary>
        [Flags]
        public enum UserSecuritySettings : Int16
        {
            IsMaster = 0b10000000,
            IsSupervisor = 0b01000000,
            IsSecurity = 0b00100000,
            HasTripleSwipe = 0b00010000
        }

        /// <summary>
        /// Bits of the record's options byte, also written as a single byte.
        /// </summary>
        [Flags]
        public enum UserOptions : Int16
        {
            USER_ENABLED = 0b10000000, // U - Disabled(0) / Enabled(1)
            DisengageEmergencyAlarm = 0b00000100, // E - No(0) / Yes(1)
            HandicapEnabled = 0b00000010, // H - No(0) / Yes(1)
            FirstCardIn = 0b00000001, // F - Disabled(0) / Enabled(1)
        }
    }
}
