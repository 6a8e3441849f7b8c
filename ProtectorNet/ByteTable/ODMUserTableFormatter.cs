/*
 * Packs access-control user rows into a 106-bank byte image and cuts it into panel upload packets.
 * Banks 0–97 hold 32-byte user records grouped by site code, and banks 98–105 hold a 4-byte entry
 * for each site code that points at its bank and user count. The constructor fills the buffers
 * with 255 and zeroes the counts. PopulateDataArray writes records into those buffers without
 * clearing them first, then turns sector flags into word counts and bank sector counts.
 * GetTablePackets must run after it, because it walks those counts through GetTheNextBankSector to
 * decide which sectors to send.
 */
using Microsoft.Extensions.Logging;
using Microsoft.FeatureManagement;
using ProtectorNet.Controllers;
using ProtectorNet.Db;
using ProtectorNet.Notifications;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// Every bank is 32768 bytes, made of 128 sectors of 256 bytes. A byte's offset is (bank
    /// &lt;&lt; 15) + (sector &lt;&lt; 8) + index, and a sector's count slot is (bank &lt;&lt; 7) +
    /// sector.
    /// </summary>
    public class ODMUserTableFormatter : MultiBankTableFormatter<ODMUserTable, ODMUserTableCollection>
    {
        #region Public Constants

        
        /// <summary>
        /// Starting Bank location
        /// </summary>
        public const int START_BANK = 0;
        /// <summary>
        /// Total Number of User and SiteCode Banks for the CE
        /// </summary>
        public const int BANK_COUNT = 106;
        /// <summary>
        /// Starting Bank of the User Table
        /// </summary>
        public const int UT_START_BANK = 0;
        /// <summary>
        /// Total Number of User Table Banks for the CE
        /// </summary>
        public const int UT_BANK_COUNT = 98;
        /// <summary>
        /// Starting Bank of the Site Code Table
        /// </summary>
        public const int SCT_START_BANK = 98;
        /// <summary>
        /// Total Number of Site Code Table Banks for the CE
        /// </summary>
        public const int SCT_BANK_COUNT = 8;
        #endregion

        #region Private Values

        /// <summary>
        /// Set at the end of PopulateDataArray to the highest bank in 0–105 that has sectors, and
        /// to that bank's last sector index. Both stay 0 when no bank has sectors.
        /// </summary>
        protected byte lastBankNumber;
        protected byte lastSectorNumberOfTheLastBank;

        /// <summary>
        /// Same as above, but the search covers only the user banks 0–97.
        /// </summary>
        protected byte lastBankNumber2;
        protected byte lastSectorNumberOfTheLastBank2;

        #endregion
        #region Public Classes, Enumerations, and Structures

        /// <summary>
        /// Entry for one site code, indexed by the site code value. bankNum is the first bank of
        /// the site code's records and numOfSiteCodeUsers is its row count.
        /// </summary>
        public struct SiteCodeFormat
        {
            public byte bankNum { get; set; }

            public uint numOfSiteCodeUsers { get; set; }

            

        }        

        /// <summary>
        /// Bits of the per-user options byte. USER_ENABLED is set on every written record, so that
        /// byte is never 255.
        /// </summary>
        [Flags]
        public enum UserOptions : short
        {
            DisengageEmergencyAlarm = 4,
            HandicapEnabled         = 2,            
            FirstCardIn             = 1,
            USER_ENABLED            = 128
        }

        /// <summary>
        /// These flags use the top four bits of the security byte, and SecurityLevel is ORed into
        /// the same byte.
        /// </summary>
        [Flags]
        public enum UserSecuritySettings : short
        {
            IsMaster        = 128,
            IsSupervisor    = 64,
            IsSecurity      = 32,
            HasTripleSwipe  = 16,
        }
        #endregion
        #region Constructor

        /// <summary>
        /// Field initializers run before this body, so the arrays already exist when the loops fill
        /// them.
        /// </summary>
        public ODMUserTableFormatter(uint panelId) : base(panelId)
        {            
            int i;

            // bankNum 255 marks an unused site code. The site code table pass writes only entries
            // whose bankNum differs from 255.
            for(i = 0; i < 65536; i++)
            {
                siteCodeArray[i].bankNum = 255;
                siteCodeArray[i].numOfSiteCodeUsers = 16777215;
            }

            for(i = START_BANK; i < BANK_COUNT; i++)
            {
                for(int j = 0; j < 128; j++)
                {
                    for(int k = 0; k < 256; k++)
                    {
                        // For example, bank 2, sector 3, byte 4 is at 65536 + 768 + 4 = 66308.
                        // Every byte of all 106 banks starts as 255.
                        userTableRawByte[(i << 15) + (j << 8) + k] = 255;
                        userNameTableRawByte[(i << 15) + (j << 8) + k] = 255;
                    }
                }
            }
            // This loop covers all 128 count slots, which is more than the 106 banks in use.
            for(i = START_BANK; i < 128; i++)
            {
                numOfValidSectorsInBank[i] = 0;

                for(int j = 0; j < 128; j++)
                {
                    numOfValidWordsInSector[(i << 7) + j] = 0;
                    numOfValidWordsInSector2[(i << 7) + j] = 0;
                }
            }
        }
        #endregion

        /// <summary>
        /// One entry for each possible 16-bit site code. A SiteCode outside 0–65535 indexes past
        /// the end.
        /// </summary>
        protected SiteCodeFormat[] siteCodeArray = new SiteCodeFormat[65536];

        /// <summary>
        /// 106 banks × 32768 bytes = 3473408.
        /// </summary>
        protected byte[] userTableRawByte = new byte[3473408];
        protected byte[] userNameTableRawByte = new byte[3473408];


        /// <summary>
        /// Sectors in use in each bank, as sent in each packet header.
        /// </summary>
        protected byte[] numOfValidSectorsInBank = new byte[128];
        /// <summary>
        /// Holds a 0/1 in-use flag for each sector until PopulateDataArray turns it into a count of
        /// 2-byte words (1–128).
        /// </summary>
        protected byte[] numOfValidWordsInSector = new byte[16384];
        protected byte[] numOfValidWordsInSector2 = new byte[16384];


        /// <summary>
        /// Walks bank/sector positions from (0,0) and emits one packet for each sector with a
        /// nonzero word count. Only userTableRawByte is sent.
        /// </summary>
        public override IEnumerable<TablePacket> GetTablePackets()
        {
            byte bank = 0, sector = 0;
            List<TablePacket> tablePacketList = new List<TablePacket>();
            Tuple<byte, byte> bankSector = null;

            uint fileIndex = 1;

            do
            {
                if (bankSector != null)
                {
                    bank = bankSector.Item1;
                    sector = bankSector.Item2;
                }

                // Only (0,0) can be reached here with zero words, because GetTheNextBankSector
                // returns only sectors that have words or banks that have sectors.
                if (numOfValidWordsInSector[(bank << 7) + sector] != 0)
                {
                    TablePacket tp = new TablePacket(PanelId, ServerPacketType.UpdateFlashUserTable, PanelPacketType.UpdateFlashUserTable_Ack, PanelPacketType.UpdateFlashUserTable_Nack, fileIndex);
                    // Header is bank, sector, sectors in bank, and words in sector. The buffer is
                    // sized from 4 header bytes plus words × 2 payload bytes.
                    byte[] headerArr = new byte[] { bank, sector, numOfValidSectorsInBank[bank], numOfValidWordsInSector[(bank << 7) + sector] };
                    tp.InitPayloadBuffer(headerArr.Length, numOfValidWordsInSector[(bank << 7) + sector] * 2);
                    byte[] subArray = new byte[numOfValidWordsInSector[(bank << 7) + sector] * 2];
                    for (int dIndex = 0; dIndex < subArray.Length; dIndex++)
                    {
                        // For example, 48 words at bank 1, sector 2 copy 96 bytes starting at
                        // offset 32768 + 512.
                        subArray[dIndex] = userTableRawByte[(bank << 15) + (sector << 8) + dIndex];
                    }
                    tp.SetPayloadHeader(headerArr);
                    tp.SetPayload(subArray);
                    
                    tp.SetPacketIdentifiers(fileIndex, bank, sector);

                    tablePacketList.Add(tp);
                }
                var nextBankSector = GetTheNextBankSector(bank, sector);

                if (nextBankSector != null)
                {
                    if (bankSector != null)
                    {
                        // Returning the same position twice would make the do/while loop forever,
                        // so it stops with an exception instead.
                        if (nextBankSector.Item1 == bankSector.Item1 && nextBankSector.Item2 == bankSector.Item2)
                        {
                            throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");
                        }
                    }
                }

                bankSector = nextBankSector;
                // fileIndex goes up on every step, including a skipped empty (0,0). Packet
                // numbering therefore starts at 2 when sector (0,0) is empty.
                fileIndex++;

            } while (bankSector != null);

            return tablePacketList;
        }

        /// <summary>
        /// Returns the next sector in the same bank, or sector 0 of the next bank with a nonzero
        /// sector count. Returns null past bank 105.
        /// </summary>
        public Tuple<byte, byte> GetTheNextBankSector(byte bank, byte sector)
        {
            if(bank >= BANK_COUNT)
            {
                return null;
            }
            // Sectors count as contiguous from 0. If the next sector has zero words, the rest of
            // this bank is skipped.
            if(numOfValidSectorsInBank[bank] > (sector + 1))
            {
                sector++;

                if(numOfValidWordsInSector[(bank << 7) + sector] != 0)
                {
                    return new Tuple<byte, byte>(bank, sector);
                }
            }
            // Example: from (0,1), with bank 0 holding 2 sectors, bank 1 holding none and bank 2
            // holding 1, the result is (2,0).
            bank++;
            sector = 0;

            if(bank >= BANK_COUNT)
            {
                return null;
            }
            
            while(bank < BANK_COUNT)
            {
                if(numOfValidSectorsInBank[bank] != 0)
                {
                    return new Tuple<byte, byte>(bank, sector);                    
                }
                bank++;
            }
            
            return null;
        }

        /// <summary>
        /// Populates the Array that will be used to send those records to the panel
        /// </summary>
        public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, ODMUserTableCollection data)
        {
            // The grouping loop below counts only consecutive rows with the same SiteCode, so rows
            // of one site code must be adjacent in this order.
            var ordered = data.AsOrdered().ToArray();

            int uniqueCodes = 1;
            bool exceeded = false;

            int offset = 0;
            uint tempOff = 0;

            int numRows = ordered.Length;

            byte bankNumber = 0;

            // First pass: gives each site code run a starting bank. A run uses 1 + count/1024
            // banks, because 32 bytes × 1024 records fill one bank.
            for(int i = 0; i < numRows; i = offset)
            {
                uint numSiteCodeUsers = 0;
                // SiteCode.Value throws when SiteCode is null. An empty collection skips this loop
                // and the check below.
                siteCodeArray[ordered[i].SiteCode.Value].bankNum = bankNumber;
                numSiteCodeUsers++;

                for(offset = i + 1; offset < numRows; offset++)
                {
                    if(ordered[offset].SiteCode == ordered[i].SiteCode)
                    {
                        numSiteCodeUsers++;
                    }
                    else
                    {
                        uniqueCodes++;
                        break;
                    }
                }

                siteCodeArray[ordered[i].SiteCode.Value].numOfSiteCodeUsers = numSiteCodeUsers;

                // For example, 1500 users add 1500 >> 10 = 1 extra bank, and the increment below
                // adds one more, so this run uses 2 banks.
                bankNumber += (byte)(numSiteCodeUsers >> 10);

                // bankNumber is the next free bank. Reaching 98 exactly still fits, because the
                // last used bank is then 97.
                if((++bankNumber) > UT_BANK_COUNT)
                {
                    exceeded = true;
                    break;
                }
            }

            if(uniqueCodes > UT_BANK_COUNT || exceeded == true)
            {
                throw new InvalidOperationException("Maximum Number Site Code and User Combinations has been exceeded");
            }

            uint userNum = 0;
            uint userOff = 0;

            // Second pass: i jumps by the run length, because tempOff equals userNum when the
            // inner loop ends.
            for(int i = 0; i < numRows; i += (int)tempOff)
            {
                userNum = siteCodeArray[ordered[i].SiteCode.Value].numOfSiteCodeUsers;
                userOff = (uint)(siteCodeArray[ordered[i].SiteCode.Value].bankNum << 15);

                for(tempOff = 0; tempOff < userNum; tempOff++)
                {
                    var arrayOffset = i + tempOff;

                    // Record layout is card number (4 bytes), security (1), start (3), options
                    // (1), expiry (3), PIN (4), then 8 time-zone/holiday pairs (16), for 32 bytes.
                    // Multi-byte values are low byte first. CardNumber.Value throws when
                    // CardNumber is null.
                    uint user1 = (uint)ordered[arrayOffset].CardNumber.Value;
                    userTableRawByte[userOff++] = (byte)user1;
                    userTableRawByte[userOff++] = (byte)(user1 >> 8);
                    userTableRawByte[userOff++] = (byte)(user1 >> 16);
                    userTableRawByte[userOff++] = (byte)(user1 >> 24);

                    UserSecuritySettings tempUserSec = 0;

                    if(ordered[arrayOffset].IsMaster)
                    {
                        tempUserSec |= UserSecuritySettings.IsMaster;
                    }
                    if(ordered[arrayOffset].IsSupervisor)
                    {
                        tempUserSec |= UserSecuritySettings.IsSupervisor;
                    }
                    if(ordered[arrayOffset].IsSecurity)
                    {
                        tempUserSec |= UserSecuritySettings.IsSecurity;
                    }
                    if(ordered[arrayOffset].CanTripleSwipe)
                    {
                        tempUserSec |= UserSecuritySettings.HasTripleSwipe;
                    }

                    int formattedSecurity = (byte)tempUserSec | (byte)ordered[arrayOffset].SecurityLevel;

                    userTableRawByte[userOff++] = (byte)formattedSecurity;


                    // The default and the converted local time are written back into the row
                    // itself. ConvertTimeFromUtc throws on a DateTime whose Kind is Local.
                    if (!ordered[arrayOffset].StartedOn.HasValue)
                    {
                        ordered[arrayOffset].StartedOn = new DateTime(2012, 1, 1);
                    }
                    ordered[arrayOffset].StartedOn = TimeZoneInfo.ConvertTimeFromUtc(ordered[arrayOffset].StartedOn.Value, siteTimeZone);

                    uint tempStartDate = 0;
                    // Packs year−2000 into bits 17+, month into 13–16, day into 8–12, hour into
                    // 3–7 and minute/10 into 0–2. Example: 2012-01-01 00:00 gives 1581312, which
                    // is written as bytes 0x00, 0x21, 0x18. Years at or before 2000 pack as 0.
                    if(ordered[arrayOffset].StartedOn.Value.Year > 2000)
                    {
                        tempStartDate = (byte)(ordered[arrayOffset].StartedOn.Value.Year - 2000);
                    }
                    tempStartDate <<= 4;    //Equates to 4-bit Month
                    tempStartDate |= (byte)(ordered[arrayOffset].StartedOn.Value.Month);
                    tempStartDate <<= 5;    //Remote 5-bits for Day
                    tempStartDate |= (byte)(ordered[arrayOffset].StartedOn.Value.Day);
                    tempStartDate <<= 5;    //Remove 5-bits for Hour
                    tempStartDate |= (byte)(ordered[arrayOffset].StartedOn.Value.Hour);
                    tempStartDate <<= 3;    //Remove Remaining 3-bits for Minute
                    tempStartDate |= (byte)(ordered[arrayOffset].StartedOn.Value.Minute / 10);

                    userTableRawByte[userOff++] = (byte)tempStartDate;
                    userTableRawByte[userOff++] = (byte)(tempStartDate >> 8);
                    userTableRawByte[userOff++] = (byte)(tempStartDate >> 16);

                    UserOptions tempUserOption = 0;

                    if(ordered[arrayOffset].FirstCardInEnabled)
                    {
                        tempUserOption |= UserOptions.FirstCardIn;
                    }

                    if(ordered[arrayOffset].HandicapOpener)
                    {
                        tempUserOption |= UserOptions.HandicapEnabled;
                    }

                    if(ordered[arrayOffset].CanDisengageEmergencyAlarm)
                    {
                        tempUserOption |= UserOptions.DisengageEmergencyAlarm;
                    }

                    // Set for every record, so the options byte is never 255.
                    tempUserOption |= UserOptions.USER_ENABLED;
                    userTableRawByte[userOff++] = (byte)tempUserOption;
                    
                    // A missing expiry becomes 2099-01-01, which packs a year value of 99 into the
                    // top bits.
                    if (!ordered[arrayOffset].ExpiresOn.HasValue)
                    {
                        ordered[arrayOffset].ExpiresOn = new DateTime(2099, 1, 1);
                    }
                    ordered[arrayOffset].ExpiresOn = TimeZoneInfo.ConvertTimeFromUtc(ordered[arrayOffset].ExpiresOn.Value, siteTimeZone);

                    uint tempEndDate = 0;
                    if(ordered[arrayOffset].ExpiresOn.Value.Year > 2000)
                    {
                        tempEndDate = (byte)(ordered[arrayOffset].ExpiresOn.Value.Year - 2000);
                    }

                    tempEndDate <<= 4;
                    tempEndDate |= (byte)(ordered[arrayOffset].ExpiresOn.Value.Month);
                    tempEndDate <<= 5;
                    tempEndDate |= (byte)(ordered[arrayOffset].ExpiresOn.Value.Day);
                    tempEndDate <<= 5;
                    tempEndDate |= (byte)(ordered[arrayOffset].ExpiresOn.Value.Hour);
                    tempEndDate <<= 3;
                    tempEndDate |= (byte)(ordered[arrayOffset].ExpiresOn.Value.Minute / 10);

                    userTableRawByte[userOff++] = (byte)tempEndDate;
                    userTableRawByte[userOff++] = (byte)(tempEndDate >> 8);
                    userTableRawByte[userOff++] = (byte)(tempEndDate >> 16);

                    // UserPinNumber.Value throws when the PIN is null.
                    uint tempPinNum = (uint)ordered[arrayOffset].UserPinNumber.Value;

                    userTableRawByte[userOff++] = (byte)tempPinNum;
                    userTableRawByte[userOff++] = (byte)(tempPinNum >> 8);
                    userTableRawByte[userOff++] = (byte)(tempPinNum >> 16);
                    userTableRawByte[userOff++] = (byte)(tempPinNum >> 24);

                    // A null or negative reader value is written as 0. Larger values keep only
                    // their low byte, so 300 becomes 44.
                    userTableRawByte[userOff++] = (byte)(((ordered[arrayOffset].TimeZoneReader1 ?? 0) < 0) || ordered[arrayOffset].TimeZoneReader1.HasValue == false ? 0 : ordered[arrayOffset].TimeZoneReader1);
                    userTableRawByte[userOff++] = (byte)(((ordered[arrayOffset].UserHolidayGroupReader1 ?? 0) < 0) || ordered[arrayOffset].UserHolidayGroupReader1.HasValue == false ? 0 : ordered[arrayOffset].UserHolidayGroupReader1);

                    userTableRawByte[userOff++] = (byte)(((ordered[arrayOffset].TimeZoneReader2 ?? 0) < 0) || ordered[arrayOffset].TimeZoneReader2.HasValue == false ? 0 : ordered[arrayOffset].TimeZoneReader2);
                    userTableRawByte[userOff++] = (byte)(((ordered[arrayOffset].UserHolidayGroupReader2 ?? 0) < 0) || ordered[arrayOffset].UserHolidayGroupReader2.HasValue == false ? 0 : ordered[arrayOffset].UserHolidayGroupReader2);

                    userTableRawByte[userOff++] = (byte)(((ordered[arrayOffset].TimeZoneReader3 ?? 0) < 0) || ordered[arrayOffset].TimeZoneReader3.HasValue == false ? 0 : ordered[arrayOffset].TimeZoneReader3);
                    userTableRawByte[userOff++] = (byte)(((ordered[arrayOffset].UserHolidayGroupReader3 ?? 0) < 0) || ordered[arrayOffset].UserHolidayGroupReader3.HasValue == false ? 0 : ordered[arrayOffset].UserHolidayGroupReader3);

                    userTableRawByte[userOff++] = (byte)(((ordered[arrayOffset].TimeZoneReader4 ?? 0) < 0) || ordered[arrayOffset].TimeZoneReader4.HasValue == false ? 0 : ordered[arrayOffset].TimeZoneReader4);
                    userTableRawByte[userOff++] = (byte)(((ordered[arrayOffset].UserHolidayGroupReader4 ?? 0) < 0) || ordered[arrayOffset].UserHolidayGroupReader4.HasValue == false ? 0 : ordered[arrayOffset].UserHolidayGroupReader4);

                    userTableRawByte[userOff++] = (byte)(((ordered[arrayOffset].TimeZoneReader5 ?? 0) < 0) || ordered[arrayOffset].TimeZoneReader5.HasValue == false ? 0 : ordered[arrayOffset].TimeZoneReader5);
                    userTableRawByte[userOff++] = (byte)(((ordered[arrayOffset].UserHolidayGroupReader5 ?? 0) < 0) || ordered[arrayOffset].UserHolidayGroupReader5.HasValue == false ? 0 : ordered[arrayOffset].UserHolidayGroupReader5);

                    userTableRawByte[userOff++] = (byte)(((ordered[arrayOffset].TimeZoneReader6 ?? 0) < 0) || ordered[arrayOffset].TimeZoneReader6.HasValue == false ? 0 : ordered[arrayOffset].TimeZoneReader6);
                    userTableRawByte[userOff++] = (byte)(((ordered[arrayOffset].UserHolidayGroupReader6 ?? 0) < 0) || ordered[arrayOffset].UserHolidayGroupReader6.HasValue == false ? 0 : ordered[arrayOffset].UserHolidayGroupReader6);

                    userTableRawByte[userOff++] = (byte)(((ordered[arrayOffset].TimeZoneReader7 ?? 0) < 0) || ordered[arrayOffset].TimeZoneReader7.HasValue == false ? 0 : ordered[arrayOffset].TimeZoneReader7);
                    userTableRawByte[userOff++] = (byte)(((ordered[arrayOffset].UserHolidayGroupReader7 ?? 0) < 0) || ordered[arrayOffset].UserHolidayGroupReader7.HasValue == false ? 0 : ordered[arrayOffset].UserHolidayGroupReader7);

                    userTableRawByte[userOff++] = (byte)(((ordered[arrayOffset].TimeZoneReader8 ?? 0) < 0) || ordered[arrayOffset].TimeZoneReader8.HasValue == false ? 0 : ordered[arrayOffset].TimeZoneReader8);
                    userTableRawByte[userOff++] = (byte)(((ordered[arrayOffset].UserHolidayGroupReader8 ?? 0) < 0) || ordered[arrayOffset].UserHolidayGroupReader8.HasValue == false ? 0 : ordered[arrayOffset].UserHolidayGroupReader8);

                    // Flags the sector that holds the record's last byte. Records are 32 bytes and
                    // start at bank boundaries, so 8 fit exactly in a sector and none crosses into
                    // the next.
                    numOfValidWordsInSector[(userOff - 1) / 256] = 1;
                    numOfValidWordsInSector2[(userOff - 1) / 256] = 1;
                }
            }

            // Site code s is written at 3211264 + 4s, the start of bank 98. (i << 8) + j is
            // shifted right by 2, so s = 64i + j/4. Example: s = 70 gives i = 1, j = 24, and flags
            // sector slot 12545 (bank 98, sector 1).
            for(int i = 0; i < 1024; i++)
            {
                for(int j = 0; j < 256; j += sizeof(uint))
                {
                    if(siteCodeArray[(i << 8) + j >> 2].bankNum != 255)
                    {
                        numOfValidWordsInSector[12544 + i] = 1;
                        // Entry is the starting bank byte followed by the 3 low bytes of the user
                        // count.
                        userTableRawByte[3211264 + (i << 8) + j] = siteCodeArray[(i << 8) + j >> 2].bankNum;
                        userTableRawByte[3211264 + (i << 8) + j + 1] = (byte)siteCodeArray[(i << 8) + j >> 2].numOfSiteCodeUsers;
                        userTableRawByte[3211264 + (i << 8) + j + 2] = (byte)(siteCodeArray[(i << 8) + j >> 2].numOfSiteCodeUsers >> 8);
                        userTableRawByte[3211264 + (i << 8) + j + 3] = (byte)(siteCodeArray[(i << 8) + j >> 2].numOfSiteCodeUsers >> 16);
                    }
                }
            }
            
            // Turns the flags of banks 0–97 into word counts and counts each bank's leading
            // flagged sectors. It stops at the first unflagged sector, because records fill
            // sectors in order from sector 0.
            for(int i = START_BANK; i < (START_BANK + UT_BANK_COUNT); i++)
            {
                byte numOfValidSectors = 0;
                for(int j = 0; j < 128; j++)
                {
                    if(numOfValidWordsInSector[(i << 7) + j] == 1)
                    {
                        numOfValidSectors++;

                        uint k;
                        // Finds the last byte that is not 255. When every byte is 255, k stops at
                        // 0.
                        for(k = 255; k > 0; k--)
                        {
                            if(userTableRawByte[(i << 15) + (j << 8) + k] != 255)
                            {
                                break;
                            }
                        }
                        // For example, k = 95 gives 48 words, which is 96 bytes, or 3 records. An
                        // odd k rounds up to a whole word.
                        numOfValidWordsInSector[(i << 7) + j] = (byte)((k / 2) + 1);
                    }
                    else
                    {
                        break;
                    }
                }
                numOfValidSectorsInBank[i] = numOfValidSectors;
            }

            // Same trimming for the name buffer into the second counts, without setting bank
            // sector counts.
            for(int i = START_BANK; i < (START_BANK + UT_BANK_COUNT); i++)
            {
                for(int j = 0; j < 128; j++)
                {
                    if(numOfValidWordsInSector2[(i << 7) + j] == 1)
                    {
                        uint k;
                        for(k = 255; k > 0; k--)
                        {
                            if (userNameTableRawByte[(i << 15) + (j << 8) + k] != 255)
                            {
                                break;
                            }
                        }

                        numOfValidWordsInSector2[(i << 7) + j] = (byte)((k / 2) + 1);
                    }
                    else
                    {
                        break;
                    }
                }
            }


            // Site code banks can have gaps between flagged sectors, so this loop counts every
            // flagged sector without stopping at gaps.
            for(int i = (START_BANK + UT_BANK_COUNT); i < BANK_COUNT; i++)
            {
                byte numOfValidSectors = 0;
                for(int j = 0; j < 128; j++)
                {
                    if(numOfValidWordsInSector[(i << 7) + j] == 1)
                    {
                        numOfValidSectors++;
                        uint k;
                        for(k = 255; k > 0; k--)
                        {
                            if(userTableRawByte[(i << 15) + (j << 8) + k] != 255)
                            {
                                break;
                            }
                        }
                        numOfValidWordsInSector[(i << 7) + j] = (byte)((k / 2) + 1);
                    }
                }

                numOfValidSectorsInBank[i] = numOfValidSectors;
            }

            // Gives each empty sector before the bank's last flagged one a count of 1 word, so
            // sectors 0..count−1 are contiguous for GetTheNextBankSector. Example: flags at
            // sectors 0 and 5 give a count of 2. Sectors 1–4 become 1 word each, and the count
            // becomes 6.
            for(int i = (START_BANK + UT_BANK_COUNT); i < BANK_COUNT; i++)
            {
                if(numOfValidSectorsInBank[i] != 0)
                {
                    byte numOfValidSectors = 0;
                    byte lastValidSector = 0;
                    int j;

                    for(j = 0; j < 128; j++)
                    {
                        if(numOfValidWordsInSector[(i << 7) + j] != 0)
                        {
                            numOfValidSectors++;

                            if(numOfValidSectors == numOfValidSectorsInBank[i])
                            {
                                break;
                            }
                        }
                        else
                        {
                            // A padding sector sends its first 2 bytes, which are still 255.
                            numOfValidWordsInSector[(i << 7) + j] = 1;
                            lastValidSector++;
                        }
                    }
                    numOfValidSectorsInBank[i] += lastValidSector;
                }
            }

            this.lastBankNumber2 = 0;
            this.lastSectorNumberOfTheLastBank2 = 0;

            // Runs after all sector counts are final, and records the end of the user banks only.
            for(int i = 97; i >= 0; i--)
            {
                if(numOfValidSectorsInBank[i] != 0)
                {
                    this.lastBankNumber2 = (byte)i;
                    this.lastSectorNumberOfTheLastBank2 = (byte)(numOfValidSectorsInBank[i] - 1);
                    break;
                }
            }
            this.lastBankNumber = 0;
            this.lastSectorNumberOfTheLastBank = 0;

            for(int i = 105; i >= 0; i--)
            {
                if(numOfValidSectorsInBank[i] != 0)
                {
                    this.lastBankNumber = (byte)i;
                    this.lastSectorNumberOfTheLastBank = (byte)(numOfValidSectorsInBank[i] - 1);
                    break;
                }
            }
        }
    }
}
