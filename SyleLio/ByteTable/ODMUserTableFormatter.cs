/*
 * Packs the user records into a flat image of 99 banks, each 32768 bytes and 128 sectors of 256
 * bytes, then splits the used part into download packets. PopulateDataArray groups consecutive
 * users by SiteCode and gives each group whole half-banks. It writes one 32-byte record per user,
 * adds an 8-byte index entry per group in bank 98, and then records how many sectors each bank
 * uses and how many 16-bit words each sector uses. GetTablePackets reads those counts through
 * GetTheNextBankSector, so PopulateDataArray must run first, and the counts carry over between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtectorNet.Controllers;
using ProtectorNet.Db;
using ProtectorNet.DateHelpers;

namespace ProtectorNet.ByteTable
{
    public class ODMUserTableFormatter : MultiBankTableFormatter<ODMUserTable, ODMUserTableCollection>
    {
        #region formatters
        /// <summary>
        /// Flag bits stored in the high nibble of record byte 4. The low bits of the same byte are
        /// filled from the user's SecurityLevel.
        /// </summary>
        [Flags]
        public enum UserSecuritySettings : short
        {
            IsMaster = 1 << 7,
            IsSupervisor = 1 << 6,
            IsSecurity = 1 << 5,
            HasTripleSwipe = 1 << 4
        }

        [Flags]
        public enum UserOptions : short
        {
            FirstCardIn = 1 << 0,
            HandicapEnabled = 1 << 1,
            DisengageEmergencyAlarm = 1 << 2,
            /// <summary>
            /// Sets all four bits 4 to 7 (0xF0) together, so an enabled user's options byte has a
            /// high nibble of 0xF whatever else is set.
            /// </summary>
            USER_ENABLED = 1 << 7 | 1 << 6 | 1 << 5 | 1 << 4
        }
        #endregion
        #region structs & constants
        public const int START_BANK = 0;
        public const int BANK_COUNT = 99;
        /// <summary>
        /// One bank is 128 sectors of 256 bytes. Bank and sector are turned into an address as
        /// (bank &lt;&lt; 15) + (sector &lt;&lt; 8).
        /// </summary>
        public const int BANK_SIZE = 32768;
        /// <summary>
        /// A half-bank holds 16384 / 32 = 512 user records, which is the unit a site-code group is
        /// sized in.
        /// </summary>
        public const int HALF_BANK_SIZE = 16384;
        public const int UT_START_BANK = 0;
        public const int UT_BANK_COUNT = 98;
        public const int BANK_COUNT_FLASH1 = 99;
        public const int BANK_COUNT_FLASH2 = 98;
        /// <summary>
        /// 196 half-banks fill banks 0 to 97 exactly, so user records stay below SITE_CODE_BANK,
        /// the bank that holds the site-code index.
        /// </summary>
        public const int UT_HALF_BANK_COUNT = 196;
        public const int RECORD_BYTE_SIZE_FLASH1 = 32;
        public const int SITE_CODE_BANK = 98;
        public const int SITE_CODE_COUNT = 196;
        /// <summary>
        /// Each index entry is 2 bytes of siteCode, 2 of halfBankNum and 4 of numOfSiteCodeUsers,
        /// all little-endian, matching SiteCodeFormat.
        /// </summary>
        public const int SITE_CODE_RECORD_BYTE_SIZE = 8;

        public struct SiteCodeFormat
        {
            public ushort siteCode;
            public ushort halfBankNum;
            public uint numOfSiteCodeUsers;
        }
        #endregion
        #region private vars
        /// <summary>
        /// Set at the end of PopulateDataArray to the highest bank that has any sectors and to the
        /// index of that bank's last sector.
        /// </summary>
        protected byte lastBankNumber;
        protected byte lastSectorNumberOfTheLastBank;
        protected byte lastBankNumber2;
        protected byte lastSectorNumberOfTheLastBank2;
        /// <summary>
        /// One entry per run of equal site codes, in the order the runs appear. Only the first
        /// usedSiteCodeIndex entries are written to the index bank.
        /// </summary>
        protected SiteCodeFormat[] siteCodeArray = new SiteCodeFormat[SITE_CODE_COUNT];
        protected byte[] userTableRawByte = new byte[BANK_SIZE * BANK_COUNT_FLASH1];
        protected byte[] userNameTableRawByte = new byte[BANK_SIZE * BANK_COUNT_FLASH1];
        /// <summary>
        /// Indexed by bank number; each entry holds how many sectors of that bank are sent, counted
        /// from sector 0.
        /// </summary>
        protected byte[] numOfValidSectorsInBank = new byte[BANK_SIZE / 256];
        /// <summary>
        /// Indexed by (bank &lt;&lt; 7) + sector, which equals the absolute byte address divided by
        /// 256. During PopulateDataArray a value of 1 first marks a sector as written and is then
        /// replaced by that sector's used length in 16-bit words.
        /// </summary>
        protected byte[] numOfValidWordsInSector = new byte[HALF_BANK_SIZE];
        protected byte[] numOfValidWordsInSector2 = new byte[HALF_BANK_SIZE];
        #endregion
        /// <summary>
        /// Fills both byte images with 0xFF so that unwritten bytes, including the reserved bytes
        /// of each record, read as 0xFF. The word-count pass later depends on this value to find
        /// where a sector's data ends.
        /// </summary>
        public ODMUserTableFormatter(UInt32 panelId) : base(panelId)
        {
            for (int i = 0; i < BANK_COUNT; i++)
            {
                for (int j = 0; j < (BANK_SIZE / 256); j++)
                {
                    for (int k = 0; k < 256; k++)
                    {
                        userTableRawByte[(i << 15) + (j << 8) + k] = 255;
                        userNameTableRawByte[(i << 15) + (j << 8) + k] = 255;
                    }
                }
            }

            // The outer loop runs over 128 entries, which covers every bank index, and the inner
            // index reaches (127 << 7) + 127 = 16383, the last counter entry.
            for (int i = 0; i < (BANK_SIZE / 256); i++)
            {
                numOfValidSectorsInBank[i] = 0;
                for (int j = 0; j < (BANK_SIZE / 256); j++)
                {
                    numOfValidWordsInSector[((i << 7) + j)] = 0;
                    numOfValidWordsInSector2[((i << 7) + j)] = 0;
                }
            }
        }
        /*
        State 0
            if the first in use bank is used, first process the following item
            
        State 1
            prepare packet and 
            increment bank and sector by one and 
            if the item is available continue with State 1 
            else choose the next available bank and sector and go to State 1
            if no packet is available anymore break
        */
        public override IEnumerable<TablePacket> GetTablePackets()
        {
            // The walk starts at bank 0, sector 0. That sector only yields a packet if its word
            // count is non-zero; after it, GetTheNextBankSector chooses each following sector.
            Byte currBank = 0;
            Byte currSector = 0;
            List<TablePacket> rtn = new List<TablePacket>();
            Tuple<byte, byte> nextBankSector = null;
            UInt32 packetIndex = 1;
            do
            {
                if (nextBankSector != null)
                {
                    currBank = nextBankSector.Item1;
                    currSector = nextBankSector.Item2;
                }

                // create packet
                if (numOfValidWordsInSector[(currBank << 7) + currSector] != 0)
                {
                    // Every packet carries the same packet types; only packetIndex, the
                    // bank/sector header and the payload differ between them.
                    TablePacket packet = new TablePacket(
                        this.PanelId,
                        (ServerPacketType)PacketType.UserScheduleTable,
                        (PanelPacketType)PacketType.UserScheduleTable,
                        (PanelPacketType)PacketType.UserScheduleAck,
                        packetIndex);
        
                    // The 4-byte header tells the panel which sector this is, how many sectors its
                    // bank has, and how many words follow.
                    byte[] header = new byte[] {
                        currBank,
                        currSector,
                        numOfValidSectorsInBank[currBank],
                        numOfValidWordsInSector[((currBank << 7) + currSector)]
                    };
        
                    packet.InitPayloadBuffer(header.Length,
                        (numOfValidWordsInSector[(currBank << 7) + currSector] * 2));
        
                    // The payload covers only the used prefix of the sector. For example, a word
                    // count of 12 sends bytes 0 to 23 of that sector.
                    byte[] payloadData = new byte[numOfValidWordsInSector[((currBank << 7) + currSector)] * 2];
                    for (int i = 0; i < payloadData.Length; i++)
                        payloadData[i] = userTableRawByte[(currBank << 15) + (currSector << 8) + i];
        
                    packet.SetPayloadHeader(header);
                    packet.SetPayload(payloadData);
                    packet.SetPacketIdentifiers(packetIndex, currBank, currSector);
        
                    rtn.Add(packet);
                }
                
                // select next bank/sector
                Tuple<byte, byte> bankSector = GetTheNextBankSector(currBank, currSector);
                // Stops with an exception if the walk returns the same bank and sector twice in a
                // row, so a stuck sequence cannot loop forever.
                if (bankSector != null && nextBankSector != null && bankSector.Item1 == nextBankSector.Item1 && bankSector.Item2 == nextBankSector.Item2)
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");
                nextBankSector = bankSector;
                // Advances on every pass, including when sector (0,0) produced no packet, so in
                // that case the first packet is numbered 2.
                packetIndex++;
            } while (nextBankSector != null);
            return rtn;
        }

        /// <summary>
        /// Returns the next sector to send after (bank, sector), or null once no bank after this
        /// one has sectors. It relies on PopulateDataArray having made each bank's used sectors run
        /// without gaps from sector 0, so it either steps to sector + 1 or jumps to sector 0 of the
        /// next bank that has a non-zero sector count.
        /// </summary>
        public Tuple<byte, byte> GetTheNextBankSector(byte bank, byte sector)
        {
            if (bank >= BANK_COUNT)
                return null;
            // For example, with 3 sectors counted in bank 0, a call with (0,1) returns (0,2),
            // while a call with (0,2) fails this test and moves on to the next bank.
            if (numOfValidSectorsInBank[bank] > (sector + 1))
            {
                sector++;
                if (numOfValidWordsInSector[(bank << 7) + sector] != 0)
                    return new Tuple<byte, byte>(bank, sector);
            }
            bank++;
            sector = 0;
            if (bank >= BANK_COUNT)
                return null;
            // Skips banks with no sectors, so the gap between the user area and the index bank 98
            // is crossed in one call.
            for (; bank < BANK_COUNT; bank++)
            {
                if (numOfValidSectorsInBank[bank] != 0)
                    return new Tuple<byte, byte>(bank, sector);
            }
            return null;
        }

        /// <summary>
        /// Builds the whole image in three steps: group users by site code, write the user records
        /// and the index, then work out the used sector and word counts. These counts are what
        /// GetTablePackets later reads.
        /// </summary>
        public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, ODMUserTableCollection data)
        {
            int rtn = 1, status = 0;
            // The grouping below only joins items with the same SiteCode that sit next to each
            // other in this array, so each run in this order becomes one index entry.
            var items = data.AsOrdered().ToArray();


            int itemCount = items.Length;

            #region data structure arrangement
            byte sitecodehalfbanknum = 0;
            int usedSiteCodeIndex = 0;

            int k = 0;
            int j;
            // Each pass takes one run of equal SiteCode starting at i, records where it starts and
            // how many users it has, and sets j to the first item of the next run.
            for (int i = 0; i < itemCount; i = j)
            {
                siteCodeArray[k].halfBankNum = (byte)sitecodehalfbanknum;
                siteCodeArray[k].siteCode = (ushort)items[i].SiteCode;
                UInt32 num = 1;
                j = i + 1;
                for (; j < itemCount; j++)
                {
                    if (items[j].SiteCode == items[i].SiteCode)
                    {
                        num++;
                    }
                    else
                        break;
                }
                siteCodeArray[k].numOfSiteCodeUsers = num;
                rtn = siteCodeArray[k].halfBankNum + (int)(num / 512) + 1;
                if (rtn > UT_HALF_BANK_COUNT || (j < itemCount && (rtn >= UT_HALF_BANK_COUNT || k + 1 >= SITE_CODE_COUNT)))
                    status = -1;
                // Each group gets num / 512 + 1 half-banks. For example, 700 users take 700 / 512
                // + 1 = 2 half-banks, and 512 users also take 2, because the division is rounded
                // down before 1 is added.
                sitecodehalfbanknum += (byte)(num / 512);
                // Grouping stops once the next free half-bank would be 196 or more, or once all
                // 196 index entries are filled. In both cases k ends up as the number of entries
                // written.
                if ((sitecodehalfbanknum += 1) >= SITE_CODE_COUNT)
                {
                    k++;
                    break;
                }
                else
                {
                    if ((++k) < SITE_CODE_COUNT)
                        continue;
                    else
                        break;
                }
            }
            usedSiteCodeIndex = k;
            if (rtn > UT_HALF_BANK_COUNT || status < 0)
                throw new InvalidOperationException("Maximum Number Site Code and User Combinations has been exceeded");
            #endregion

            #region Assemble the raw 256 Byte chunk for sending
            UInt32 num_of_site_code_users = 0;
            UInt32 address = 0;
            k = 0;
            int itemId = 0;
            // Walks the items again in the same order, group by group, so itemId always points to
            // the first user of siteCodeArray[k].
            while (itemId < itemCount)
            {
                num_of_site_code_users = siteCodeArray[k].numOfSiteCodeUsers;
                // For example, a group at halfBankNum 3 starts at byte 3 * 16384 = 49152, which is
                // bank 1, sector 64.
                UInt32 start_address = (UInt32)(siteCodeArray[k].halfBankNum * HALF_BANK_SIZE);
                unchecked
                {
                    for (int i = 0; i < num_of_site_code_users; i++)
                    {
                        int itemIndex = itemId + i;
                        // Records are 32 bytes apart inside the group's area, so user i of the
                        // group begins at start_address + 32 * i.
                        address = start_address + (RECORD_BYTE_SIZE_FLASH1 * (uint)i);

                        // Bytes 0 to 3 of the record hold the card number, least significant byte
                        // first.
                        UInt32 card_number = (UInt32)items[itemIndex].CardNumber;
                        userTableRawByte[address++] = (byte)(card_number >> 0);
                        userTableRawByte[address++] = (byte)(card_number >> 8);
                        userTableRawByte[address++] = (byte)(card_number >> 16);
                        userTableRawByte[address++] = (byte)(card_number >> 24);
                        // User Security Settings
                        UserSecuritySettings udsettings = 0;
                        if (items[itemIndex].IsMaster)
                            udsettings |= UserSecuritySettings.IsMaster;
                        if (items[itemIndex].IsSupervisor)
                            udsettings |= UserSecuritySettings.IsSupervisor;
                        if (items[itemIndex].IsSecurity)
                            udsettings |= UserSecuritySettings.IsSecurity;
                        if (items[itemIndex].CanTripleSwipe)
                            udsettings |= UserSecuritySettings.HasTripleSwipe;
                        // Byte 4 is the OR of the flag bits and the SecurityLevel value. For
                        // example, a master with level 2 gives 0x80 | 0x02 = 0x82.
                        int ius = ((byte)udsettings) | ((byte)items[itemIndex].SecurityLevel);
                        userTableRawByte[address++] = (byte)ius;

                        // Starts on (Year: 2000-2015), (Month: 1-12), (Day: 1-31), (Hour: 0-23), (Minute: 0-50(10 min intervals))
                        // Updated to 2000-2050 on April 14, 2021
                        if (items[itemIndex].StartedOn == null)
                            items[itemIndex].StartedOn = new DateTime(2012, 1, 1);
                        // A missing start date becomes 2012-01-01, and the date is then converted
                        // from UTC to site time. The converted value is written back onto the
                        // item.
                        items[itemIndex].StartedOn = TimeZoneInfo.ConvertTimeFromUtc(items[itemIndex].StartedOn.Value, siteTimeZone);
                        UInt32 user_start_on = 0;
                        // A year of 2000 or earlier is stored as 0, and later years are stored as
                        // their offset from 2000.
                        if (items[itemIndex].StartedOn.Value.Year > 2000)
                            user_start_on = (byte)(items[itemIndex].StartedOn.Value.Year - 2000);
                        // The fields are packed as year, 4-bit month, 5-bit day, 5-bit hour and
                        // 3-bit ten-minute slot, in 24 bits. For example, 2025-03-15 14:37 gives
                        // ((((25 << 4 | 3) << 5 | 15) << 5 | 14) << 3) | 3 = 3305331 = 0x326F73.
                        user_start_on <<= 4;
                        user_start_on |= (byte)(items[itemIndex].StartedOn.Value.Month);
                        user_start_on <<= 5;
                        user_start_on |= (byte)(items[itemIndex].StartedOn.Value.Day);
                        user_start_on <<= 5;
                        user_start_on |= (byte)(items[itemIndex].StartedOn.Value.Hour);
                        user_start_on <<= 3;
                        user_start_on |= (byte)(items[itemIndex].StartedOn.Value.Minute / 10); // 0-5
                        // Bytes 5 to 7 of the record hold the packed date, least significant byte
                        // first; for the example above these are 0x73, 0x6F, 0x32.
                        userTableRawByte[address++] = (byte)(user_start_on >> 0);
                        userTableRawByte[address++] = (byte)(user_start_on >> 8);
                        userTableRawByte[address++] = (byte)(user_start_on >> 16);

                        // User Optional Settings
                        UserOptions uo = 0;
                        if (items[itemIndex].FirstCardInEnabled)
                            uo |= UserOptions.FirstCardIn;
                        if (items[itemIndex].HandicapOpener)
                            uo |= UserOptions.HandicapEnabled;
                        if (items[itemIndex].CanDisengageEmergencyAlarm)
                            uo |= UserOptions.DisengageEmergencyAlarm;
                        if (!items[itemIndex].SendDisabled)
                            uo |= UserOptions.USER_ENABLED;
                        // Byte 8 holds the options. For example, an enabled user with only
                        // first-card-in set gives 0xF0 | 0x01 = 0xF1.
                        userTableRawByte[address++] = (byte)uo;

                        // Expires (Year: 2000-2015), (Month: 1-12), (Day: 1-31), (Hour: 0-23), (Minute: 0-50(10 min intervals))
                        // Updated to 2000-2050 on April 14, 2021
                        if (items[itemIndex].ExpiresOn == null)
                            items[itemIndex].ExpiresOn = new DateTime(2099, 1, 1);
                        // A missing expiry becomes 2099-01-01, stored with a year offset of 99. It
                        // is converted and packed the same way into bytes 9 to 11.
                        items[itemIndex].ExpiresOn = TimeZoneInfo.ConvertTimeFromUtc(items[itemIndex].ExpiresOn.Value, siteTimeZone);
                        UInt32 user_expires = 0;
                        if (items[itemIndex].ExpiresOn.Value.Year > 2000)
                            user_expires = (byte)(items[itemIndex].ExpiresOn.Value.Year - 2000);
                        user_expires <<= 4;
                        user_expires |= (byte)(items[itemIndex].ExpiresOn.Value.Month);
                        user_expires <<= 5;
                        user_expires |= (byte)(items[itemIndex].ExpiresOn.Value.Day);
                        user_expires <<= 5;
                        user_expires |= (byte)(items[itemIndex].ExpiresOn.Value.Hour);
                        user_expires <<= 3;
                        user_expires |= (byte)(items[itemIndex].ExpiresOn.Value.Minute / 10); // 0-5
                        userTableRawByte[address++] = (byte)(user_expires >> 0);
                        userTableRawByte[address++] = (byte)(user_expires >> 8);
                        userTableRawByte[address++] = (byte)(user_expires >> 16);

                        // User Pin Number
                        UInt32 upn = (UInt32)items[itemIndex].UserPinNumber;
                        // Bytes 12 to 15 hold the PIN, least significant byte first.
                        userTableRawByte[address++] = (byte)(upn >> 0);
                        userTableRawByte[address++] = (byte)(upn >> 8);
                        userTableRawByte[address++] = (byte)(upn >> 16);
                        userTableRawByte[address++] = (byte)(upn >> 24);

                        // Reader #1 Access Control
                        userTableRawByte[address++] = 0; //reserved
                        userTableRawByte[address++] = 0; //reserved
                        // Bytes 18 to 20 hold reader 1's time zone, holiday group and action. A
                        // null or negative time zone or holiday group is written as 0; the action
                        // is cast to a byte directly.
                        userTableRawByte[address++] = (byte)((items[itemIndex].TimeZoneReader1 < 0 || items[itemIndex].TimeZoneReader1 == null) ? (int)0 : items[itemIndex].TimeZoneReader1);
                        userTableRawByte[address++] = (byte)((items[itemIndex].UserHolidayGroupReader1 < 0 || items[itemIndex].UserHolidayGroupReader1 == null) ? (int)0 : items[itemIndex].UserHolidayGroupReader1);
                        userTableRawByte[address++] = (byte)items[itemIndex].ActionReader1;
                        // Reader #2 Access Control
                        userTableRawByte[address++] = (byte)((items[itemIndex].TimeZoneReader2 < 0 || items[itemIndex].TimeZoneReader2 == null) ? (int)0 : items[itemIndex].TimeZoneReader2);
                        userTableRawByte[address++] = (byte)((items[itemIndex].UserHolidayGroupReader2 < 0 || items[itemIndex].UserHolidayGroupReader2 == null) ? (int)0 : items[itemIndex].UserHolidayGroupReader2);
                        userTableRawByte[address++] = (byte)items[itemIndex].ActionReader2;

                        // Reserved
                        address += 8;

                        // Marks the 256-byte sector containing address - 1 as written. Dividing an
                        // absolute address by 256 gives the same index as (bank << 7) + sector.
                        numOfValidWordsInSector[(address - 1) / 256] = 1;
                        numOfValidWordsInSector2[(address - 1) / 256] = 1;
                    }
                }
                // Moves on to the next group's first item and to its index entry.
                itemId += (int)num_of_site_code_users;
                k++;
            }
            // Site Code
            for (int i = 0; i < usedSiteCodeIndex; i++)
            {
                if (siteCodeArray[i].halfBankNum == (UInt16.MaxValue))
                    break;
                // Index entry i goes at bank 98, byte 8 * i. The 8-byte entries never cross a
                // sector boundary, so marking the sector at the entry's start covers the whole
                // entry.
                address = ((UInt32)(SITE_CODE_BANK * BANK_SIZE) + ((UInt32)SITE_CODE_RECORD_BYTE_SIZE * (UInt32)i));
                numOfValidWordsInSector[(address) / 256] = 1;

                userTableRawByte[address++] = (byte)(siteCodeArray[i].siteCode >> 0);
                userTableRawByte[address++] = (byte)(siteCodeArray[i].siteCode >> 8);

                userTableRawByte[address++] = (byte)(siteCodeArray[i].halfBankNum >> 0);
                userTableRawByte[address++] = (byte)(siteCodeArray[i].halfBankNum >> 8);

                userTableRawByte[address++] = (byte)(siteCodeArray[i].numOfSiteCodeUsers >> 0);
                userTableRawByte[address++] = (byte)(siteCodeArray[i].numOfSiteCodeUsers >> 8);
                userTableRawByte[address++] = (byte)(siteCodeArray[i].numOfSiteCodeUsers >> 16);
                userTableRawByte[address++] = (byte)(siteCodeArray[i].numOfSiteCodeUsers >> 24);
            }
            #endregion

            #region Find the minimum values
            byte sectorcounter;
            UInt32 word;
            // For each sector marked 1, finds the last byte that is not 0xFF and turns it into a
            // length in words. The number of marked sectors in a bank becomes that bank's sector
            // count.
            for (int bank = 0; bank < BANK_COUNT; bank++)
            {
                sectorcounter = 0;
                for (int sector = 0; sector < (BANK_SIZE / 256); sector++)
                {
                    if (numOfValidWordsInSector[((bank << 7) + sector)] == 1)
                    {
                        sectorcounter++;
                        unchecked
                        {
                            // Scans down from offset 255 and stops at 1, so offset 0 is never
                            // tested. A sector that is entirely 0xFF after offset 0 ends with word
                            // = 0.
                            for (word = (256 - 1); word != 0; word--)
                            {
                                if ((userTableRawByte[(UInt32)((bank << 15) + (sector << 8) + word)] != byte.MaxValue))
                                {
                                    break;
                                }
                            }
                        }
                        // For example, a last used byte at offset 23 gives 23 / 2 + 1 = 12 words
                        // (24 bytes), and an offset of 255 gives 128 words, the whole sector.
                        numOfValidWordsInSector[((bank << 7) + sector)] = (byte)(word / 2 + 1);
                    }
                }
                numOfValidSectorsInBank[bank] = sectorcounter;
            }
            // Does the same for the second table, but works on userNameTableRawByte and
            // numOfValidWordsInSector2 and does not set any per-bank sector counts.
            for (int bank = 0; bank < BANK_COUNT_FLASH2; bank++)
            {
                for (int sector = 0; sector < (BANK_SIZE / 256); sector++)
                {
                    if (numOfValidWordsInSector2[((bank << 7) + sector)] == 1)
                    {
                        unchecked
                        {
                            for (word = (256 - 1); word != 0; word--)
                            {
                                if ((userNameTableRawByte[(UInt32)((bank << 15) + (sector << 8) + word)] != byte.MaxValue))
                                {
                                    break;
                                }
                            }
                        }
                        numOfValidWordsInSector2[((bank << 7) + sector)] = (byte)(word / 2 + 1);
                    }
                }
            }
            // Makes each bank's sent sectors run without gaps from sector 0. An unwritten sector
            // below the last used one is given a length of 1 word, and the bank's count grows by
            // one for each. For example, used sectors 0, 2 and 5 give 3 fillers and a count of 6.
            for (int bank = 0; bank < BANK_COUNT; bank++)
            {
                if (numOfValidSectorsInBank[bank] != 0)
                {
                    sectorcounter = 0;
                    byte filler_banks_sectors = 0;
                    for (int sector = 0; sector < (BANK_SIZE / 256); sector++)
                    {
                        if (numOfValidWordsInSector[((bank << 7) + sector)] != 0)
                        {
                            sectorcounter++;
                            if (sectorcounter == numOfValidSectorsInBank[bank])
                            {
                                break;
                            }
                        }
                        else
                        {
                            // Found unitialized space
                            numOfValidWordsInSector[((bank << 7) + sector)] = 1;
                            filler_banks_sectors++;
                        }
                    }
                    // After this, numOfValidSectorsInBank[bank] - 1 is the index of the bank's
                    // last used sector, which both GetTheNextBankSector and the last-sector search
                    // below depend on.
                    numOfValidSectorsInBank[bank] = (byte)(numOfValidSectorsInBank[bank] + filler_banks_sectors);
                }
            }
            // Fills gaps in the second table's sector lengths, using the first table's per-bank
            // counts to decide where to stop. The counts themselves are not changed.
            for (int bank = 0; bank < BANK_COUNT_FLASH2; bank++)
            {
                if (numOfValidSectorsInBank[bank] != 0)
                {
                    sectorcounter = 0;
                    for (int sector = 0; sector < (BANK_SIZE / 256); sector++)
                    {
                        if (numOfValidWordsInSector2[((bank << 7) + sector)] != 0)
                        {
                            sectorcounter++;
                            if (sectorcounter == numOfValidSectorsInBank[bank])
                            {
                                break;
                            }
                        }
                        else
                        {
                            // Found unitialized space
                            numOfValidWordsInSector2[((bank << 7) + sector)] = 1;
                        }
                    }
                }
            }
            lastBankNumber2 = 0;
            lastSectorNumberOfTheLastBank2 = 0;
            // Searches down from bank 97 for the highest bank with sectors and keeps it together
            // with its last sector index. Both results stay 0 if no bank has sectors.
            for (int bank = BANK_COUNT_FLASH2 - 1; bank >= 0; bank--)
            {
                if (numOfValidSectorsInBank[bank] != 0)
                {
                    lastBankNumber2 = (byte)bank;
                    lastSectorNumberOfTheLastBank2 = (byte)(numOfValidSectorsInBank[bank] - 1);
                    break;
                }
            }
            lastBankNumber = 0;
            lastSectorNumberOfTheLastBank = 0;
            // Does the same search from bank 98. That bank holds the site-code index, so it is the
            // result whenever any index entry was written.
            for (int bank = BANK_COUNT_FLASH1 - 1; bank >= 0; bank--)
            {
                if (numOfValidSectorsInBank[bank] != 0)
                {
                    lastBankNumber = (byte)bank;
                    lastSectorNumberOfTheLastBank = (byte)(numOfValidSectorsInBank[bank] - 1);
                    break;
                }
            }
            #endregion
        }
    }
}
