/*
 * Builds the user table image for a panel. PopulateDataArray groups users by site code and gives
 * each site code's run a series of 32 KB banks, each holding 512 records of 64 bytes. For every
 * user it writes the card number, flags, packed start and expiry times, PIN and packed holiday
 * groups into userTableRawByte, and the floor time zones into userNameTableRawByte at the same
 * offset. It then writes a 4-byte entry per site code into banks 98-105, turns per-sector "used"
 * flags into word counts, and records the last used bank and sector. GetTablePackets must run
 * afterwards; it walks the used sectors through GetTheNextBankSector. PopulateDataArray never
 * resets the arrays the constructor fills, so a second call on one instance builds on the first
 * call's data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtectorNet.Controllers;
using ProtectorNet.Db;
using ProtectorNet.Utilities;

namespace ProtectorNet.ByteTable
{
    public class ELE8UserTableFormatter : MultiBankTableFormatter<ELE8UserTable, ELE8UserTableCollection>
    {
        /// <summary>
        /// One entry per site code. bankNum is the first user bank given to that code's run, or
        /// 0xFF when the code is absent. numOfSiteCodeUsers is the run's user count and is later
        /// stored as 24 bits.
        /// </summary>
        public struct SiteCodeFormat
        {
            public byte bankNum { get; set; }
            public uint numOfSiteCodeUsers { get; set; }
        }

        //Table Seperation
        //User Table
        //BANKs 0 - 97
        //Site Code Table
        //BANKs 98 - 105
        //User Name Table
        //BANKs 0- 97


        public new const int START_BANK = 0;
        /// <summary>
        /// This is 98 user banks plus 8 site-code banks. Each bank is 32768 bytes, that is 128
        /// sectors of 256 bytes, addressed as (bank &lt;&lt; 15) + (sector &lt;&lt; 8) + offset.
        /// </summary>
        public new const int BANK_COUNT = 106;

        public const int UT_START_BANK = 0;
        public const int UT_BANK_COUNT = 98;

        public const int SCT_START_BANK = 98;
        /// <summary>
        /// 8 banks of 32768 bytes hold 65536 four-byte entries, one for every possible site code.
        /// </summary>
        public const int SCT_BANK_COUNT = 8;

        /// <summary>
        /// These are set at the end of PopulateDataArray. The unsuffixed pair describes the last
        /// site-code bank, and the pair ending in 2 describes the last user bank.
        /// </summary>
        protected byte lastBankNumber;
        protected byte lastSectorNumberOfTheLastBank;

        protected byte lastBankNumber2;
        protected byte lastSectorNumberOfTheLastBank2;

        /// <summary>
        /// The array is indexed directly by site code, so a SiteCode outside 0-65535 throws
        /// IndexOutOfRangeException.
        /// </summary>
        protected SiteCodeFormat[] siteCodeArray = new SiteCodeFormat[65536];  //65536 is maximum site code decimal value

        /// <summary>
        /// Both tables share one layout: a user's 64-byte name record sits at the same address as
        /// the user's 64-byte user record.
        /// </summary>
        protected byte[] userTableRawByte = new byte[32768 * BANK_COUNT];
        protected byte[] userNameTableRawByte = new byte[32768 * BANK_COUNT];

        /// <summary>
        /// numOfValidSectorsInBank is kept per bank. The word arrays are kept per sector, at index
        /// (bank &lt;&lt; 7) + sector. They first hold 1 as a "sector used" flag, and that flag is
        /// later replaced by the word count. The array ending in 2 tracks the name table.
        /// </summary>
        protected byte[] numOfValidSectorsInBank = new byte[128];
        protected byte[] numOfValidWordsInSector = new byte[16384];
        protected byte[] numOfValidWordsInSector2 = new byte[16384];


        /// <summary>
        /// These are the upper four bits of the security byte. The lower bits come from
        /// SecurityLevel, which is OR-ed in when a record is written.
        /// </summary>
        [Flags] 
        public enum UserSecuritySettings : short
        {
            IsMaster = (byte)0x80,
            IsSupervisor = (byte)0x40,
            IsSecurity = (byte)0x20,
            HasTripleSwipe = (byte)0x10,
        }

        /// <summary>
        /// These are the bits of the options byte; USER_ENABLED is set on every record that is
        /// written.
        /// </summary>
        [Flags]
        public enum UserOptions : short
        {
            DisengageEmergencyAlarm = (byte)0x04,
            HandicapEnabled = (byte)0x02,
            FirstCardIn = (byte)0x01,
            USER_ENABLED = (byte)0x80,
        }

        public ELE8UserTableFormatter(UInt32 panelId)
            : base(panelId)
        {
            //set defaults

            int i;
            int j;

            // A bankNum of 0xFF marks a site code with no users, and the site-code table writer
            // skips such entries.
            for (i = 0; i < 65536; i++)
            {
                siteCodeArray[i].bankNum = 0xFF;
                siteCodeArray[i].numOfSiteCodeUsers = 0xFFFFFF;  //0xFFFFFF indicates non existing Site Code
            }

            // The raw tables start as 0xFF so that trailing 0xFF bytes mark the unused end of a
            // sector when word counts are derived.
            for (i = 0; i < BANK_COUNT; i++)
                for (j = 0; j < 128; j++)
                {
                    for (int k = 0; k < 256; k++)
                    {
                        userTableRawByte[(i << 15) + (j << 8) + k] = 0xFF;
                        userNameTableRawByte[(i << 15) + (j << 8) + k] = 0xFF;
                    }
                }

            // All counts start at zero, so only sectors flagged during population produce packets.
            for (i = 0; i < 128; i++)
            {
                numOfValidSectorsInBank[i] = 0x00;
                for (j = 0; j < 128; j++)
                {
                    numOfValidWordsInSector[(i << 7) + j] = 0x00;
                    numOfValidWordsInSector2[(i << 7) + j] = 0x00;
                }
            }
        }

        /// <summary>
        /// Walks the positions from bank 0, sector 0 through GetTheNextBankSector and emits one
        /// LoadTablePacket for each sector with a nonzero word count. Only userTableRawByte is sent
        /// here.
        /// </summary>
        public override IEnumerable<TablePacket> GetTablePackets()
        {
            byte currentBank = START_BANK;
            byte currentSector = 0x00;
            List<TablePacket> tablePackets = new List<TablePacket>();

            Tuple<byte, byte> LastBankandSectorCalculated = null;

            // IDs start at 1 and grow once per visited position, so positions without words leave
            // gaps in the sequence.
            var sequenceID = UInt32.MinValue + 1;

            do
            {
                if (LastBankandSectorCalculated != null)
                {
                    currentBank = LastBankandSectorCalculated.Item1;
                    currentSector = LastBankandSectorCalculated.Item2;
                }

                if (numOfValidWordsInSector[(currentBank << 7) + currentSector] != 0)
                {
                    var packet = new TablePacket(PanelId, ServerPacketType.UpdateFlashUserTable, PanelPacketType.UpdateFlashUserTable_Ack, PanelPacketType.UpdateFlashUserTable_Nack, sequenceID);

                    // The header holds the bank, the sector, the bank's sector count and the
                    // sector's word count. The payload is twice the word count in bytes.
                    byte[] metaData = { currentBank, currentSector, numOfValidSectorsInBank[currentBank], numOfValidWordsInSector[(currentBank << 7) + currentSector] };

                    packet.InitPayloadBuffer(metaData.Length, numOfValidWordsInSector[(currentBank << 7) + currentSector] * 2);

                    byte[] senddatabuf = new byte[numOfValidWordsInSector[(currentBank << 7) + currentSector] * 2];

                    for (int intCount = 0; intCount < senddatabuf.Length; intCount++)
                        senddatabuf[intCount] = userTableRawByte[(currentBank << 15) + (currentSector << 8) + intCount];

                    packet.SetPayloadHeader(metaData);
                    packet.SetPayload(senddatabuf);
                    packet.SetPacketIdentifiers(sequenceID, currentBank, currentSector);

                    tablePackets.Add(packet);
                }

                var nextOne = GetTheNextBankSector(currentBank, currentSector);

                if (nextOne != null && LastBankandSectorCalculated != null && nextOne.Item1 == LastBankandSectorCalculated.Item1 && nextOne.Item2 == LastBankandSectorCalculated.Item2)
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");

                LastBankandSectorCalculated = nextOne;
                sequenceID++;
            } while (LastBankandSectorCalculated != null);

            return tablePackets;
        }

        /// <summary>
        /// Returns the next sector of the same bank when it lies within the bank's sector count and
        /// has words. Otherwise it returns the first later bank with any sectors, at sector 0, or
        /// null once the walk passes bank 105. Example: in a bank with 3 sectors, sector 1 leads to
        /// sector 2, and sector 2 leads to the next non-empty bank. A zero-word sector ends its
        /// bank early, so each bank's sectors must form a run without gaps.
        /// </summary>
        public Tuple<byte, byte> GetTheNextBankSector(byte bank, byte sector)
        {
            if (bank >= BANK_COUNT)
                return null;

            if (numOfValidSectorsInBank[bank] > sector + 1) //This is the current Bank
            {
                sector++;

                if (numOfValidWordsInSector[(bank << 7) + sector] != 0)
                    return new Tuple<byte, byte>(bank, sector);
            }

            bank++;
            sector = 0x00;

            if (bank >= BANK_COUNT)
                return null;

            for (; bank < BANK_COUNT; bank++)
                if (numOfValidSectorsInBank[bank] != 0) //Maybe there is a Bank that has no valid sectors!!
                    return new Tuple<byte, byte>(bank, sector);

            return null;
        }

        /// <summary>
        /// Fills the user, name and site-code tables from data. It also overwrites StartedOn and
        /// ExpiresOn on the passed entries with site-local values. It throws
        /// InvalidOperationException when the site-code runs need more than the 98 user banks.
        /// </summary>
        public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, ELE8UserTableCollection data)
        {
            ELE8UserTable[] tables = data.AsOrdered().ToArray();

            bool bExceed = false;

            //Site code validation
            int validSiteCode = 1; 
            int count = tables.Length;
            byte bankNum = 0;

            // Counts each run of equal SiteCode values, so users sharing a site code must be
            // adjacent in the AsOrdered result. Each run gets the next free bank, and the bank
            // then advances by users / 512 plus one. Example: a run of 100 users at bank 0 uses
            // only bank 0, while a run of 600 users starting at bank 1 uses banks 1-2, so the next
            // run starts at bank 3.
            for (int iCount = 0; iCount < count;)
            {
                uint numOfSiteCodeUsers = 0;

                // A user without a SiteCode makes .Value throw InvalidOperationException.
                siteCodeArray[tables[iCount].SiteCode!.Value].bankNum = bankNum;
                numOfSiteCodeUsers++;

                int i;
                for (i = iCount + 1; i < count; i++)
                {
                    if (tables[i].SiteCode == tables[iCount].SiteCode)
                        numOfSiteCodeUsers++;
                    else 
                    {
                        // validSiteCode starts at 1 for the first run and goes up by one each time
                        // the site code changes.
                        validSiteCode++;
                        break;
                    }
                }

                siteCodeArray[tables[iCount].SiteCode!.Value].numOfSiteCodeUsers = numOfSiteCodeUsers;
                bankNum += (byte)(numOfSiteCodeUsers / 512);

                // A bankNum above 98 means the next run would start past the user banks. Both this
                // flag and a count above 98 site codes raise the exception below; empty input
                // passes.
                if (++bankNum > 98)
                {
                    bExceed = true;
                    break;
                }

                iCount = i;
            }


            //Validation part here for the Number of SiteCode Users (validSiteCode) and Total Users.
            if (validSiteCode > 98 || bExceed == true)
                throw new InvalidOperationException("Maximum Number Site Code and User Combinations has been exceeded");


            uint startingIndex = 0;
            uint startingAddress = 0;

            for (int iCount = 0; iCount < count;)
            {
                // startingIndex holds the run's user count, not an index. startingAddress is the
                // run's first byte, at bank * 32768.
                startingIndex = siteCodeArray[tables[iCount].SiteCode!.Value].numOfSiteCodeUsers;
                startingAddress = siteCodeArray[tables[iCount].SiteCode!.Value].bankNum * 0x8000U;

                for (int i = 0; i < startingIndex; i++) //startingIndex User Per Card
                {

                    int index = iCount + i;
                    uint address = startingAddress;

                    // Writes TimeZoneFloor1 to TimeZoneFloor64 as one byte each into the name
                    // table, turning negative values into 0. The properties are looked up by name,
                    // so renaming them breaks this loop at runtime.
                    for (int j = 0; j < 64; j++, startingAddress++)
                    {
                        byte temp;
                        int userNameField = (int)tables[index].GetType().GetProperty("TimeZoneFloor" + (j + 1).ToString()).GetValue(tables[index], null)!;
                        if (userNameField < 0) userNameField = 0;

                        temp = (byte)userNameField;
                        userNameTableRawByte[startingAddress] = temp;
                    }

                    // Rewinds to the start of the record so the user record uses the same offset
                    // as the name record. After the writes below, startingAddress ends at address
                    // + 64, which is where the next user's record begins.
                    startingAddress = address;

                    var cardNumber = (uint)(tables[index].CardNumber);

                    // The card number is stored in 4 bytes, low byte first.
                    userTableRawByte[startingAddress++] = (byte)cardNumber;
                    userTableRawByte[startingAddress++] = (byte)(cardNumber >> 8);
                    userTableRawByte[startingAddress++] = (byte)(cardNumber >> 16);
                    userTableRawByte[startingAddress++] = (byte)(cardNumber >> 24);

                    UserSecuritySettings securitySettings = 0x00;

                    if (tables[index].IsMaster)
                        securitySettings |= UserSecuritySettings.IsMaster;

                    if (tables[index].IsSupervisor)
                        securitySettings |= UserSecuritySettings.IsSupervisor;

                    if (tables[index].IsSecurity)
                        securitySettings |= UserSecuritySettings.IsSecurity;

                    if (tables[index].CanTripleSwipe)
                        securitySettings |= UserSecuritySettings.HasTripleSwipe;

                    // The flag bits go in the high nibble and SecurityLevel is OR-ed in, so a
                    // SecurityLevel above 0x0F would overlap the flags.
                    int securityLevel = (byte)securitySettings | (byte)tables[index].SecurityLevel;

                    userTableRawByte[startingAddress++] = (byte)securityLevel;

                    // A missing start time gets a fixed default. The value is read as UTC,
                    // converted to the site time zone, and written back to the entry.
                    if (tables[index].StartedOn == null)
                        tables[index].StartedOn = new DateTime(2012, 1, 1);
                    tables[index].StartedOn = TimeZoneInfo.ConvertTimeFromUtc((DateTime)tables[index].StartedOn!, siteTimeZone);

                    // The 24 bits are packed from high to low as: 7-bit year offset from 2000 (0
                    // for 2000 or earlier), 4-bit month, 5-bit day, 5-bit hour and 3-bit minute /
                    // 10. They are stored low byte first. Example: year offset 1, month 1, day 1,
                    // hour 0, minute 0 give 0x022100, written as 0x00, 0x21, 0x02.
                    uint lg = 0x00;

                    if (tables[index].StartedOn.Value.Year > 2000) lg = (byte)(tables[index].StartedOn!.Value.Year - 2000); // Beware that, year should be less than 128.
                    lg <<= 4;
                    lg |= (byte)tables[index].StartedOn!.Value.Month;
                    lg <<= 5;
                    lg |= (byte)tables[index].StartedOn!.Value.Day;
                    lg <<= 5;
                    lg |= (byte)tables[index].StartedOn!.Value.Hour;
                    lg <<= 3;
                    lg |= (byte)((tables[index].StartedOn!.Value.Minute) / 10);

                    userTableRawByte[startingAddress++] = (byte)lg;
                    userTableRawByte[startingAddress++] = (byte)(lg >> 8);
                    userTableRawByte[startingAddress++] = (byte)(lg >> 16);

                    // FirstCardIn is 0x01, HandicapEnabled 0x02 and DisengageEmergencyAlarm 0x04.
                    // USER_ENABLED (0x80) is always added.
                    UserOptions userOptions = 0x00;

                    if (tables[index].FirstCardInEnabled)
                        userOptions |= UserOptions.FirstCardIn;

                    if (tables[index].HandicapOpener)
                        userOptions |= UserOptions.HandicapEnabled;

                    if (tables[index].CanDisengageEmergencyAlarm)
                        userOptions |= UserOptions.DisengageEmergencyAlarm;

                    userOptions |= UserOptions.USER_ENABLED;

                    userTableRawByte[startingAddress++] = (byte)userOptions;

                    // A missing expiry gets a fixed default. Like the start time, it is converted
                    // to the site time zone before any of its fields are packed.
                    if (tables[index].ExpiresOn == null)
                        tables[index].ExpiresOn = new DateTime(2099, 1, 1);

                    tables[index].ExpiresOn = TimeZoneInfo.ConvertTimeFromUtc((DateTime)tables[index].ExpiresOn!, siteTimeZone);

                    lg = 0x00;
                    if (tables[index].ExpiresOn!.Value.Year > 2000) lg = (byte)(tables[index].ExpiresOn!.Value.Year - 2000); // Beware that, year should be less than 128.

                    lg <<= 4;
                    lg |= (byte)tables[index].ExpiresOn!.Value.Month;
                    lg <<= 5;
                    lg |= (byte)tables[index].ExpiresOn!.Value.Day;
                    lg <<= 5;
                    lg |= (byte)tables[index].ExpiresOn!.Value.Hour;
                    lg <<= 3;
                    lg |= (byte)((tables[index].ExpiresOn!.Value.Minute) / 10);

                    userTableRawByte[startingAddress++] = (byte)lg;
                    userTableRawByte[startingAddress++] = (byte)(lg >> 8);
                    userTableRawByte[startingAddress++] = (byte)(lg >> 16);

                    // The PIN is stored in 4 bytes, low byte first.
                    var pin = (uint)(tables[index].UserPinNumber);

                    userTableRawByte[startingAddress++] = (byte)pin;
                    userTableRawByte[startingAddress++] = (byte)(pin >> 8);
                    userTableRawByte[startingAddress++] = (byte)(pin >> 16);
                    userTableRawByte[startingAddress++] = (byte)(pin >> 24);

                    // Packs the 64 holiday groups four at a time into 3 bytes, 6 bits each: A uses
                    // bits 0-5, B uses bits 6-11, C uses bits 12-17 and D uses bits 18-23, with
                    // negative values turned into 0. Example: A=1, B=2, C=3, D=4 give bytes 0x81,
                    // 0x30, 0x10. The 16 passes of 3 bytes finish the 64-byte record.
                    for (int j = 0; j < 64; j += 4)
                    {
                        var groupA = (int)tables[index].GetType().GetProperty("UserHolidayGroupFloor" + (j + 1).ToString()).GetValue(tables[index], null)!;
                        var groupB = (int)tables[index].GetType().GetProperty("UserHolidayGroupFloor" + (j + 2).ToString()).GetValue(tables[index], null)!;
                        var groupC = (int)tables[index].GetType().GetProperty("UserHolidayGroupFloor" + (j + 3).ToString()).GetValue(tables[index], null)!;
                        var groupD = (int)tables[index].GetType().GetProperty("UserHolidayGroupFloor" + (j + 4).ToString()).GetValue(tables[index], null)!;

                        byte wordA = (byte)(groupA < 0 ? 0 : groupA);
                        byte wordB = (byte)(groupB < 0 ? 0 : groupB);
                        byte wordC = (byte)(groupC < 0 ? 0 : groupC);
                        byte wordD = (byte)(groupD < 0 ? 0 : groupD);

                        userTableRawByte[startingAddress] = wordA;

                        userTableRawByte[startingAddress++] |= (byte)(wordB << 6);
                        userTableRawByte[startingAddress] = (byte)(wordB >> 2);

                        userTableRawByte[startingAddress++] |= (byte)(wordC << 4);
                        userTableRawByte[startingAddress] = (byte)(wordC >> 4);

                        userTableRawByte[startingAddress++] |= (byte)(wordD << 2);
                    }

                    // Flags as used the sector that holds the record's last byte. (address - 1) /
                    // 256 equals (bank << 7) + sector because a bank has 128 sectors of 256 bytes,
                    // and a 64-byte record never crosses a sector.
                    numOfValidWordsInSector[(startingAddress - 1) / 256] = 1;

                    numOfValidWordsInSector2[(startingAddress - 1) / 256] = 1;
                }

                // Jumps past the whole run, since its users were written together above.
                iCount += (int)startingIndex;
            }

            //Site Code Table
            const int siteCodeBuf = SCT_START_BANK << 15;

            // Walks all 65536 codes as 1024 sectors of 64 four-byte entries. (count << 8) + i >> 2
            // parses as ((count << 8) + i) >> 2, which is count * 64 + i / 4: the site code
            // itself. Each present code stores bankNum, then its 24-bit user count low byte first,
            // at offset code * 4 from bank 98. Example: code 100 lands at bank 98, sector 1,
            // offset 144.
            for (count = 0; count < 1024; count++)
            {
                for (int i = 0; i < 256; i += 4)
                {
                    if (siteCodeArray[(count << 8) + i >> 2].bankNum != 0xFF)
                    {
                        // 12544 is 98 << 7, the first sector slot of bank 98.
                        numOfValidWordsInSector[12544 + count] = 1;

                        userTableRawByte[siteCodeBuf + (count << 8) + i] = siteCodeArray[(count << 8) + i >> 2].bankNum;
                        userTableRawByte[siteCodeBuf + (count << 8) + i + 1] = (byte)(siteCodeArray[(count << 8) + i >> 2].numOfSiteCodeUsers);
                        userTableRawByte[siteCodeBuf + (count << 8) + i + 2] = (byte)(siteCodeArray[(count << 8) + i >> 2].numOfSiteCodeUsers >> 8);
                        userTableRawByte[siteCodeBuf + (count << 8) + i + 3] = (byte)(siteCodeArray[(count << 8) + i >> 2].numOfSiteCodeUsers >> 16);
                    }
                }
            }

            // Turns each user bank's flags into word counts. It stops at the first unflagged
            // sector because records fill a bank from sector 0 without gaps. The number of flagged
            // sectors becomes the bank's sector count. A sector's word count is half the index of
            // its last non-0xFF byte, plus one; for example, a last used byte at 191 gives 96
            // words, or 192 bytes.
            for (byte j = UT_START_BANK; j < UT_START_BANK + UT_BANK_COUNT; j++)
            {
                var numberOfValidSector = (byte)0;

                for (int i = 0; i < 128; i++)
                {
                    if (numOfValidWordsInSector[(j << 7) + i] == 1)
                    {
                        numberOfValidSector++;
                        uint k;
                        for (k = 255; k != 0; k--)
                        {
                            if (userTableRawByte[(j << 15) + (i << 8) + k] != 0xff)
                                break;
                        }

                        numOfValidWordsInSector[(j << 7) + i] = (byte)((k / 2) + 1);
                    }
                    else
                    {
                        break;
                    }
                }

                numOfValidSectorsInBank[j] = numberOfValidSector;
            }


            // Does the same word counting for the name table, but leaves the bank sector counts
            // alone.
            for (byte j = UT_START_BANK; j < UT_START_BANK + UT_BANK_COUNT; j++)
            {
                for (int i = 0; i < 128; i++)
                {
                    if (numOfValidWordsInSector2[(j << 7) + i] == 1)
                    {
                        uint k;
                        for (k = 255; k != 0; k--)
                        {
                            if (userNameTableRawByte[(j << 15) + (i << 8) + k] != 0xff)
                                break;
                        }

                        numOfValidWordsInSector2[(j << 7) + i] = (byte)((k / 2) + 1);
                    }
                    else
                    {
                        break;
                    }
                }
            }


            // Site-code sectors can be sparse because they depend on which codes exist, so this
            // loop does not stop at gaps and counts every flagged sector.
            for (byte j = SCT_START_BANK; j < SCT_START_BANK + SCT_BANK_COUNT; j++)
            {
                var numberOfValidSector = (byte)0;

                for (int i = 0; i < 128; i++)
                {
                    if (numOfValidWordsInSector[(j << 7) + i] == 1)
                    {
                        numberOfValidSector++;
                        uint k;
                        for (k = 255; k != 0; k--)
                        {
                            if (userTableRawByte[(j << 15) + (i << 8) + k] != 0xff)
                                break;
                        }

                        numOfValidWordsInSector[(j << 7) + i] = (byte)((k / 2) + 1);
                    }
                }

                numOfValidSectorsInBank[j] = numberOfValidSector;
            }

            // Fills each gap before the bank's last used sector with a 1-word sector and adds it
            // to the count, so GetTheNextBankSector does not leave the bank at the gap. Example:
            // sectors 0 and 5 used gives a count of 2; sectors 1-4 are then set to 1 word, and the
            // count becomes 6.
            for (byte j = SCT_START_BANK; j < SCT_START_BANK + SCT_BANK_COUNT; j++)
            {
                if (numOfValidSectorsInBank[j] == 0)
                    continue;

                var numberOfValidSector = (byte)0;
                var numberInvalidWordTries = (byte)0;
                int i;

                for (i = 0; i < 128; i++)
                {
                    if (numOfValidWordsInSector[(j << 7) + i] != 0)
                    {
                        numberOfValidSector++;
                        if (numberOfValidSector == numOfValidSectorsInBank[j])
                            break;
                    }
                    else
                    {
                        numOfValidWordsInSector[(j << 7) + i] = 0x01;
                        numberInvalidWordTries++;
                    }
                }

                numOfValidSectorsInBank[j] += numberInvalidWordTries;
            }

            #region Last Bank needed to find out
            // Finds the highest user bank that holds any sector, and its last sector index. With
            // no users both values stay 0.
            lastBankNumber2 = 0;
            lastSectorNumberOfTheLastBank2 = 0;
            var gs = UT_START_BANK + UT_BANK_COUNT - 1;
            for (; gs >= 0; gs--)
            {
                if (numOfValidSectorsInBank[gs] != 0)
                {
                    lastBankNumber2 = (byte)gs;
                    lastSectorNumberOfTheLastBank2 = (byte)(numOfValidSectorsInBank[gs] - 1);
                    break;
                }
            }

            // Finds the highest site-code bank with sectors. The scan runs down to bank 0, so if
            // no site-code bank has sectors it stops at the last user bank instead.
            lastBankNumber = 0;
            lastSectorNumberOfTheLastBank = 0;
            gs = SCT_START_BANK + SCT_BANK_COUNT - 1;
            for (; gs >= 0; gs--)
            {
                if (numOfValidSectorsInBank[gs] != 0)
                {
                    lastBankNumber = (byte)gs;
                    lastSectorNumberOfTheLastBank = (byte)(numOfValidSectorsInBank[gs] - 1);
                    break;
                }
            }
            #endregion
        }



    }
}
