/*
 * Builds a panel's user table and site-code table as a flat byte image, then cuts it into table
 * packets. PopulateDataArray must run first. It groups the ordered users by site code and gives
 * each site code its own run of banks in banks 0–97. It writes a 32-byte record per user and fills
 * a 4-byte-per-site-code lookup in banks 98–105. Last, it turns per-sector flags into word counts
 * and per-bank sector counts. GetTablePackets reads those counts, walking positions through
 * GetTheNextBankSector and copying each non-empty sector into a numbered packet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtectorNet.Controllers;
using ProtectorNet.Db;

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// Bank b, sector s starts at byte b*32768 + s*256 of the raw image, and its counters sit at
    /// index b*128 + s; each method uses both formulas.
    /// </summary>
    public class ODMAperioUserTableFormatter : MultiBankTableFormatter<ODMUserTable, ODMAperioUserTableCollection>
    {
        public const int START_BANK = 0;
        /// <summary>
        /// Equals UT_BANK_COUNT + SCT_BANK_COUNT, 98 + 8.
        /// </summary>
        public const int BANK_COUNT = 106;
        public const int UT_START_BANK = 0;
        public const int UT_BANK_COUNT = 98;
        /// <summary>
        /// Bank 98 begins at byte 98*32768 = 0x310000 and sector index 98*128 = 0x3100, the
        /// literals used for the site-code table in PopulateDataArray.
        /// </summary>
        public const int SCT_START_BANK = 98;
        public const int SCT_BANK_COUNT = 8;
        /// <summary>
        /// Set at the end of PopulateDataArray to the highest bank among all 106 with valid sectors
        /// and that bank's last sector index; both stay 0 when no bank has any.
        /// </summary>
        protected byte lastBankNumber;
        protected byte lastSectorNumberOfTheLastBank;
        /// <summary>
        /// Same as lastBankNumber but searched only over user-table banks 0–97.
        /// </summary>
        protected byte lastBankNumber2;
        protected byte lastSectorNumberOfTheLastBank2;
        /// <summary>
        /// Indexed directly by site code value; a bankNum of 0xFF marks a site code with no users.
        /// </summary>
        protected SiteCodeFormat[] siteCodeArray = new SiteCodeFormat[65536];
        /// <summary>
        /// 106 banks × 32768 bytes = 3473408.
        /// </summary>
        protected byte[] userTableRawByte = new byte[3473408];
        protected byte[] userNameTableRawByte = new byte[3473408];
        /// <summary>
        /// Indexed by bank number; read by GetTheNextBankSector as the count of sectors to visit in
        /// that bank.
        /// </summary>
        protected byte[] numOfValidSectorsInBank = new byte[128]; //actually requires 106 bytes for two types of data records
        /// <summary>
        /// Indexed by bank*128 + sector; PopulateDataArray first stores 1 as a "sector used" flag,
        /// then replaces it with the count of 2-byte words to send.
        /// </summary>
        protected byte[] numOfValidWordsInSector = new byte[16384];//actually requires 13568 bytes for two types of data records
        protected byte[] numOfValidWordsInSector2 = new byte[16384];//actually requires 13568 bytes for two types of data records

        public ODMAperioUserTableFormatter(uint panelId)
            : base(panelId)
        {
            //first fill siteCodeArray with neutral values
            for (int i = 0; i < 65536; i++)
            {
                // Only entries whose bankNum is not 0xFF are written into the site-code table.
                siteCodeArray[i].bankNum = 0xFF;
                siteCodeArray[i].numOfSiteCodeUsers = 0xFFFFFF;
            }
            //initialize all the bytes of every sector of every bank to 0xFF
            uint i2, j, k;
            for (i2 = 0; i2 < BANK_COUNT; i2++)
            {
                for (j = 0; j < 128; j++)
                {
                    for (k = 0; k < 256; k++)
                    {
                        // 0xFF is the empty filler: word counting later trims trailing 0xFF bytes,
                        // so a sector never written holds no data beyond its first byte.
                        userTableRawByte[(i2 * 32768) + (j * 256) + k] = 0xFF;
                        userNameTableRawByte[(i2 * 32768) + (j * 256) + k] = 0xFF;
                    }
                }
            }
            for (i2 = 0; i2 < 128; i2++)
            {
                numOfValidSectorsInBank[i2] = 0;
                for (j = 0; j < 128; j++)
                {
                    numOfValidWordsInSector[(i2 * 128) + j] = 0;
                    numOfValidWordsInSector2[(i2 * 128) + j] = 0;
                }
            }
        }

        /// <summary>
        /// Returns an empty list if PopulateDataArray has not run, since every count is then zero.
        /// Packets come out in bank order, then sector order.
        /// </summary>
        public override IEnumerable<TablePacket> GetTablePackets()
        {
            byte bankNum = 0;
            byte sectorNum = 0;
            List<TablePacket> tablePacketList = new List<TablePacket>();
            Tuple<byte, byte> previousBankSectorTuple = null;
            // Incremented once per visited position, including an empty starting position 0/0, so
            // numbering can start at 2.
            uint sequenceNumber = (uint)1;
            do
            {
                if (previousBankSectorTuple != null)
                {
                    bankNum = previousBankSectorTuple.Item1;
                    sectorNum = previousBankSectorTuple.Item2;
                }
                // Position 0/0 is visited before any call to GetTheNextBankSector, so it needs
                // this emptiness check; later positions are normally non-empty.
                if (numOfValidWordsInSector[(bankNum * 128) + sectorNum] != 0)
                {
                    TablePacket mp = new TablePacket(PanelId, ServerPacketType.TableData, PanelPacketType.LoadReq_Initial, PanelPacketType.LoadReq_Subsequent, sequenceNumber);
                    // Four-byte header: bank, sector, sector count of the bank, and word count of
                    // this sector.
                    byte[] headerArr = new byte[]
                    {
                        bankNum,
                        sectorNum,
                        numOfValidSectorsInBank[bankNum],
                        (byte)(numOfValidWordsInSector[(bankNum * 128) + sectorNum]),
                    };
                    mp.InitPayloadBuffer(headerArr.Length, numOfValidWordsInSector[(bankNum * 128) + sectorNum] * 2);
                    // A sector sends word count × 2 bytes from its start, e.g. 16 words → its
                    // first 32 bytes.
                    byte[] sectorArr = new byte[numOfValidWordsInSector[(bankNum * 128) + sectorNum] * 2];
                    for (int thisSectorByte = 0; thisSectorByte < sectorArr.Length; thisSectorByte++)
                        sectorArr[thisSectorByte] = userTableRawByte[(bankNum * 32768) + (sectorNum * 256) + thisSectorByte];
                    mp.SetPayloadHeader(headerArr);
                    mp.SetPayload(sectorArr);
                    mp.SetPacketIdentifiers(sequenceNumber, bankNum, sectorNum);
                    tablePacketList.Add(mp);
                }
                Tuple<byte, byte> nextBankSectorTuple = GetTheNextBankSector(bankNum, sectorNum);
                // Stops an endless loop if the next position ever repeats the current one.
                if (nextBankSectorTuple != null && previousBankSectorTuple != null && nextBankSectorTuple.Item1 == previousBankSectorTuple.Item1 && nextBankSectorTuple.Item2 == previousBankSectorTuple.Item2)
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");
                previousBankSectorTuple = nextBankSectorTuple;
                sequenceNumber++;
            } while (previousBankSectorTuple != null);
            return tablePacketList;
        }

        /// <summary>
        /// Returns the next sector in the same bank when it lies inside the bank's valid count and
        /// has words. Otherwise it returns sector 0 of the next bank with a nonzero sector count,
        /// or null past the last bank. Example: bank 3 with 2 valid sectors at sector 1 gives 2
        /// &gt; 2 false, so the search moves to bank 4 onward.
        /// </summary>
        public Tuple<byte, byte> GetTheNextBankSector(byte bank, byte sector)
        {
            if (bank >= BANK_COUNT)
                return null;
            if (numOfValidSectorsInBank[bank] > sector + 1)
            {
                sector++;
                if (numOfValidWordsInSector[(bank * 128) + sector] != 0)
                    return new Tuple<byte, byte>(bank, sector);
            }
            bank++;
            sector = 0;
            if (bank >= BANK_COUNT)
                return null;
            // Skips banks with no valid sectors, e.g. the unused tail of the user area.
            for (; bank < BANK_COUNT; bank++)
            {
                if (numOfValidSectorsInBank[bank] != 0)
                    return new Tuple<byte, byte>(bank, sector);
            }
            return null;
        }

        /// <summary>
        /// Relies on records with equal SiteCode being adjacent after AsOrdered, and on SiteCode
        /// having a value. It writes default start and expiry dates back into the records. Nothing
        /// here resets the arrays, so a second call on the same instance builds on the first call's
        /// bytes and flags.
        /// </summary>
        public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, ODMAperioUserTableCollection data)
        {
            var sortedData = data.AsOrdered().ToArray();

            uint i;
            int j, k;

            bool exceeded = false;
            // Counts distinct site codes; starts at 1 for the first run and rises at each change
            // of code.
            int scCounter = 1;
            byte bankNum = 0;
            int totalCount = sortedData.Length;
            //Start at the top of the ODMs and go until you hit the maximum ODMs or we do not have any more ODMs.
            for (k = 0; k < totalCount; k = j)
            {
                i = 0;
                // The first bank of the current site code run.
                siteCodeArray[sortedData[k].SiteCode.Value].bankNum = bankNum;
                i++;
                for (j = k + 1; j < totalCount; j++)
                {
                    //Keep incrementing the counter as long as SiteCodes are the same
                    if ((sortedData[j].SiteCode) == (sortedData[k].SiteCode))
                    {
                        i++;  //incrementing
                    }
                    else
                    {
                        scCounter++;
                        break;
                    }
                }

                //For each sitecode, we need to store the first bank number of users for lookup
                siteCodeArray[sortedData[k].SiteCode.Value].numOfSiteCodeUsers = i;

                // A record is 32 bytes, so one 32768-byte bank holds 1024 users; a run takes
                // i/1024 + 1 banks. Example: 1500 users → 1 + 1 = 2 banks, and 1024 users also
                // take 2.
                bankNum += (byte)(i / 1024);
                //Bump the bank up by 1 for the next site code and check that the users fit below bank 98
                if ((bankNum = (byte)(bankNum + 1)) > UT_BANK_COUNT || (bankNum == UT_BANK_COUNT && j < totalCount))
                {
                    exceeded = true;
                    break;
                }
            }
            if (scCounter > UT_BANK_COUNT || exceeded)
                throw new InvalidOperationException("Maximum Number Site Code and User Combinations has been exceeded");

            //Allocate the operators into there own bytes space
            uint i2 = 0, j2 = 0;
            // Second pass: each iteration writes one whole site code run, and k jumps by its
            // length.
            for (k = 0; k < totalCount; )
            {
                i2 = siteCodeArray[sortedData[k].SiteCode.Value].numOfSiteCodeUsers;
                // Byte offset where the run's first record starts.
                j2 = siteCodeArray[sortedData[k].SiteCode.Value].bankNum * 32768;
                for (j = 0; j < (int)i2; j++)
                {
                    int tmpListIndex = k + j;
                    // Card number is stored little-endian in 4 bytes, as is the PIN below.
                    uint tmp = (uint)sortedData[tmpListIndex].CardNumber;
                    userTableRawByte[j2++] = (byte)(tmp);
                    userTableRawByte[j2++] = (byte)(tmp >> 8);
                    userTableRawByte[j2++] = (byte)(tmp >> 16);
                    userTableRawByte[j2++] = (byte)(tmp >> 24);

                    UserSecuritySettings tmpSec = 0;
                    if (sortedData[tmpListIndex].IsMaster)
                        tmpSec |= UserSecuritySettings.IsMaster;
                    if (sortedData[tmpListIndex].IsSupervisor)
                        tmpSec |= UserSecuritySettings.IsSupervisor;
                    if (sortedData[tmpListIndex].IsSecurity)
                        tmpSec |= UserSecuritySettings.IsSecurity;
                    if (sortedData[tmpListIndex].CanTripleSwipe)
                        tmpSec |= UserSecuritySettings.HasTripleSwipe;
                    // Security byte: flag bits 0x10–0x80 ORed with SecurityLevel in the low bits.
                    int tmp2 = (byte)tmpSec | (byte)sortedData[tmpListIndex].SecurityLevel;
                    userTableRawByte[j2++] = (byte)tmp2;

                    if (sortedData[tmpListIndex].StartedOn.HasValue)
                    {
                        userTableRawByte[j2++] = (byte)(sortedData[tmpListIndex].StartedOn.Value.Day);
                        userTableRawByte[j2++] = (byte)(sortedData[tmpListIndex].StartedOn.Value.Month);
                        // The year is stored as an offset from 2000, with years before 2000
                        // written as 0.
                        userTableRawByte[j2++] = sortedData[tmpListIndex].StartedOn.Value.Year < 2000 ? (byte)0 : (byte)(sortedData[tmpListIndex].StartedOn.Value.Year - 2000);
                    }
                    else
                    {
                        // A missing start date becomes 2012-01-01 both in the output and on the
                        // record itself.
                        sortedData[tmpListIndex].StartedOn = new DateTime(2012, 1, 1);
                        userTableRawByte[j2++] = (byte)(sortedData[tmpListIndex].StartedOn.Value.Day);
                        userTableRawByte[j2++] = (byte)(sortedData[tmpListIndex].StartedOn.Value.Month);
                        userTableRawByte[j2++] = sortedData[tmpListIndex].StartedOn.Value.Year < 2000 ? (byte)0 : (byte)(sortedData[tmpListIndex].StartedOn.Value.Year - 2000);
                    }

                    UserOptions tmpOpt = 0;
                    if (sortedData[tmpListIndex].FirstCardInEnabled)
                        tmpOpt |= UserOptions.FirstCardIn;
                    if (sortedData[tmpListIndex].HandicapOpener)
                        tmpOpt |= UserOptions.HandicapEnabled;
                    if (sortedData[tmpListIndex].CanDisengageEmergencyAlarm)
                        tmpOpt |= UserOptions.DisengageEmergencyAlarm;
                    // Every written user is marked enabled.
                    tmpOpt |= UserOptions.USER_ENABLED;
                    userTableRawByte[j2++] = (byte)tmpOpt;

                    if (sortedData[tmpListIndex].ExpiresOn.HasValue)
                    {
                        userTableRawByte[j2++] = (byte)(sortedData[tmpListIndex].ExpiresOn.Value.Day);
                        userTableRawByte[j2++] = (byte)(sortedData[tmpListIndex].ExpiresOn.Value.Month);
                        userTableRawByte[j2++] = sortedData[tmpListIndex].ExpiresOn.Value.Year < 2000 ? (byte)0 : (byte)(sortedData[tmpListIndex].ExpiresOn.Value.Year - 2000);
                    }
                    else
                    {
                        // A missing expiry becomes 2099-01-01, also stored back on the record.
                        sortedData[tmpListIndex].ExpiresOn = new DateTime(2099, 1, 1);
                        userTableRawByte[j2++] = (byte)(sortedData[tmpListIndex].ExpiresOn.Value.Day);
                        userTableRawByte[j2++] = (byte)(sortedData[tmpListIndex].ExpiresOn.Value.Month);
                        userTableRawByte[j2++] = sortedData[tmpListIndex].ExpiresOn.Value.Year < 2000? (byte)0 : (byte)(sortedData[tmpListIndex].ExpiresOn.Value.Year - 2000);
                    }

                    tmp = (uint)sortedData[tmpListIndex].UserPinNumber;
                    userTableRawByte[j2++] = (byte)(tmp);
                    userTableRawByte[j2++] = (byte)(tmp >> 8);
                    userTableRawByte[j2++] = (byte)(tmp >> 16);
                    userTableRawByte[j2++] = (byte)(tmp >> 24);

                    // Each reader gets a time zone byte and a holiday group byte; a null or
                    // negative value is written as 0.
                    userTableRawByte[j2++] = (byte)(sortedData[tmpListIndex].TimeZoneReader1 < 0 || !sortedData[tmpListIndex].TimeZoneReader1.HasValue ? 0 : sortedData[tmpListIndex].TimeZoneReader1);//reader 1
                    userTableRawByte[j2++] = (byte)(sortedData[tmpListIndex].UserHolidayGroupReader1 < 0 || !sortedData[tmpListIndex].UserHolidayGroupReader1.HasValue ? 0 : sortedData[tmpListIndex].UserHolidayGroupReader1);
                    userTableRawByte[j2++] = (byte)(sortedData[tmpListIndex].TimeZoneReader2 < 0 || !sortedData[tmpListIndex].TimeZoneReader2.HasValue ? 0 : sortedData[tmpListIndex].TimeZoneReader2); //reader 2
                    userTableRawByte[j2++] = (byte)(sortedData[tmpListIndex].UserHolidayGroupReader2 < 0 || !sortedData[tmpListIndex].UserHolidayGroupReader2.HasValue ? 0 : sortedData[tmpListIndex].UserHolidayGroupReader2);
                    userTableRawByte[j2++] = (byte)(sortedData[tmpListIndex].TimeZoneReader3 < 0 || !sortedData[tmpListIndex].TimeZoneReader3.HasValue ? 0 : sortedData[tmpListIndex].TimeZoneReader3); //reader 3
                    userTableRawByte[j2++] = (byte)(sortedData[tmpListIndex].UserHolidayGroupReader3 < 0 || !sortedData[tmpListIndex].UserHolidayGroupReader3.HasValue ? 0 : sortedData[tmpListIndex].UserHolidayGroupReader3);
                    userTableRawByte[j2++] = (byte)(sortedData[tmpListIndex].TimeZoneReader4 < 0 || !sortedData[tmpListIndex].TimeZoneReader4.HasValue ? 0 : sortedData[tmpListIndex].TimeZoneReader4); //reader 4
                    userTableRawByte[j2++] = (byte)(sortedData[tmpListIndex].UserHolidayGroupReader4 < 0 || !sortedData[tmpListIndex].UserHolidayGroupReader4.HasValue ? 0 : sortedData[tmpListIndex].UserHolidayGroupReader4);
                    userTableRawByte[j2++] = (byte)(sortedData[tmpListIndex].TimeZoneReader5 < 0 || !sortedData[tmpListIndex].TimeZoneReader5.HasValue ? 0 : sortedData[tmpListIndex].TimeZoneReader5); //reader 5
                    userTableRawByte[j2++] = (byte)(sortedData[tmpListIndex].UserHolidayGroupReader5 < 0 || !sortedData[tmpListIndex].UserHolidayGroupReader5.HasValue ? 0 : sortedData[tmpListIndex].UserHolidayGroupReader5);
                    userTableRawByte[j2++] = (byte)(sortedData[tmpListIndex].TimeZoneReader6 < 0 || !sortedData[tmpListIndex].TimeZoneReader6.HasValue ? 0 : sortedData[tmpListIndex].TimeZoneReader6); //reader 6
                    userTableRawByte[j2++] = (byte)(sortedData[tmpListIndex].UserHolidayGroupReader6 < 0 || !sortedData[tmpListIndex].UserHolidayGroupReader6.HasValue ? 0 : sortedData[tmpListIndex].UserHolidayGroupReader6);
                    userTableRawByte[j2++] = (byte)(sortedData[tmpListIndex].TimeZoneReader7 < 0 || !sortedData[tmpListIndex].TimeZoneReader7.HasValue ? 0 : sortedData[tmpListIndex].TimeZoneReader7); //reader 7
                    userTableRawByte[j2++] = (byte)(sortedData[tmpListIndex].UserHolidayGroupReader7 < 0 || !sortedData[tmpListIndex].UserHolidayGroupReader7.HasValue ? 0 : sortedData[tmpListIndex].UserHolidayGroupReader7);
                    userTableRawByte[j2++] = (byte)(sortedData[tmpListIndex].TimeZoneReader8 < 0 || !sortedData[tmpListIndex].TimeZoneReader8.HasValue ? 0 : sortedData[tmpListIndex].TimeZoneReader8); //reader 8
                    userTableRawByte[j2++] = (byte)(sortedData[tmpListIndex].UserHolidayGroupReader8 < 0 || !sortedData[tmpListIndex].UserHolidayGroupReader8.HasValue ? 0 : sortedData[tmpListIndex].UserHolidayGroupReader8);

                    // Byte offset / 256 equals bank*128 + sector, so this flags the sector holding
                    // the record's last byte; 32-byte records pack 8 per sector.
                    numOfValidWordsInSector[(j2 - 1) / 256] = 1;
                    numOfValidWordsInSector2[(j2 - 1) / 256] = 1;
                }
                // After the inner loop j equals the run length i2, so k moves to the next site
                // code's first record.
                k += j;
            }
            //Update the siteCodeArray with the bank information
            for (i2 = 0; i2 < 1024; i2++)
            {
                for (j2 = 0; j2 < 256; j2 += 4)
                {
                    // The site code index is (i2*256 + j2) >> 2 = i2*64 + j2/4, so 1024 sectors ×
                    // 64 entries cover all 65536 codes. Example: site code 100 → i2 = 1, j2 = 144,
                    // byte 0x310000 + 256 + 144.
                    if (siteCodeArray[(i2 * 256 + j2) >> 2].bankNum != 255)
                    {
                        numOfValidWordsInSector[0x3100 + i2] = 1;
                        // Entry layout: first bank, then the low 3 bytes of the user count,
                        // little-endian.
                        userTableRawByte[0x310000 + (i2 << 8) + j2] = siteCodeArray[(i2 * 256 + j2) >> 2].bankNum;
                        userTableRawByte[0x310000 + (i2 << 8) + j2 + 1] = (byte)(siteCodeArray[(i2 * 256 + j2) >> 2].numOfSiteCodeUsers);
                        userTableRawByte[0x310000 + (i2 << 8) + j2 + 2] = (byte)(siteCodeArray[(i2 * 256 + j2) >> 2].numOfSiteCodeUsers >> 8);
                        userTableRawByte[0x310000 + (i2 << 8) + j2 + 3] = (byte)(siteCodeArray[(i2 * 256 + j2) >> 2].numOfSiteCodeUsers >> 16);
                    }
                }
            }

            //check for the number of valid sectors in the Table area
            byte validSectorCountForBank;
            // User sectors are written from sector 0 without gaps, so counting stops at the first
            // unflagged sector.
            for (i2 = 0; i2 < UT_BANK_COUNT; i2++)
            {
                validSectorCountForBank = 0;
                for (j2 = 0; j2 < 128; j2++)
                {
                    if (numOfValidWordsInSector[(i2 << 7) + j2] == 1)
                    {
                        validSectorCountForBank++;
                        // Scans down for the last non-0xFF byte; if none is found before byte 0, i
                        // ends at 0.
                        for (i = 255; i != 0; i--)
                        {
                            if (userTableRawByte[(i2 << 15) + (j2 << 8) + i] != 0xFF)
                                break;
                        }
                        // Word count covers bytes 0..i: a last byte at 31 gives 31/2 + 1 = 16
                        // words (32 bytes), and i = 0 gives 1 word.
                        numOfValidWordsInSector[(i2 << 7) + j2] = (byte)(i / 2 + 1);
                    }
                    else
                    {
                        break;
                    }
                }
                numOfValidSectorsInBank[i2] = validSectorCountForBank;
            }
            // Same word counting for the name table flags, without updating bank sector counts.
            for (i2 = 0; i2 < UT_BANK_COUNT; i2++)
            {
                for (j2 = 0; j2 < 128; j2++)
                {
                    if (numOfValidWordsInSector2[(i2 << 7) + j2] == 1)
                    {
                        for (i = 255; i != 0; i--)
                        {
                            if (userNameTableRawByte[(i2 << 15) + (j2 << 8) + i] != 0xFF)
                                break;
                        }
                        numOfValidWordsInSector2[(i2 << 7) + j2] = (byte)(i / 2 + 1);
                    }
                    else
                    {
                        break;
                    }
                }
            }

            //check for the number of valid sectors in the SectorCounter area
            for (i2 = UT_BANK_COUNT; i2 < BANK_COUNT; i2++)
            {
                // Site codes can be sparse, so the site-code area counts every flagged sector with
                // no early break.
                validSectorCountForBank = 0;
                for (j2 = 0; j2 < 128; j2++)
                {
                    if (numOfValidWordsInSector[(i2 << 7) + j2] == 1)
                    {
                        validSectorCountForBank++;
                        for (i = 255; i != 0; i--)
                        {
                            if (userTableRawByte[(i2 << 15) + (j2 << 8) + i] != 0xFF)
                                break;
                        }
                        numOfValidWordsInSector[(i2 << 7) + j2] = (byte)(i / 2 + 1);
                    }
                }
                numOfValidSectorsInBank[i2] = validSectorCountForBank;
            }
            for (i2 = UT_BANK_COUNT; i2 < BANK_COUNT; i2++)
            {
                // Fills gaps so the bank's valid sectors form a prefix, matching
                // GetTheNextBankSector's sector-by-sector walk. Example: sectors 0 and 3 flagged,
                // count 2. Sectors 1 and 2 get 1 word each and the count becomes 4.
                if (numOfValidSectorsInBank[i2] != 0)
                {
                    validSectorCountForBank = 0;
                    byte addedSectorNum = 0;
                    for (j2 = 0; j2 < 128; j2++)
                    {
                        if (numOfValidWordsInSector[(i2 << 7) + j2] != 0)
                        {
                            validSectorCountForBank++;
                            if (validSectorCountForBank == numOfValidSectorsInBank[i2])
                            {
                                break;
                            }
                        }
                        else
                        {
                            // A filler sector sends 1 word, its first 2 bytes, which are still
                            // 0xFF.
                            numOfValidWordsInSector[(i2 << 7) + j2] = 1;
                            addedSectorNum++;
                        }
                    }
                    numOfValidSectorsInBank[i2] += addedSectorNum;
                }
            }
            //Calculate the lastBankNumber (which has user table) 
            lastBankNumber2 = 0x00;
            lastSectorNumberOfTheLastBank2 = 0x00;
            // i2 is unsigned; cast to int it reads -1 after decrementing past 0, which ends the
            // loop.
            for (i2 = (UT_BANK_COUNT - 1); (int)i2 >= 0; i2--)
            {
                if (numOfValidSectorsInBank[i2] == 0)
                {
                    continue;
                }
                else
                {
                    lastBankNumber2 = (byte)i2;
                    lastSectorNumberOfTheLastBank2 = (byte)(numOfValidSectorsInBank[i2] - 1);
                    break;
                }
            }
            //calculate the lastBankNumber (which has sector table)
            lastBankNumber = 0x00;
            lastSectorNumberOfTheLastBank = 0x00;
            // 105 is the last bank, BANK_COUNT - 1, so this search spans the site-code area too.
            for (i2 = 105; (int)i2 >= 0; i2--)
            {
                if (numOfValidSectorsInBank[i2] == 0x00)
                {
                    continue;
                }
                else
                {
                    lastBankNumber = (byte)i2;
                    lastSectorNumberOfTheLastBank = (byte)(numOfValidSectorsInBank[i2] - 1);
                    break;
                }
            }
        }

        /// <summary>
        /// One lookup entry per site code. Only the low 24 bits of numOfSiteCodeUsers reach the
        /// table bytes.
        /// </summary>
        public struct SiteCodeFormat
        {
            public byte bankNum { get; set; }
            public uint numOfSiteCodeUsers { get; set; }

        }

        /// <summary>
        /// Bits ORed into each user's options byte; USER_ENABLED is always set.
        /// </summary>
        [FlagsAttribute]
        public enum UserOptions : short
        {
            DisengageEmergencyAlarm = 0x04,
            HandicapEnabled = 0x02,
            FirstCardIn = 0x01,
            USER_ENABLED = 0x80,
        }

        /// <summary>
        /// Upper-nibble bits of each user's security byte; SecurityLevel fills the lower bits.
        /// </summary>
        [FlagsAttribute]
        public enum UserSecuritySettings : short
        {
            IsMaster = 0x80,
            IsSupervisor = 0x40,
            IsSecurity = 0x20,
            HasTripleSwipe = 0x10
        }
    }
}
