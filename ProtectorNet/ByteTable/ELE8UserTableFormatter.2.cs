/*
 * Packs user records and a site-code index into a multi-bank byte image and turns it into panel
 * packets. Each bank is 128 sectors of 256 bytes, and the whole image starts filled with 255. The
 * user banks hold 64-byte user records grouped by site code. The site-code banks hold a 4-byte
 * entry per site code giving its start bank and user count. PopulateDataArray fills the images,
 * trims each used sector to its word count and sets per-bank sector counts; GetTablePackets and
 * GetTheNextBankSector walk those counts. The arrays are initialised only in the constructor.
 */
using ProtectorNet.Controllers;
using ProtectorNet.Db;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.ByteTable
{
    public class ELE8UserTableFormatter : MultiBankTableFormatter<ELE8UserTable, ELE8UserTableCollection>
    {
        /* Bank Index 0 - 97 User Table ( normal users )
         * Bank Index 98 - 105 Site Code Table ( site codes can have a variable number of users ) 
         */
        public const int START_BANK = 0x0;
        public const int BANK_COUNT = 0x6a;
        public const int UT_START_BANK = 0x0;
        public const int UT_BANK_COUNT = 0x62;
        public const int SCT_START_BANK = 0x62;
        /// <summary>
        /// 8 site-code banks of 128 sectors give the 1024 sectors that hold 65536 four-byte
        /// site-code entries.
        /// </summary>
        public const int SCT_BANK_COUNT = 0x8;

        /// <summary>
        /// Per-site-code bookkeeping: the bank where its users start and how many users it has; a
        /// bankNum of 255 marks an unused code.
        /// </summary>
        public struct SiteCodeFormat
        {
            public byte bankNum { get; set; }
            public uint numOfSiteCodeUsers { get; set; }
        };

        /// <summary>
        /// Written as the options byte of each user record.
        /// </summary>
        [Flags]
        public enum UserOptions : short
        {
            USER_ENABLED = 0x80,
            DisengageEmergencyAlarm = 0x04,
            HandicapEnabled = 0x02,
            FirstCardIn = 0x01,
        };

        /// <summary>
        /// These fill the high four bits of the security byte, and SecurityLevel fills the low
        /// bits. Example: IsMaster with level 3 gives 0x83.
        /// </summary>
        [Flags]
        public enum UserSecuritySettings : short
        {
            IsMaster = 0x80,
            IsSupervisor = 0x40,
            IsSecurity = 0x20,
            HasTripleSwipe = 0x10
        }


        /// <summary>
        /// The last non-empty bank and its final sector across all banks; the fields ending in 2
        /// cover the user banks only.
        /// </summary>
        protected byte lastBankNumber;
        protected byte lastSectorNumberOfTheLastBank;
        protected byte lastBankNumber2;
        protected byte lastSectorNumberOfTheLastBank2;

        /// <summary>
        /// Indexed directly by site code value, so codes must fall in 0 to 65535.
        /// </summary>
        protected SiteCodeFormat[] siteCodeArray = new SiteCodeFormat[65536];

        /// <summary>
        /// Byte offset is bank * 32768 + sector * 256 + byte. userNameTableRawByte uses the same
        /// layout and holds each user's 64 time-zone bytes at the same offset as the user record.
        /// </summary>
        protected byte[] userTableRawByte = new byte[256 * 128 * 106];
        protected byte[] userNameTableRawByte = new byte[256 * 128 * 106];
        protected byte[] numOfValidSectorsInBank = new byte[128];
        /// <summary>
        /// Word count per sector at index bank * 128 + sector. PopulateDataArray first stores 1 as
        /// a used-sector flag, then replaces it with the real count; the array ending in 2 does the
        /// same for the name table.
        /// </summary>
        protected byte[] numOfValidWordsInSector = new byte[128 * 128];
        protected byte[] numOfValidWordsInSector2 = new byte[128 * 128];

        public ELE8UserTableFormatter(UInt32 panelId)
            : base(panelId)
        {
            //Initialize arrays
            for (int i = 0; i < 65536; i++)
            {
                // The site-code table writer skips any entry whose bankNum is still 255.
                siteCodeArray[i].bankNum = 255;
                siteCodeArray[i].numOfSiteCodeUsers = 16777215;
            }

            for (int i = 0; i < BANK_COUNT; i++)
            {
                for (int j = 0; j < 128; j++)
                {
                    for (int k = 0; k < 256; k++)
                    {
                        // 255 is the empty value: the trimming passes scan back over trailing 255
                        // bytes to find each sector's length.
                        userTableRawByte[(i << 15) + (j << 8) + k] = 255;
                        userNameTableRawByte[(i << 15) + (j << 8) + k] = 255;
                    }
                }
            }

            for (int i = 0; i < 128; i++)
            {
                numOfValidSectorsInBank[i] = 0;
                for (int j = 0; j < 128; j++)
                {
                    numOfValidWordsInSector[(i << 7) + j] = 0;
                    numOfValidWordsInSector2[(i << 7) + j] = 0;
                }
            }
        }

        public override IEnumerable<TablePacket> GetTablePackets()
        {
            byte bankIndex = 0;
            byte sectorIndex = 0;
            List<TablePacket> packets = new List<TablePacket>();

            Tuple<byte, byte> bankIndexSectorIndex = null;
            uint sequenceNumber = 1;
            do
            {
                if (bankIndexSectorIndex != null)
                {
                    bankIndex = bankIndexSectorIndex.Item1;
                    sectorIndex = bankIndexSectorIndex.Item2;
                }

                // Only sectors with words produce a packet; sequenceNumber still advances on
                // skipped steps.
                if (numOfValidWordsInSector[(bankIndex << 7) + sectorIndex] != 0)
                {
                    var pkt = new TablePacket(PanelId, ServerPacketType.TABLE_USER,
                        PanelPacketType.USER_TABLE_PACKET,
                        PanelPacketType.USER_TABLE_RX_BEGIN, sequenceNumber);

                    // Header bytes are the bank, the sector, the bank's sector count and this
                    // sector's word count.
                    byte[] header = new byte[4]
                    {
                        bankIndex,
                        sectorIndex,
                        numOfValidSectorsInBank[bankIndex],
                        numOfValidWordsInSector[(bankIndex << 7) + sectorIndex]
                    };


                    pkt.InitPayloadBuffer(header.Length, numOfValidWordsInSector[(bankIndex << 7) + sectorIndex] * 2);

                    byte[] payload = new byte[numOfValidWordsInSector[(bankIndex << 7) + sectorIndex] * 2];
                    // The payload is words * 2 bytes, read from bank * 32768 + sector * 256.
                    for (int i = 0; i < payload.Length; i++)
                        payload[i] = userTableRawByte[((bankIndex << 7) << 8) +
                                                      ((sectorIndex << 8) + i)];


                    pkt.SetPayloadHeader(header);

                    pkt.SetPayload(payload);

                    pkt.SetPacketIdentifiers(sequenceNumber, bankIndex, sectorIndex);

                    packets.Add(pkt);
                }

                var nextBankSector = GetTheNextBankSector(bankIndex, sectorIndex);

                // Throws if navigation would return to the position just handled instead of moving
                // on.
                if (nextBankSector != null && bankIndexSectorIndex != null)
                {
                    if (nextBankSector.Item1 == bankIndexSectorIndex.Item1 &&
                        nextBankSector.Item2 == bankIndexSectorIndex.Item2)
                        throw new Exception(
                            "This Bank and Sector are the same as last calculated. Something has gone wrong");
                }

                bankIndexSectorIndex = nextBankSector;

                sequenceNumber++;
            } while (bankIndexSectorIndex != null);

            return packets;
        }

        /// <summary>
        /// Returns the following sector of the same bank if it lies within the bank's valid sector
        /// count and has words. Otherwise it returns sector 0 of the next bank with any valid
        /// sectors, or null when the banks run out. Example: at sector 1 of a bank with 2 sectors
        /// it moves to the next non-empty bank.
        /// </summary>
        public Tuple<byte, byte> GetTheNextBankSector(byte bank, byte sector)
        {
            if (bank >= BANK_COUNT)
                return null;

            if (numOfValidSectorsInBank[bank] > (sector + 1))
            {
                //Advance the sector
                sector++;

                if (numOfValidWordsInSector[(bank << 7) + sector] != 0)
                    return new Tuple<byte, byte>(bank, sector);
            }

            //Advance the bank by one
            bank++;
            //And the sector to 0
            sector = 0;

            //if it is now more than the number we allow, return null
            if (bank >= BANK_COUNT)
                return null;

            //Iterate over all need banks and find the next good one.
            for (; bank < BANK_COUNT; bank++)
            {
                if (numOfValidSectorsInBank[bank] != 0)
                    return new Tuple<byte, byte>(bank, sector);
            }


            return null;
        }

        public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone,
            ELE8UserTableCollection data)
        {
            // Items sharing a site code must be adjacent in this order, because both passes below
            // count runs of equal consecutive SiteCode values.
            var dataArray = data.AsOrdered().ToArray();

            bool tooManySites = false;

            int siteCodeTableSizeCount = 1;

            //Process Start
            //Calculate array values
            int d;
            int totalCount = dataArray.Length;
            byte bankNum = 0;
            // First pass: gives each site code a start bank and counts its users. A run of n users
            // takes n / 512 + 1 banks, since a bank holds 128 sectors of 4 users each. Example:
            // 600 users starting at bank 0 take banks 0 and 1, and the next code starts at bank 2.
            for (d = 0; d < totalCount; )
            {
                uint siteCount = 0;
                siteCodeArray[dataArray[d].SiteCode.Value].bankNum = bankNum;
                siteCount++;

                var j = d + 1;
                while (j < totalCount)
                {
                    if (dataArray[j].SiteCode == dataArray[d].SiteCode)
                    {
                        siteCount++;
                    }
                    else
                    {
                        // Counts distinct site codes, starting from 1 for the first.
                        siteCodeTableSizeCount++;
                        break;
                    }

                    j++;
                }

                siteCodeArray[dataArray[d].SiteCode.Value].numOfSiteCodeUsers = siteCount;

                // Adds the whole extra banks the run needs; the increment in the check below adds
                // its first bank. Going past UT_BANK_COUNT sets tooManySites and ends the pass.
                bankNum += (byte)(siteCount / 512);

                //Condition -> when the site count + opened banks > 98 then Fail 
                if ((byte)++bankNum > UT_BANK_COUNT)
                {
                    tooManySites = true;
                    break;
                }

                d = j;
            }

            // More than 98 site codes, or more banks than the user area has, stops the method
            // before any user bytes are written.
            if (siteCodeTableSizeCount > 98 || tooManySites)
                throw new InvalidOperationException("Maximum Number Site Code and User Combinations has been exceeded");


            uint numOfUsersForSiteCode = 0;
            uint firstBankNum = 0;
            int userIndex;
            // Second pass: each site-code run is written from the start of its first bank at 64
            // bytes per user, so four users fill one 256-byte sector.
            for (d = 0; d < totalCount;)
            {
                numOfUsersForSiteCode = siteCodeArray[dataArray[d].SiteCode.Value].numOfSiteCodeUsers;
                // Byte offset of the run's first bank, bank * 32768.
                firstBankNum = siteCodeArray[dataArray[d].SiteCode.Value].bankNum * 32768u;

                for (userIndex = 0; userIndex < numOfUsersForSiteCode; userIndex++)
                {
                    var currentUserIndex = d + userIndex;

                    uint originalFirstBankNum = firstBankNum;

                    Byte[] tzBytes = new byte[64];

                    //Creating Time Zones
                    for (int i = 0; i < 64; i++, firstBankNum++)
                    {
                        // Reads TimeZoneFloor1 to TimeZoneFloor64 by reflection; each property
                        // must exist and unbox to int, or this line throws.
                        int x = (int)dataArray[currentUserIndex].GetType()
                            .GetProperty("TimeZoneFloor" + (i + 1)).GetValue(dataArray[currentUserIndex], null);

                        /* Setting -1 with 0 value due
                         * on System/User Scheduled PreBuild C# Class, 
                         * there is a -1 value for a TZ, which is not accepted on the C++
                         * end for teh Finding optimal schedule redundancy route
                         */
                        if (x < 0)
                            x = 0;

                        byte temp = (byte)x;
                        userNameTableRawByte[firstBankNum] = temp;
                    }

                    // Rewinds so the user record in userTableRawByte lands at the same offset as
                    // its time-zone bytes.
                    firstBankNum = originalFirstBankNum;

                    //Building UserNameTable - Redundancy Credential
                    uint val = (uint)dataArray[currentUserIndex].CardNumber.Value;
                    // Card number as four bytes, least significant first.
                    userTableRawByte[firstBankNum++] = (byte)(val & 0x000000ff);
                    userTableRawByte[firstBankNum++] = (byte)((val & 0x0000ff00) >> 8);
                    userTableRawByte[firstBankNum++] = (byte)((val & 0x00ff0000) >> 16);
                    userTableRawByte[firstBankNum++] = (byte)((val & 0xff000000) >> 24);

                    UserSecuritySettings securityAndLevel = 0;

                    if (dataArray[currentUserIndex].IsMaster)
                        securityAndLevel |= UserSecuritySettings.IsMaster;

                    if (dataArray[currentUserIndex].IsSupervisor)
                        securityAndLevel |= UserSecuritySettings.IsSupervisor;

                    if (dataArray[currentUserIndex].IsSecurity)
                        securityAndLevel |= UserSecuritySettings.IsSecurity;

                    if (dataArray[currentUserIndex].CanTripleSwipe)
                        securityAndLevel |= UserSecuritySettings.HasTripleSwipe;

                    byte secLvl = (byte)((byte)(short)securityAndLevel | (byte)dataArray[currentUserIndex].SecurityLevel);

                    userTableRawByte[firstBankNum++] = (byte)(secLvl);

                    if (dataArray[currentUserIndex].StartedOn == null)
                        dataArray[currentUserIndex].StartedOn = new DateTime(2012, 1, 1);

                    // The site-local time is written back into the item's StartedOn before
                    // packing.
                    dataArray[currentUserIndex].StartedOn = TimeZoneInfo.ConvertTimeFromUtc(
                        dataArray[currentUserIndex].StartedOn.Value, siteTimeZone);

                    // Packs the time into 24 bits: year minus 2000 (0 for 2000 or earlier), a
                    // 4-bit month, 5-bit day, 5-bit hour, and the minute in tens as 3 bits.
                    // Example: year 24, month 3, day 15, hour 13, minute 47 gives 3174252.
                    uint temp32 = 0;
                    if (dataArray[currentUserIndex].StartedOn.Value.Year > 2000)
                        temp32 = (byte)(dataArray[currentUserIndex].StartedOn.Value.Year - 2000);

                    temp32 <<= 4;
                    temp32 |= (byte)(dataArray[currentUserIndex].StartedOn.Value.Month);

                    temp32 <<= 5;
                    temp32 |= (byte)(dataArray[currentUserIndex].StartedOn.Value.Day);

                    temp32 <<= 5;
                    temp32 |= (byte)(dataArray[currentUserIndex].StartedOn.Value.Hour);

                    temp32 <<= 3;
                    temp32 |= (byte)(dataArray[currentUserIndex].StartedOn.Value.Minute / 10);

                    // Only the low three bytes are kept, least significant first; 3174252 is
                    // stored as 108, 111, 48.
                    userTableRawByte[firstBankNum++] = (byte)(temp32 & 0x000000ff);
                    userTableRawByte[firstBankNum++] = (byte)((temp32 & 0x0000ff00) >> 8);
                    userTableRawByte[firstBankNum++] = (byte)((temp32 & 0x00ff0000) >> 16);


                    UserOptions setting = 0;

                    if (dataArray[currentUserIndex].FirstCardInEnabled)
                        setting |= UserOptions.FirstCardIn;

                    if (dataArray[currentUserIndex].HandicapOpener)
                        setting |= UserOptions.HandicapEnabled;

                    if (dataArray[currentUserIndex].CanDisengageEmergencyAlarm)
                        setting |= UserOptions.DisengageEmergencyAlarm;

                    //User is enabled if found, so Always set this one.
                    setting |= UserOptions.USER_ENABLED;
                    userTableRawByte[firstBankNum++] = (byte)(short)setting;



                    if (dataArray[currentUserIndex].ExpiresOn == null)
                        dataArray[currentUserIndex].ExpiresOn = new DateTime(2099, 1, 1);

                    //Converting utc time to actual site/panel time
                    dataArray[currentUserIndex].ExpiresOn =
                        TimeZoneInfo.ConvertTimeFromUtc(dataArray[currentUserIndex].ExpiresOn.Value, siteTimeZone);

                    // The expiry time uses the same 24-bit packing as the start time.
                    temp32 = 0;
                    if (dataArray[currentUserIndex].ExpiresOn.Value.Year > 2000)
                        temp32 = (byte)(dataArray[currentUserIndex].ExpiresOn.Value.Year - 2000);

                    temp32 <<= 4;
                    temp32 |= (byte)(dataArray[currentUserIndex].ExpiresOn.Value.Month);

                    temp32 <<= 5;
                    temp32 |= (byte)(dataArray[currentUserIndex].ExpiresOn.Value.Day);

                    temp32 <<= 5;
                    temp32 |= (byte)(dataArray[currentUserIndex].ExpiresOn.Value.Hour);

                    temp32 <<= 3;
                    temp32 |= (byte)(dataArray[currentUserIndex].ExpiresOn.Value.Minute / 10);

                    userTableRawByte[firstBankNum++] = (byte)(temp32 & 0x000000ff);
                    userTableRawByte[firstBankNum++] = (byte)((temp32 & 0x0000ff00) >> 8);
                    userTableRawByte[firstBankNum++] = (byte)((temp32 & 0x00ff0000) >> 16);
                    // PIN as four bytes, least significant first.
                    temp32 = (uint)dataArray[currentUserIndex].UserPinNumber;


                    userTableRawByte[firstBankNum++] = (byte)(temp32 & 0x000000ff);
                    userTableRawByte[firstBankNum++] = (byte)((temp32 & 0x0000ff00) >> 8);
                    userTableRawByte[firstBankNum++] = (byte)((temp32 & 0x00ff0000) >> 16);
                    userTableRawByte[firstBankNum++] = (byte)((temp32 & 0xff000000) >> 24);


                    // Sixteen groups of four 6-bit holiday-group values, each group packed into
                    // three bytes: byte0 = a | b<<6, byte1 = b>>2 | c<<4, byte2 = c>>4 | e<<2.
                    // Example: a=1, b=2, c=3, e=4 gives 129, 48, 16. These 48 bytes complete the
                    // 64-byte record.
                    for (int i = 0; i < 64; i += 4)
                    {
                        int a = (int)dataArray[currentUserIndex].GetType().GetProperty("UserHolidayGroupFloor" +
                            (i + 1)).GetValue(dataArray[currentUserIndex], null);
                        int b = (int)dataArray[currentUserIndex].GetType().GetProperty("UserHolidayGroupFloor" +
                            (i + 2)).GetValue(dataArray[currentUserIndex], null);
                        int c = (int)dataArray[currentUserIndex].GetType().GetProperty("UserHolidayGroupFloor" +
                            (i + 3)).GetValue(dataArray[currentUserIndex], null);
                        int e = (int)dataArray[currentUserIndex].GetType().GetProperty("UserHolidayGroupFloor" +
                            (i + 4)).GetValue(dataArray[currentUserIndex], null);

                        byte temp1 = (byte)(a < 0 ? 0 : a);
                        byte temp2 = (byte)(b < 0 ? 0 : b);
                        byte temp3 = (byte)(c < 0 ? 0 : c);
                        byte temp4 = (byte)(e < 0 ? 0 : e);

                        userTableRawByte[firstBankNum] = temp1;
                        userTableRawByte[firstBankNum++] |= (byte)(temp2 << 6);
                        userTableRawByte[firstBankNum] = (byte)(temp2 >> 2);
                        userTableRawByte[firstBankNum++] |= (byte)(temp3 << 4);
                        userTableRawByte[firstBankNum] = (byte)(temp3 >> 4);
                        userTableRawByte[firstBankNum++] |= (byte)(temp4 << 2);
                    }

                    // firstBankNum - 1 is the record's last byte, and shifting it right by 8 gives
                    // bank * 128 + sector, so the sector holding the end of the record is flagged
                    // in both tables.
                    numOfValidWordsInSector[(firstBankNum - 1) >> 8] = (byte)(1);
                    numOfValidWordsInSector2[(firstBankNum - 1) >> 8] = (byte)(1);
                }
                // Moves past the run of users just written to the next site code.
                d += userIndex;
            }

            //Adding Site Code Table
            for (d = 0; d < 1024; d++)
            {
                // Site code s sits at byte 4 * s of the site-code area, in sector d = s / 64 at
                // byte j = 4 * (s % 64). Example: code 300 is sector 4, byte 176. Each entry is
                // the start bank followed by the user count in three bytes, least significant
                // first. A d above 127 runs on into the following site-code banks.
                for (int j = 0; j < 256; j += 4)
                {
                    if (siteCodeArray[((d << 8) + j) >> 2].bankNum != 255)
                    {
                        /*info*/
                        numOfValidWordsInSector[UT_BANK_COUNT * 128 + d] = 1;
                        userTableRawByte[(UT_BANK_COUNT * 32768) + ((d << 8) + j)] =
                            siteCodeArray[((d << 8) + j) >> 2].bankNum;
                        userTableRawByte[(UT_BANK_COUNT * 32768) + ((d << 8) + j) + 1] = (byte)(
                            siteCodeArray[((d << 8) + j) >> 2].numOfSiteCodeUsers);

                        userTableRawByte[(UT_BANK_COUNT * 32768) + ((d << 8) + j) + 2] = (byte)(
                            (siteCodeArray[((d << 8) + j) >> 2].numOfSiteCodeUsers & 0x0000ff00) >> 8);

                        userTableRawByte[(UT_BANK_COUNT * 32768) + ((d << 8) + j) + 3] = (byte)(
                            (siteCodeArray[((d << 8) + j) >> 2].numOfSiteCodeUsers & 0x00ff0000) >> 16);
                    }
                }
            }


            //Process End
            for (d = 0; d < UT_BANK_COUNT; d++)
            {
                // User banks: counts flagged sectors from sector 0 and stops at the first
                // unflagged one. Each flag becomes the number of 2-byte words up to the last
                // non-255 byte. Example: last data at byte 127 gives 127 / 2 + 1 = 64 words.
                byte numOfValidSectors = 0;
                for (int i = 0; i < 128; i++)
                {
                    if (numOfValidWordsInSector[(d << 7) + i] == 1)
                    {
                        numOfValidSectors += 1;
                        int j;
                        for (j = 255; j > 0; j--)
                        {
                            if (userTableRawByte[(d << 15) + (i << 8) + j] != 255)
                                break;
                        }

                        numOfValidWordsInSector[(d << 7) + i] = (byte)((j >> 1) + 1);
                    }
                    else
                    {
                        break;
                    }
                }

                numOfValidSectorsInBank[d] = numOfValidSectors;
            }

            for (d = 0; d < UT_BANK_COUNT; d++)
            {
                for (int i = 0; i < 128; i++)
                {
                    // The same trimming for the name table, stored only in
                    // numOfValidWordsInSector2; no sector count is kept for it.
                    if (numOfValidWordsInSector2[(d << 7) + i] != 1)
                    {
                        break;
                    }

                    int j;
                    for (j = 255; j > 0; j--)
                    {
                        if (userNameTableRawByte[(d << 15) + (i << 8) + j] != 255)
                            break;
                    }

                    numOfValidWordsInSector2[(d << 7) + i] = (byte)((j >> 1) + 1);
                }
            }

            // Site-code banks: flagged sectors are counted without stopping at gaps, since used
            // codes need not be next to each other.
            for (d = UT_BANK_COUNT; d < BANK_COUNT; d++)
            {
                byte numOfValidSectors = 0;
                for (int i = 0; i < 128; i++)
                {
                    if (numOfValidWordsInSector[(d << 7) + i] == 1)
                    {
                        numOfValidSectors += 1;
                        int j;
                        for (j = 255; j > 0; j--)
                        {
                            if (userTableRawByte[(d << 15) + (i << 8) + j] != 255)
                                break;
                        }

                        numOfValidWordsInSector[(d << 7) + i] = (byte)((j >> 1) + 1);
                    }
                }

                numOfValidSectorsInBank[d] = numOfValidSectors;
            }

            // GetTheNextBankSector leaves a bank at the first sector with no words, so gaps are
            // filled here. Each empty sector before the last used one gets one word (two 255
            // bytes) and is added to the bank's count. Example: with sectors 0 and 3 used, the
            // count is 2; sectors 1 and 2 become one word each, and the count becomes 4.
            for (d = UT_BANK_COUNT; d < BANK_COUNT; d++)
            {
                if (numOfValidSectorsInBank[d] != 0)
                {
                    byte numOfContinuingSectors = 0;
                    byte numOfEmptySectors = 0;
                    for (int i = 0; i < 128; i++)
                    {
                        if (numOfValidWordsInSector[(d << 7) + i] != 0)
                        {
                            numOfContinuingSectors++;
                            if (numOfContinuingSectors == numOfValidSectorsInBank[d])
                            {
                                break;
                            }
                        }
                        else
                        {
                            numOfValidWordsInSector[(d << 7) + i] = 1;
                            numOfEmptySectors++;
                        }
                    }

                    numOfValidSectorsInBank[d] += numOfEmptySectors;
                }
            }

            lastBankNumber2 = 0;
            lastSectorNumberOfTheLastBank2 = 0;

            // Scans down for the last user bank with sectors; both values stay 0 if there is none.
            for (d = UT_BANK_COUNT - 1; d >= 0; d--)
            {
                if (numOfValidSectorsInBank[d] != 0)
                {
                    lastBankNumber2 = (byte)d;
                    lastSectorNumberOfTheLastBank2 = (byte)(numOfValidSectorsInBank[d] - 1);
                    break;
                }
            }

            lastBankNumber = 0;
            lastSectorNumberOfTheLastBank = 0;
            // The same search across all banks, so the site-code banks are included.
            for (d = BANK_COUNT - 1; d >= 0; d--)
            {
                if (numOfValidSectorsInBank[d] != 0)
                {
                    lastBankNumber = (byte)d;
                    lastSectorNumberOfTheLastBank = (byte)(numOfValidSectorsInBank[d] - 1);
                    break;
                }
            }
        }
    }
}
