/*
 * Packs user records into a 106-bank flash image and splits the used part of it into update
 * packets. PopulateDataArray gives each run of users with the same site code a start bank. It
 * writes a 64-byte record per user into userTableRawByte and that user's 64 floor time-zone bytes
 * into userNameTableRawByte at the same offset. It then writes a site code index into banks 98 to
 * 105 and works out how many sectors each bank sends and how many 16-bit words each sector holds.
 * GetTablePackets walks those counts through GetTheNextBankSector and emits one packet per sector
 * with words, so it must run after PopulateDataArray.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ProtectorNet.Controllers;
using ProtectorNet.CommonActors;
using ProtectorNet.Utilities;

namespace ProtectorNet.ByteTable
{
    public class ELE8UserFloorTableFormatter : MultiBankTableFormatter<ELE8UserTable, ELE8UserTableCollection>
    {
        public const int START_BANK = 0;
        /// <summary>
        /// A bank is 32768 bytes, or 128 sectors of 256 bytes. Banks 0 to 97 hold user records and
        /// banks 98 to 105 hold the site code index, so each raw array is 106 * 32768 = 3473408
        /// bytes long.
        /// </summary>
        public const int BANK_COUNT = 106;
        public const int UT_START_BANK = 0;
        public const int UT_BANK_COUNT = 98;
        public const int SCT_START_BANK = 98;
        public const int SCT_BANK_COUNT = 8;

        /// <summary>
        /// For one site code, the first bank of its user run and its user count. bankNum 0xff with
        /// count 0xffffff means the site code got no bank.
        /// </summary>
        public struct SiteCodeFormat
        {
            public byte bankNum { get; set; }
            public uint numOfSiteCodeUsers { get; set; }
        }

        /// <summary>
        /// The highest bank holding any data and the index of its last counted sector, both set at
        /// the end of PopulateDataArray.
        /// </summary>
        protected byte lastBankNumber;
        protected byte lastSectorNumberOfTheLastBank;

        /// <summary>
        /// Same as the pair above, but only over the user banks 0 to 97.
        /// </summary>
        protected byte lastBankNumber2;
        protected byte lastSectorNumberOfTheLastBank2;
        /// <summary>
        /// Indexed directly by site code, so every 16-bit site code has a slot.
        /// </summary>
        protected SiteCodeFormat[] siteCodeArray = new SiteCodeFormat[65536];
        /// <summary>
        /// Byte address = (bank &lt;&lt; 15) + (sector &lt;&lt; 8) + offset. Bytes that are never
        /// written stay 0xff, and the word counting relies on this to find where a sector's data
        /// ends.
        /// </summary>
        protected byte[] userTableRawByte = new byte[3473408];

        /// <summary>
        /// Floor time-zone bytes, 64 per user, at the same address as that user's record in
        /// userTableRawByte.
        /// </summary>
        protected byte[] userNameTableRawByte = new byte[3473408];

        /// <summary>
        /// Per bank, how many sectors are sent starting at sector 0. There are 128 slots, though
        /// only 106 banks are used.
        /// </summary>
        protected byte[] numOfValidSectorsInBank = new byte[128];

        // this will help to identify and code only the sectors which contain valid information.       A valid sector mean there is at least one user inside it.
        protected byte[] numOfValidWordsInSector = new byte[16384];

        // this will inform the packet former of how many words are really valid in each one of the sectors. and how much they vary differ 
        // from being full.
        protected byte[] numOfValidWordsInSector2 = new byte[16384];




        /// <summary>
        /// The arrays are set up only here, and PopulateDataArray does not reset them, so each
        /// instance is meant to be populated once.
        /// </summary>
        public ELE8UserFloorTableFormatter(uint panelId) : base(panelId)
        {
            int i, j;

            for (i = 0; i < 65536; i++)
            {
                // bankNum 0xff is the test PopulateDataArray uses to skip a site code's entries
                // and to leave the site code out of the index.
                siteCodeArray[i].bankNum = 0xff;
                siteCodeArray[i].numOfSiteCodeUsers = 0xffffff;
            }

            for (i = 0; i < BANK_COUNT; i++)
            {
                for (j = 0; j < 128; j++)
                {
                    for (int k = 0; k < 256; k++)
                    {
                        // Bank i, sector j, byte k. For example, bank 1, sector 2, byte 3 is 32768
                        // + 512 + 3 = 33283.
                        userTableRawByte[(i << 15) + (j << 8) + k] = 0xff;
                        userNameTableRawByte[(i << 15) + (j << 8) + k] = 0xff;
                    }
                }
            }

            for (i = 0; i < 128; i++)
            {
                numOfValidSectorsInBank[i] = 0;
                for (j = 0; j < 128; j++)
                {
                    numOfValidWordsInSector[(i << 7) + j] = 0;
                    numOfValidWordsInSector2[(i << 7) + j] = 0;
                }
            }
        }

        public override IEnumerable<TablePacket> GetTablePackets()
        {
            // The walk starts at bank 0, sector 0 whatever the counts say; every later position
            // comes from GetTheNextBankSector.
            byte bank = 0;
            byte sector = 0;

            var packets = new List<TablePacket>();

            Tuple<byte, byte> t = null;
            // messageId grows once per visited position, even when that sector yields no packet,
            // so ids can have gaps.
            uint messageId = 1;

            do
            {
                if (t != null)
                {
                    bank = t.Item1;
                    sector = t.Item2;
                }

                // A zero word count means there is nothing to send. Before PopulateDataArray runs,
                // every count is zero, so the result is an empty list.
                if (numOfValidWordsInSector[(bank << 7) + sector] != 0)
                {

                    var packet = new TablePacket(PanelId, ServerPacketType.UpdateFlashUserFloorTable, PanelPacketType.UpdateFlashUserFloorTable_Ack, PanelPacketType.UpdateFlashUserFloorTable_Nack, messageId);
                    // The four-byte header is: bank, sector, the number of sectors the bank sends,
                    // and the number of words in this sector.
                    byte[] bitmapPayload = { bank, sector, numOfValidSectorsInBank[bank], numOfValidWordsInSector[(bank << 7) + sector] };
                    // A word is two bytes, so 96 words give a 192-byte payload.
                    packet.InitPayloadBuffer(bitmapPayload.Length, (numOfValidWordsInSector[(bank << 7) + sector] * 2));
                    byte[] payload = new byte[(numOfValidWordsInSector[(bank << 7) + sector] * 2)];
                    // Copies the first words * 2 bytes of userNameTableRawByte, starting at this
                    // sector's base address.
                    for (int j = 0; j < payload.Length; j++)
                        payload[j] = userNameTableRawByte[(bank << 15) + (sector << 8) + j];

                    packet.SetPayloadHeader(bitmapPayload);
                    packet.SetPayload(payload);
                    packet.SetPacketIdentifiers(messageId, bank, sector);
                    packets.Add(packet);
                }


                var next = GetTheNextBankSector(bank, sector);
                // Stops an endless walk: the loop throws if the next position is the same as the
                // current one.
                if (next != null && t != null && next.Item1 == t.Item1 && next.Item2 == t.Item2)
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");
                t = next;
                messageId++;

            } while (t != null);

            return packets;
        }


        /// <summary>
        /// Splits a byte into its quotient and remainder by 16; for example, 37 gives (2, 5).
        /// </summary>
        private Tuple<byte, byte> CalculateUtzFTzIndex(byte value)
        {
            byte sector = (byte)Math.Floor(value / 16.0);
            byte utzIndex = (byte)(value % 16.0);
            return new Tuple<byte, byte>(sector, utzIndex);
        }
        /// <summary>
        /// Same split by 16 as CalculateUtzFTzIndex.
        /// </summary>
        private Tuple<byte, byte> CalculateUtzHGIndex(byte value)
        {
            byte sector = (byte)Math.Floor(value / 16.0);
            byte utzIndex = (byte)(value % 16.0);
            return new Tuple<byte, byte>(sector, utzIndex);
        }
        /// <summary>
        /// Returns the position after (bank, sector), or null when none is left. It moves to the
        /// next sector only while that sector is inside the bank's sector count and has words.
        /// Otherwise it jumps to sector 0 of the next bank with a nonzero sector count. For
        /// example, if bank 3 sends 2 sectors, (3, 0) gives (3, 1), and (3, 1) gives the next bank
        /// with data. So no sector before a bank's last counted one may have zero words.
        /// </summary>
        public Tuple<byte, byte> GetTheNextBankSector(byte bank, byte sector)
        {
            if (bank >= BANK_COUNT)
                return null;

            if (numOfValidSectorsInBank[bank] > sector + 1)
            {
                sector += 1;
                if (numOfValidWordsInSector[(bank << 7) + sector] != 0)
                {
                    return new Tuple<byte, byte>(bank, sector);
                }
            }

            bank += 1;
            sector = 0;
            if (bank >= BANK_COUNT)
                return null;

            for (; bank < BANK_COUNT; bank++)
            {
                if (numOfValidSectorsInBank[bank] != 0)
                {
                    return new Tuple<byte, byte>(bank, sector);
                }
            }

            return null;
        }
        /// <summary>
        /// Besides filling the arrays and counters, this method changes the input entries: a
        /// missing StartedOn or ExpiresOn is set to the default date that gets written.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "4#")]
        public override void PopulateDataArray(Guid tenantId, ProtectorNet.Db.Customer customer, TimeZoneInfo siteTimeZone, ELE8UserTableCollection data)
        {
            // The first pass treats consecutive entries with the same SiteCode as one run. Equal
            // site codes must therefore be adjacent in the AsOrdered order, or a later run
            // overwrites an earlier run's slot.
            var userTableEntries = data.AsOrdered().ToArray();
            int i, j;
            int numberOfUserTableEntries = userTableEntries.Length;

            byte startBank = 0;

            // First pass gives each site code run a start bank. A run of n users takes n / 512 + 1
            // banks, e.g. 700 users take banks b and b+1, and the next site code starts at b+2.
            // The pass stops before a run would reach the site code index at bank 98.
            for (i = 0; i < numberOfUserTableEntries; i = j)
            {
                uint numOfSiteCodeUsers = 0;
                // SiteCode.Value throws for an entry that has no site code.
                siteCodeArray[userTableEntries[i].SiteCode.Value].bankNum = startBank;
                numOfSiteCodeUsers++;

                // Counts the run. j ends on the first entry of the next site code, and the outer
                // loop's i = j moves on to it.
                for (j = i + 1; j < numberOfUserTableEntries; j++)
                {
                    if (userTableEntries[j].SiteCode == userTableEntries[i].SiteCode)
                        numOfSiteCodeUsers++;
                    else
                        break;
                }

                siteCodeArray[userTableEntries[i].SiteCode.Value].numOfSiteCodeUsers = numOfSiteCodeUsers;
                // If the run would reach bank 98, its site code is reset to the sentinel and the
                // pass ends. For example, a run starting at bank 97 with 600 users gives 97 + 1 =
                // 98, so it is dropped.
                if (startBank + numOfSiteCodeUsers / 512 >= UT_BANK_COUNT)
                {
                    siteCodeArray[userTableEntries[i].SiteCode.Value].bankNum = 0xff;
                    siteCodeArray[userTableEntries[i].SiteCode.Value].numOfSiteCodeUsers = 0xffffff;
                    break;
                }
                startBank += (byte)(numOfSiteCodeUsers / 512);
                startBank++;
                // Once the next run would start at bank 98 nothing more fits, and all later site
                // codes keep bankNum 0xff.
                if (startBank >= (int)UT_BANK_COUNT)
                {
                    break;
                }
            }
            uint numberOfSiteUsers = 0;
            uint referenceAddress = 0;

            // The second pass writes each placed run. A user takes 64 bytes in each array, so a
            // bank holds 512 users and a 256-byte sector holds 4.
            for (i = 0; i < numberOfUserTableEntries; )
            {
                // Entries whose site code got no bank are not written.
                if (siteCodeArray[userTableEntries[i].SiteCode.Value].bankNum == 0xff)
                {
                    i++;
                    continue;
                }
                numberOfSiteUsers = siteCodeArray[userTableEntries[i].SiteCode.Value].numOfSiteCodeUsers;
                // Every run starts at sector 0 of its bank, and bankNum * 32768 is that bank's
                // first byte.
                referenceAddress = (uint)(siteCodeArray[userTableEntries[i].SiteCode.Value].bankNum * 32768);

                for (j = 0; j < numberOfSiteUsers; j++)
                {
                    var index = i + j;
                    uint refAddress2 = referenceAddress;
                    // Reads TimeZoneFloor1 to TimeZoneFloor64 by name through reflection. Negative
                    // values are written as 0.
                    for (int k = 0; k < 64; k++, referenceAddress++)
                    {
                        var floorTz = (int)userTableEntries[index].GetType().GetProperty("TimeZoneFloor" + (k + 1).ToString()).GetValue(userTableEntries[index], null);
                        if (floorTz < 0)
                            floorTz = 0;
                        byte floorValue = (byte)floorTz;
                        userNameTableRawByte[referenceAddress] = floorValue;
                    }

                    // Rewinds so the user record starts at the same offset as the floor bytes just
                    // written. The 64 record bytes below then leave referenceAddress at the next
                    // user's slot.
                    referenceAddress = refAddress2;
                    // Record layout, 64 bytes in all: card number (4 bytes, low byte first),
                    // security byte, start day, month and year, options byte, expiry day, month
                    // and year, PIN (4 bytes, low byte first), then 48 bytes of packed holiday
                    // groups.
                    var uintTemp = (uint)userTableEntries[index].CardNumber.Value;

                    userTableRawByte[referenceAddress++] = (byte)uintTemp;
                    userTableRawByte[referenceAddress++] = (byte)(uintTemp >> 8);
                    userTableRawByte[referenceAddress++] = (byte)(uintTemp >> 16);
                    userTableRawByte[referenceAddress++] = (byte)(uintTemp >> 24);

                    UserSecuritySettings uTempSetting = 0;

                    if (userTableEntries[index].IsMaster)
                        uTempSetting |= UserSecuritySettings.IsMaster;
                    if (userTableEntries[index].IsSupervisor)
                        uTempSetting |= UserSecuritySettings.IsSupervisor;
                    if (userTableEntries[index].IsSecurity)
                        uTempSetting |= UserSecuritySettings.IsSecurity;
                    if (userTableEntries[index].CanTripleSwipe)
                        uTempSetting |= UserSecuritySettings.HasTripleSwipe;

                    // The flags take bits 4 to 7 and SecurityLevel is ORed into the same byte. For
                    // example, IsMaster with level 3 gives 128 | 3 = 131.
                    var securitySetting = (byte)(short)uTempSetting | (byte)userTableEntries[index].SecurityLevel;
                    userTableRawByte[referenceAddress++] = (byte)securitySetting;




                    if (userTableEntries[index].StartedOn.HasValue)
                    {
                        userTableRawByte[referenceAddress++] = (byte)userTableEntries[index].StartedOn.Value.Day;
                        userTableRawByte[referenceAddress++] = (byte)userTableEntries[index].StartedOn.Value.Month;
                        // The year is stored as years after 2000, so 2024 becomes 24; any year
                        // before 2000 becomes 0.
                        userTableRawByte[referenceAddress++] = (userTableEntries[index].StartedOn.Value.Year < 2000) ? (byte)0 : (byte)(userTableEntries[index].StartedOn.Value.Year - 2000);
                    }
                    else
                    {
                        // A missing start date is written as 1 January 2012 (bytes 1, 1, 12) and
                        // is also stored back into the entry.
                        userTableEntries[index].StartedOn = new DateTime(2012, 1, 1);
                        userTableRawByte[referenceAddress++] = (byte)userTableEntries[index].StartedOn.Value.Day;
                        userTableRawByte[referenceAddress++] = (byte)userTableEntries[index].StartedOn.Value.Month;
                        userTableRawByte[referenceAddress++] = (userTableEntries[index].StartedOn.Value.Year < 2000) ? (byte)0 : (byte)(userTableEntries[index].StartedOn.Value.Year - 2000);

                    }

                    // Options byte built from the user's first-card-in, handicap opener and
                    // emergency alarm flags.
                    userTableRawByte[referenceAddress++] = (byte)(short)CalculateUserBitFieldValues(userTableEntries[index]);

                    if (userTableEntries[index].ExpiresOn.HasValue)
                    {
                        userTableRawByte[referenceAddress++] = (byte)userTableEntries[index].ExpiresOn.Value.Day;
                        userTableRawByte[referenceAddress++] = (byte)userTableEntries[index].ExpiresOn.Value.Month;
                        userTableRawByte[referenceAddress++] = (userTableEntries[index].ExpiresOn.Value.Year < 2000) ? (byte)0 : (byte)(userTableEntries[index].ExpiresOn.Value.Year - 2000);

                    }
                    else
                    {
                        // A missing expiry date is written as 1 January 2099 (bytes 1, 1, 99) and
                        // is also stored back into the entry.
                        userTableEntries[index].ExpiresOn = new DateTime(2099, 1, 1);
                        userTableRawByte[referenceAddress++] = (byte)userTableEntries[index].ExpiresOn.Value.Day;
                        userTableRawByte[referenceAddress++] = (byte)userTableEntries[index].ExpiresOn.Value.Month;
                        userTableRawByte[referenceAddress++] = (userTableEntries[index].ExpiresOn.Value.Year < 2000) ? (byte)0 : (byte)(userTableEntries[index].ExpiresOn.Value.Year - 2000);

                    }

                    uintTemp = (uint)userTableEntries[index].UserPinNumber;

                    userTableRawByte[referenceAddress++] = (byte)uintTemp;
                    userTableRawByte[referenceAddress++] = (byte)(uintTemp >> 8);
                    userTableRawByte[referenceAddress++] = (byte)(uintTemp >> 16);
                    userTableRawByte[referenceAddress++] = (byte)(uintTemp >> 24);


                    // Packs the 64 holiday group values four per step into 3 bytes, 6 bits each:
                    // byte 0 = v1 | v2 << 6, byte 1 = v2 >> 2 | v3 << 4, byte 2 = v3 >> 4 | v4 <<
                    // 2. For example, 5, 9, 0, 1 give 69, 2, 4. Sixteen steps make 48 bytes.
                    for (int k = 0; k < 64; k += 4)
                    {
                        var tz1 = (int)userTableEntries[index].GetType().GetProperty("UserHolidayGroupFloor" + (k + 1).ToString()).GetValue(userTableEntries[index], null);
                        var tz2 = (int)userTableEntries[index].GetType().GetProperty("UserHolidayGroupFloor" + (k + 2).ToString()).GetValue(userTableEntries[index], null);
                        var tz3 = (int)userTableEntries[index].GetType().GetProperty("UserHolidayGroupFloor" + (k + 3).ToString()).GetValue(userTableEntries[index], null);
                        var tz4 = (int)userTableEntries[index].GetType().GetProperty("UserHolidayGroupFloor" + (k + 4).ToString()).GetValue(userTableEntries[index], null);

                        byte utz1 = (byte)((tz1 < 0) ? 0 : tz1);
                        byte utz2 = (byte)((tz2 < 0) ? 0 : tz2);
                        byte utz3 = (byte)((tz3 < 0) ? 0 : tz3);
                        byte utz4 = (byte)((tz4 < 0) ? 0 : tz4);


                        userTableRawByte[referenceAddress] = utz1;
                        userTableRawByte[referenceAddress++] |= (byte)(utz2 << 6);
                        userTableRawByte[referenceAddress] = (byte)(utz2 >> 2);
                        userTableRawByte[referenceAddress++] |= (byte)(utz3 << 4);
                        userTableRawByte[referenceAddress] = (byte)(utz3 >> 4);
                        userTableRawByte[referenceAddress++] |= (byte)(utz4 << 2);
                    }

                    // Flags the sector that holds the record's last byte in both counters; the
                    // marker 1 is later replaced by a word count. The address divided by 256
                    // equals bank * 128 + sector, the same index as (bank << 7) + sector. For
                    // example, the sixth user of bank 2 ends at byte 65919, which gives index 257:
                    // bank 2, sector 1.
                    numOfValidWordsInSector[(referenceAddress - 1) / (256)] = 1;
                    numOfValidWordsInSector2[(referenceAddress - 1) / (256)] = 1;
                }

                // Here j equals the run length, so i moves to the first entry after the run.
                i += j;
            }



            // Writes the site code index into banks 98 to 105: 1024 sectors of 64 four-byte slots,
            // one slot per site code. Because + binds tighter than >>, the slot index ((i << 8) +
            // j) >> 2 is i * 64 + j / 4. For example, site code 100 sits in sector 1 of bank 98 at
            // byte 144. A slot holds the start bank, then the user count in 3 bytes, low byte
            // first.
            for (i = 0; i < (SCT_BANK_COUNT << 7); i++)
            {
                for (j = 0; j < 256; j += 4)
                {
                    if (siteCodeArray[(i << 8) + j >> 2].bankNum != 0xff)
                    {
                        numOfValidWordsInSector[12544 + i] = 1;
                        userTableRawByte[3211264 + (i << 8) + j] = siteCodeArray[(i << 8) + j >> 2].bankNum;
                        userTableRawByte[3211264 + (i << 8) + j + 1] = (byte)siteCodeArray[(i << 8) + j >> 2].numOfSiteCodeUsers;
                        userTableRawByte[3211264 + (i << 8) + j + 2] = (byte)(siteCodeArray[(i << 8) + j >> 2].numOfSiteCodeUsers >> 8);
                        userTableRawByte[3211264 + (i << 8) + j + 3] = (byte)(siteCodeArray[(i << 8) + j >> 2].numOfSiteCodeUsers >> 16);
                    }
                }
            }

            byte numberOfSectorsInBank = 0;
            uint k2 = 0xffffffff;

            // For the user banks, counts flagged sectors from sector 0 up to the first unflagged
            // one, and turns each flag into a word count. If the last non-0xff byte is at offset
            // k2, the count is k2 / 2 + 1 words; for example, offset 191 gives 96 words, or 192
            // bytes.
            for (i = 0; i < UT_BANK_COUNT; i++)
            {
                numberOfSectorsInBank = 0;

                for (j = 0; j < 128; j++)
                {
                    if (numOfValidWordsInSector[(i << 7) + j] == 1)
                    {
                        numberOfSectorsInBank++;
                        // The scan stops at offset 0 without testing it, so a flagged sector with
                        // no other data still counts as 1 word.
                        for (k2 = 255; k2 > 0; k2--)
                        {
                            if (userTableRawByte[(i << 15) + (j << 8) + k2] != 0xff)
                                break;
                        }
                        numOfValidWordsInSector[(i << 7) + j] = (byte)((k2 / 2) + 1);
                    }
                    else
                        break;
                }

                numOfValidSectorsInBank[i] = numberOfSectorsInBank;
            }

            // The same word counting for userNameTableRawByte, stored in numOfValidWordsInSector2;
            // the per-bank sector counts are left as they are.
            for (i = 0; i < UT_BANK_COUNT; i++)
            {
                for (j = 0; j < 128; j++)
                {
                    if (numOfValidWordsInSector2[(i << 7) + j] == 1)
                    {

                        for (k2 = 255; k2 > 0; k2--)
                        {
                            if (userNameTableRawByte[(i << 15) + (j << 8) + k2] != 0xff)
                                break;
                        }
                        numOfValidWordsInSector2[(i << 7) + j] = (byte)((k2 / 2) + 1);
                    }
                    else
                        break;
                }
            }

            // In the site code banks, flagged sectors are counted even after a gap, because unused
            // site codes can leave unflagged sectors between used ones.
            for (i = UT_BANK_COUNT; i < BANK_COUNT; i++)
            {
                numberOfSectorsInBank = 0;

                for (j = 0; j < 128; j++)
                {
                    if (numOfValidWordsInSector[(i << 7) + j] == 1)
                    {
                        numberOfSectorsInBank++;
                        for (k2 = 255; k2 > 0; k2--)
                        {
                            if (userTableRawByte[(i << 15) + (j << 8) + k2] != 0xff)
                                break;
                        }
                        numOfValidWordsInSector[(i << 7) + j] = (byte)((k2 / 2) + 1);
                    }
                }

                numOfValidSectorsInBank[i] = numberOfSectorsInBank;

            }

            // Fills the gaps in the site code banks so that GetTheNextBankSector, which leaves a
            // bank at a zero-word sector, reaches every flagged sector. Each zero sector before
            // the last flagged one gets 1 word and is added to the bank's count. For example,
            // flagged sectors 0 and 3 give a count of 2; sectors 1 and 2 become 1 word each, and
            // the count becomes 4.
            for (i = UT_BANK_COUNT; i < BANK_COUNT; i++)
            {
                if (numOfValidSectorsInBank[i] != 0)
                {
                    numberOfSectorsInBank = 0;
                    var numOfZeroInSectors = 0;
                    for (j = 0; j < 128; j++)
                    {
                        if (numOfValidWordsInSector[(i << 7) + j] != 0)
                        {
                            numberOfSectorsInBank++;
                            if (numberOfSectorsInBank == numOfValidSectorsInBank[i])
                                break;
                        }
                        else
                        {
                            numOfValidWordsInSector[(i << 7) + j] = 1;
                            numOfZeroInSectors++;
                        }

                    }
                    numOfValidSectorsInBank[i] += (byte)numOfZeroInSectors;

                }
            }

            // Finds the highest user bank with data; both values stay 0 when nothing was counted.
            lastBankNumber2 = 0;
            lastSectorNumberOfTheLastBank2 = 0;

            for (i = UT_BANK_COUNT - 1; i >= 0; i--)
            {
                if (numOfValidSectorsInBank[i] != 0)
                {
                    lastBankNumber2 = (byte)i;
                    lastSectorNumberOfTheLastBank2 = (byte)(numOfValidSectorsInBank[i] - 1);
                    break;
                }
            }



            // Same search over all 106 banks, so the site code banks are included.
            lastBankNumber = 0;
            lastSectorNumberOfTheLastBank = 0;

            for (i = BANK_COUNT - 1; i >= 0; i--)
            {
                if (numOfValidSectorsInBank[i] != 0)
                {
                    lastBankNumber = (byte)i;
                    lastSectorNumberOfTheLastBank = (byte)(numOfValidSectorsInBank[i] - 1);
                    break;
                }
            }

            return;

        }

        /// <summary>
        /// Bit values of the options byte in a user record.
        /// </summary>
        [Flags]
        [SuppressMessage("Microsoft.Design", "CA1008:EnumsShouldHaveZeroValue")]
        public enum UserOptions : short
        {
            FirstCardIn = 1,
            HandicapEnabled = 2,
            DisengageEmergencyAlarm = 4
        }

        /// <summary>
        /// Bits 4 to 7 of a record's security byte; the low bits carry SecurityLevel.
        /// </summary>
        [Flags]
        [SuppressMessage("Microsoft.Design", "CA1008:EnumsShouldHaveZeroValue")]
        public enum UserSecuritySettings : short
        {
            IsMaster = 128,
            IsSupervisor = 64,
            IsSecurity = 32,
            HasTripleSwipe = 16
        }

        /// <summary>
        /// ORs one bit per enabled option; for example, first card in plus handicap opener gives 3.
        /// </summary>
        static UserOptions CalculateUserBitFieldValues(ELE8UserTable uTable)
        {
            UserOptions tempOption = 0;
            if (uTable.FirstCardInEnabled)
                tempOption |= UserOptions.FirstCardIn;
            if (uTable.HandicapOpener)
                tempOption |= UserOptions.HandicapEnabled;
            if (uTable.CanDisengageEmergencyAlarm)
                tempOption |= UserOptions.DisengageEmergencyAlarm;

            return tempOption;
        }


    }
}
