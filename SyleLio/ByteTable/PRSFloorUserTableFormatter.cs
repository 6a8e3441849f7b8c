/*
 * Lays out floor-level user records in a 391-bank, 32 KB-per-bank byte image and cuts that image
 * into per-sector download packets. PopulateDataArray first walks users sorted by site code and
 * gives each run of equal site codes a starting bank slot sized by its user count. It then writes
 * one 128-byte record per user into the 0xff-filled image, turns per-sector touch flags into
 * trimmed word counts, and pads gaps so each bank's sectors form an unbroken run from sector 0.
 * GetTablePackets then walks those runs through GetTheNextBankSector2 and emits one packet per
 * sector. All of this lives in instance fields, so the order is: construct, call PopulateDataArray
 * once, then call GetTablePackets.
 */
using ProtectorNet.Controllers;
using ProtectorNet.Database;
using ProtectorNet.Db;

namespace ProtectorNet.ByteTable
{

    /// <summary>
    /// Overrides PopulateDataArray to fill the image and GetTablePackets to read it back out. The
    /// two share siteCodeArray, userTableRawByte2 and the two count arrays, which only the
    /// constructor initialises.
    /// </summary>
    public class PRSFloorUserTableFormatter : PRSMultiBankTableFormatter<PRSUserTable, PRSUserTableCollection>
    {

        //Flags for user table options bitfield
        [Flags]
        public enum UserOptions : Int16
        {
            /// <summary>
            /// Bit values for a one-byte option field. USER_ENABLED is the top bit (0x80), and the
            /// others sit in the low bits.
            /// </summary>
            USER_ENABLED = 1 << 7,
            FirstCardIn = 1 << 0,
            HandicapEnabled = 1 << 1,
            DisengageEmergencyAlarm = 1 << 2
        }

        //Flags for user security settings bitfield
        [Flags]
        public enum UserSecuritySettings : Int16
        {
            /// <summary>
            /// Bit values for a one-byte security field. The role flags take the top three bits,
            /// and OverrankAlarm and HasTripleSwipe take bits 2 and 4.
            /// </summary>
            IsMaster = 1 << 7,
            IsSupervisor = 1 << 6,
            IsSecurity = 1 << 5,
            OverrankAlarm = 1 << 2,
            HasTripleSwipe = 1 << 4
        }

        public const int BANK_COUNT_MAX = 512;
        public const int SECTOR_COUNT_MAX = 128;
        /// <summary>
        /// One bank is SECTOR_COUNT_MAX sectors of SECTOR_SIZE bytes (128 * 256 = 32768), so byte
        /// offset bank * BANK_SIZE + sector * SECTOR_SIZE and count index bank * SECTOR_COUNT_MAX +
        /// sector name the same sector.
        /// </summary>
        public const int BANK_SIZE = 32 * 1024;
        public const int SECTOR_SIZE = 256;

        //Floor level user table definitions
        public const int START_BANK = 0x00;
        public const int BANK_COUNT_FLASH1 = 199;
        public const int BANK_COUNT_TOTAL_FLASH1 = 397;
        public const int BANK_COUNT_FLASH2 = 391;
        public const int RECORD_BYTE_SIZE_FLASH1 = 64;
        /// <summary>
        /// A Flash 2 record is 64 time-zone bytes followed by 64 holiday-group bytes, so two
        /// records fit in a sector and records never straddle a sector boundary.
        /// </summary>
        public const int RECORD_BYTE_SIZE_FLASH2 = 128;

        //Site code setup
        public const int SITE_CODE_COUNT = 64;
        public const int SITE_CODE_BANK = 0xC6;
        public const int SITE_CODE_RECORD_BYTE_SIZE = 8;

        //Added user data bank
        public const int ADDED_USER_DATA_BANK = 0xc7;

        /// <summary>
        /// One entry per run of users sharing a site code: the site code, the starting bank slot
        /// given by the first pass of PopulateDataArray, and how many users the run holds.
        /// </summary>
        public struct SiteCodeFormat
        {
            public ushort SiteCode;
            public ushort BankNum;
            public uint NumOfSiteCodeUsers;
        };

        /// <summary>
        /// Filled by the first pass of PopulateDataArray and read by its second pass. Entries past
        /// the last run in use keep the all-ones markers set in the constructor.
        /// </summary>
        SiteCodeFormat[] siteCodeArray = new SiteCodeFormat[SITE_CODE_COUNT];
        //12,812,288 bytes 
        byte[] userTableRawByte2 = new byte[BANK_COUNT_FLASH2 * BANK_SIZE];

        //We need to know how many sectors have pertinant data
        //512 Banks (Technically we should be able to get away with 396 banks here)
        byte[] numOfValidSectorsInBank2 = new byte[BANK_COUNT_MAX];
        //65536 Entries (We should be able to count 396 * 128 = 50,688 banks here.
        byte[] numOfValidWordsInSector2 = new byte[BANK_COUNT_MAX * SECTOR_COUNT_MAX];
        //We need to know the last byte that has pertinant data to cut down the amount of packets
        UInt16 startBankNumber2;
        /// <summary>
        /// Set at the end of PopulateDataArray: the last bank with sectors to send, and below it
        /// that bank's last sector index. startBankNumber2 above holds the first such bank.
        /// </summary>
        UInt16 lastBankNumber2;
        byte lastSectorNumberOfTheLastBank2;


        /// <summary>
        /// Prepares one empty image. Every byte is 0xff and every count is zero, and
        /// PopulateDataArray never resets these, so each instance holds the data of one population.
        /// </summary>
        public PRSFloorUserTableFormatter(uint panelId)
            : base(panelId)
        {
            for (int i = 0; i < SITE_CODE_COUNT; i++)
            {
                // All-ones values mark entries that no site code run has claimed.
                siteCodeArray[i].SiteCode = 0xffff;
                siteCodeArray[i].BankNum = 0xffff;
                siteCodeArray[i].NumOfSiteCodeUsers = 0xffffffff;
            }
            //Initialize the Flash 2 bank
            for (int bank = 0; bank < BANK_COUNT_FLASH2; bank++)
            {
                for (int sector = 0; sector < SECTOR_COUNT_MAX; sector++)
                {
                    for (int theByte = 0; theByte < SECTOR_SIZE; theByte++)
                    {
                        // The 0xff fill matters later. Unwritten bytes are sent as 0xff, and the
                        // trimming pass in PopulateDataArray treats trailing 0xff bytes as empty.
                        userTableRawByte2[bank * BANK_SIZE + sector * SECTOR_SIZE + theByte] = 0xff;
                    }
                }
            }

            //Initialize the numOfValidSectorsInBank[i] array
            //Initialize the numOfValidWordsInSector array too
            for (int bank = 0; bank < BANK_COUNT_MAX; bank++)
            {
                // A zero word count means no record touched that sector, and a zero sector count
                // means the bank sends nothing.
                numOfValidSectorsInBank2[bank] = 0;
                for (int sector = 0; sector < SECTOR_COUNT_MAX; sector++)
                {
                    numOfValidWordsInSector2[(bank * SECTOR_COUNT_MAX) + sector] = 0;
                }
            }
        }



        /// <summary>
        /// Produces the download packets from the image built by PopulateDataArray. If that method
        /// has not run, every count is zero and the list comes back empty.
        /// </summary>
        public override IEnumerable<TablePacket> GetTablePackets()
        {
            var results = new List<TablePacket>();
            this.GetTablePacketsForFlash2(results);
            return results;
        }

        /// <summary>
        /// Starts at bank 0 sector 0 and repeatedly asks GetTheNextBankSector2 for the next spot,
        /// emitting a packet for each spot whose word count is nonzero, until it returns null.
        /// </summary>
        private void GetTablePacketsForFlash2(List<TablePacket> results)
        {
            ushort currentBankAll = 0;
            byte currentSectorAll = 0;

            // Advances once per visited spot, not once per packet. Every spot after the first
            // comes from GetTheNextBankSector2 and has a nonzero count after padding, so only
            // (0,0) can be skipped. If bank 0 is empty, the first packet is numbered 2.
            uint PacketCount = 1;

            // Null only before the first pass. The first visit uses the initial (0,0).
            Tuple<ushort, byte> nextSpot = null;

            do
            {
                if (nextSpot != null)
                {
                    currentBankAll = nextSpot.Item1;
                    currentSectorAll = nextSpot.Item2;
                }

                // A zero count means the sector holds nothing to send. After padding this can only
                // happen at the starting spot.
                if (numOfValidWordsInSector2[(currentBankAll * SECTOR_COUNT_MAX) + currentSectorAll] != 0)
                {
                    TablePacket packet = new TablePacket(
                        this.PanelId,
                        ServerPacketType.PRS_DATA_USER_FLOOR_FLASH2,
                        PanelPacketType.PRS_REPLY_DATA_FLASH2,
                        PanelPacketType.PRS_REPLY_DATA_USER_FLOOR_CHECKSUM,
                        PacketCount);
                    // Five header bytes: bank number low byte then high byte, the sector index,
                    // the bank's sector count (last sector index + 1 after padding), and the
                    // number of 2-byte words that follow. Both counts fit a byte because a bank
                    // has at most 128 sectors and a sector at most 128 words.
                    var payloadHeader = new byte[] {
                        (byte)currentBankAll, (byte)(currentBankAll >> 8),
                        (byte) currentSectorAll,
                        (byte)(numOfValidSectorsInBank2[currentBankAll]),
                        (byte)(numOfValidWordsInSector2[(currentBankAll * SECTOR_COUNT_MAX) + currentSectorAll])};
                    int numBytesInCurrentPacket;
                    //These packets now send the user data sorted by Bank Number from 0 to 390 (Flag Day Control)
                    packet.InitPayloadBuffer(payloadHeader.Length, numOfValidWordsInSector2[(currentBankAll * SECTOR_COUNT_MAX) + currentSectorAll] * 2);
                    // The payload is the word count times two bytes. For example, 64 words give
                    // 128 bytes, which is one record.
                    byte[] payloadBytes = new byte[numOfValidWordsInSector2[(currentBankAll * SECTOR_COUNT_MAX) + currentSectorAll] * 2];
                    numBytesInCurrentPacket = numOfValidWordsInSector2[(currentBankAll * SECTOR_COUNT_MAX) + currentSectorAll] * 2;
                    for (int i = 0; i < numBytesInCurrentPacket; i++)
                    {
                        // Copies from the start of the sector. Trimming only ever removed trailing
                        // fill, so the first words * 2 bytes cover every written byte.
                        payloadBytes[i] = userTableRawByte2[currentBankAll * BANK_SIZE + currentSectorAll * SECTOR_SIZE + i];
                    }
                    packet.SetPayloadHeader(payloadHeader);
                    packet.SetPayload(payloadBytes);
                    // Tags the packet with the same running count passed to the constructor, plus
                    // the bank and sector it came from.
                    packet.SetPacketIdentifiers(PacketCount, currentBankAll, currentSectorAll);
                    results.Add(packet);
                }

                // Null once no later bank has sectors to send, which ends the do-while loop.
                var tempNextSpot = GetTheNextBankSector2(currentBankAll, currentSectorAll);

                // Stops with an exception if the stepping returns the spot just visited, which
                // would otherwise loop forever.
                if (tempNextSpot != null && nextSpot != null
                && tempNextSpot.Item1 == nextSpot.Item1 && tempNextSpot.Item2 == nextSpot.Item2)
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");
                nextSpot = tempNextSpot;
                PacketCount++;
            } while (nextSpot != null);
        }




        /// <summary>
        /// Returns the next (bank, sector) to send after the given one, or null when none remain.
        /// It relies on the padding in PopulateDataArray, which makes sectors 0 to count - 1 of
        /// every non-empty bank carry nonzero word counts. For example, if bank 2 has count 3, then
        /// (2,0) goes to (2,1), (2,1) goes to (2,2), and (2,2) goes to sector 0 of the next bank
        /// whose count is nonzero.
        /// </summary>
        public Tuple<ushort, byte> GetTheNextBankSector2(ushort bank, byte sector)
        {
            // Spots past the last Flash 2 bank have no successor.
            if (bank >= BANK_COUNT_FLASH2)
                return null;


            //If we have any sectors remaining in this Bank
            if (numOfValidSectorsInBank2[bank] > (sector + 1))
            {
                //Increment the Sector (For now in order)
                sector++;
                //Now lets "Eat up" any sectors we don't need to go through.  This will speed up the process
                if (numOfValidWordsInSector2[(bank * SECTOR_COUNT_MAX) + sector] != 0)
                {
                    // The next sector lies inside this bank's run. A zero count here falls through
                    // to the next bank, so any later sectors of this bank would be skipped, which
                    // the padding prevents.
                    return new Tuple<ushort, byte>(bank, sector);
                }
            }

            //Else we need to move onto the next bank we have something useful in
            bank++;
            // Banks are always entered at sector 0. Padding gives sector 0 of any non-empty bank a
            // nonzero count.
            sector = 0;

            // The last bank has no following bank.
            if (bank >= BANK_COUNT_FLASH2)
                return null;

            //Look through the next Banks until we find one that has Sectors
            for (; bank < BANK_COUNT_FLASH2; bank++)
            {
                // Empty banks are skipped outright, with no sector probing.
                if (numOfValidSectorsInBank2[bank] != 0)
                {
                    return new Tuple<ushort, byte>(bank, sector);
                }
            }
            // No bank after the given one has data.
            return null;
        }


        //Data is sorted by client Site Code on the caller side of this function.
        //This. Function expects a list sorted by client site code
        //The Floor Level Tables are different from Global/Time and Holidays in that the 
        //panel expects them organized as 199 bank jump block. This function does that)
        public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, PRSUserTableCollection data)
        {
            // Grouping and record writing index this ordered array. Runs are found by comparing
            // neighbours, so users sharing a site code must be adjacent, or one site code gets
            // several runs, each with its own slot.
            var collection = data.AsOrdered().ToArray();
            // With zero users, neither pass writes anything. All counts stay zero and
            // GetTablePackets returns no packets.
            var dataLen = data.Count;

            int start, end;
            // Counts in slot units. Each unit is 512 records of 128 bytes, which is two 32 KB
            // banks of the image.
            ushort bankNum = START_BANK;
            uint userCountForThisSiteCode;
            // Set when the slots needed would pass slot 199, which leads to the exception after
            // the loop.
            bool HasNoMoreBytes = false;
            int SiteCodeArrayNumber = (byte)0;
            int numberOfSiteCodesInUse = (byte)0;

            // Each pass handles one run of equal site codes: it records the run's starting slot
            // and site code, counts the run, and moves start past it.
            for (
                    start = 0;
                    start < dataLen;
                    start = end
                )
            {
                siteCodeArray[SiteCodeArrayNumber].BankNum = bankNum;
                siteCodeArray[SiteCodeArrayNumber].SiteCode = (ushort)collection[start].SiteCode;

                //Set the userCount to one since we are at the first element.
                userCountForThisSiteCode = 1;
                //Begin looping through the data to find how many users are associated
                //with the current site code
                end = start + 1;
                // Extends end while the site code matches the run's first user, so end stops at
                // the first user of the next run or at dataLen.
                while (end < dataLen)
                {
                    if (collection[end].SiteCode == collection[start].SiteCode)
                    {
                        userCountForThisSiteCode++;
                    }
                    else
                    {
                        break;
                    }
                    end++;
                }

                //The total user bytes available is 12,779,520. 390 Flag Day Control Banks * 128 Sectors * 256 bytes = 12,779,520. 199 jump lookup is 
                //because Flag Day Control didn't give us another byte to work with later on. 390 * 128 = 49,920 bytes. We have a total of 65536
                //that are available. A remainder of 15616. 15616 / 128 = 122 bytes (244 users - Lets do 128 users or 256 bytes. This provides
                //292 more bytes for any other purposes)
                //We need to fit all of this user data in the scope of bankRemainder 391 Flag Day Control appears to be a linear bank.
                //we are attaching them to the end of the list. So we shouldn't run into any banking issue there.
                siteCodeArray[SiteCodeArrayNumber].NumOfSiteCodeUsers = userCountForThisSiteCode;
                // Reserves count / 512 + 1 slots, and so 512 more records than the integer part
                // needs. For example, 1000 users gives 1000 / 512 = 1, so the next run starts two
                // slots later, with room for 1024 records. 10 users advance the slot by one.
                byte UserTableSize = ((byte)(userCountForThisSiteCode / 512));
                bankNum = ((ushort)(bankNum + UserTableSize));
                //Loop to add Site Code references 1 at a time
                if ((bankNum = ((ushort)(bankNum + 1))) > 199)
                {
                    // Counts the overflowing run so that SiteCodeArrayNumber still equals the
                    // number of entries written.
                    SiteCodeArrayNumber++;
                    HasNoMoreBytes = true;
                    break;
                }
                SiteCodeArrayNumber++;
                // Filling SITE_CODE_COUNT entries ends the scan and leads to the exception below,
                // even when no users remain.
                if (SiteCodeArrayNumber >= SITE_CODE_COUNT)
                {
                    break;
                }
            }
            // The second pass writes records for only this many entries of siteCodeArray.
            numberOfSiteCodesInUse = (byte)SiteCodeArrayNumber;
            // Aborts before any record is written, so a failed call leaves the image as it was.
            if (SiteCodeArrayNumber >= SITE_CODE_COUNT || HasNoMoreBytes)
                throw new InvalidOperationException("Maximum Number Site Code and User Combinations has been exceeded");
            //If we got this far we now have a good understanding of how many banks are required for 
            //each SITE_CODE as well as where the user bank rollsover.       
            //Now we need to populate the bank area with the User Data

            int start2;
            // The number of users in the current run, and the byte position where the next record
            // byte goes.
            UInt32 totalCardNumSizeForSiteCode = 0;
            UInt32 currentBankAndByte = 0;


            start2 = 0;
            // start tracks the index in collection of the current run's first user. This works
            // because runs were counted in the same order.
            start = 0;

            //Populate the linear memory
            for (int i1 = 0; i1 < numberOfSiteCodesInUse; i1++)
            {
                totalCardNumSizeForSiteCode = siteCodeArray[i1].NumOfSiteCodeUsers;
                // The run's start, counted in 32 KB banks before the doubling below.
                uint startBanking = (uint)(siteCodeArray[i1].BankNum * BANK_SIZE);

                for (int j = 0; j < (int)totalCardNumSizeForSiteCode; j++)
                {
                    start2 = start + j;
                    // The byte offset is (slot * 32768 + 64 * j) * 2, which is slot * 65536 + 128
                    // * j. For example, slot 1 user 3 gives 65536 + 384: bank 2, sector 1, byte
                    // 128.
                    currentBankAndByte = (uint)((startBanking) +
                        (RECORD_BYTE_SIZE_FLASH2 / 2 * j));
                    currentBankAndByte *= 2;
                    //Add to the valid words so that we know when to send TablePackets
                    //Flash 1 has a record size of 64 rather 128 as it is in flash 2. We'll dived that in half.
                    if (data.SendFloorTables)
                    {
                        // Writes 1 as a touched flag rather than a real word count. Dividing the
                        // byte offset by SECTOR_SIZE gives exactly the bank * SECTOR_COUNT_MAX +
                        // sector index used elsewhere.
                        numOfValidWordsInSector2[currentBankAndByte / SECTOR_SIZE] = 1;
                        //End add valid words
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor1);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor2);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor3);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor4);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor5);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor6);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor7);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor8);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor9);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor10);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor11);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor12);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor13);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor14);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor15);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor16);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor17);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor18);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor19);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor20);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor21);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor22);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor23);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor24);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor25);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor26);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor27);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor28);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor29);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor30);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor31);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor32);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor33);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor34);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor35);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor36);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor37);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor38);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor39);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor40);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor41);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor42);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor43);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor44);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor45);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor46);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor47);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor48);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor49);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor50);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor51);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor52);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor53);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor54);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor55);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor56);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor57);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor58);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor59);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor60);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor61);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor62);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor63);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].TimeZoneFloor64);
                        // Record bytes 64-127 hold floor 1-64 holiday groups, ending exactly on
                        // the 128-byte record size.
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor1);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor2);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor3);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor4);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor5);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor6);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor7);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor8);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor9);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor10);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor11);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor12);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor13);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor14);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor15);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor16);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor17);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor18);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor19);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor20);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor21);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor22);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor23);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor24);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor25);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor26);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor27);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor28);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor29);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor30);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor31);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor32);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor33);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor34);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor35);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor36);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor37);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor38);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor39);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor40);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor41);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor42);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor43);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor44);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor45);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor46);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor47);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor48);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor49);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor50);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor51);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor52);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor53);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor54);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor55);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor56);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor57);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor58);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor59);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor60);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor61);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor62);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor63);
                        userTableRawByte2[currentBankAndByte++] = NonNegativeOrZero(collection[start2].UserHolidayGroupFloor64);
                        // Flags the sector of the record's last byte. Records are 128-byte
                        // aligned, so this is the same sector flagged above.
                        numOfValidWordsInSector2[(currentBankAndByte - 1) / SECTOR_SIZE] = 1;
                    }
                }
                // Moves to the first user of the next run.
                start = start + (int)totalCardNumSizeForSiteCode;
            }

            //This part figures out how many Sectors exist within each bank
            for (int bank = 0; bank < BANK_COUNT_FLASH2; bank++)
            {
                // For every flagged sector, this pass replaces the flag with the number of 2-byte
                // words up to the last non-0xff byte, and counts the flagged sectors per bank.
                byte tempNumOfValidSectorsInBank = 0;
                for (int sector = 0; sector < SECTOR_COUNT_MAX; sector++)
                {
                    if (numOfValidWordsInSector2[(bank * SECTOR_COUNT_MAX) + sector] == 1)
                    {
                        tempNumOfValidSectorsInBank++;
                        uint ourMaxSectorByte;
                        //We will find the appropriate sector size
                        for (ourMaxSectorByte = SECTOR_SIZE - 1; ourMaxSectorByte > 0; ourMaxSectorByte--)
                        {
                            // Scans down from byte 255 and stops at byte 0 without testing it. A
                            // sector whose bytes are all 0xff therefore still gets one word.
                            if (userTableRawByte2[(bank * BANK_SIZE) + (sector * SECTOR_SIZE) + ourMaxSectorByte] != 0xff)
                            {
                                break;
                            }
                        }
                        // Rounds up to whole words. For example, a last non-fill byte at 127 gives
                        // 127 / 2 + 1 = 64 words, at 255 gives 128 words, and at 126 still gives
                        // 64. Record bytes equal to 255 at the very end are trimmed, because they
                        // match the fill.
                        numOfValidWordsInSector2[(bank * SECTOR_COUNT_MAX) + sector] = (byte)((ourMaxSectorByte) / 2 + 1);
                    }
                }
                numOfValidSectorsInBank2[bank] = tempNumOfValidSectorsInBank;
            }

            //This part figures out for each bank what sectors to send to the panel.
            for (int bank = 0; bank < BANK_COUNT_FLASH2; bank++)
            {
                // Gives every empty sector below the bank's last written sector a count of 1, so
                // the bank's sectors form the unbroken run that GetTheNextBankSector2 walks. Each
                // padded sector sends two fill bytes.
                if (numOfValidSectorsInBank2[bank] != 0)
                {
                    int sectorCount = 0;
                    byte tempHoldCountForSector = 0;
                    for (int sector = 0; sector < SECTOR_COUNT_MAX; sector++)
                    {
                        if (numOfValidWordsInSector2[(bank * SECTOR_COUNT_MAX) + sector] != 0)
                        {
                            sectorCount++;
                            // The walk stops at the last written sector, so sectors after it stay
                            // at zero.
                            if (sectorCount == numOfValidSectorsInBank2[bank])
                            {
                                break;
                            }
                        }
                        else
                        {
                            numOfValidWordsInSector2[(bank * SECTOR_COUNT_MAX) + sector] = 1;
                            tempHoldCountForSector++;
                        }
                    }
                    // The sector count becomes the last written sector index + 1. For example,
                    // written sectors 2 and 5 give count 2. Sectors 0, 1, 3 and 4 are padded,
                    // which gives 2 + 4 = 6.
                    numOfValidSectorsInBank2[bank] += tempHoldCountForSector;
                }
            }

            // The first bank with a nonzero sector count, or 0 when there is none.
            startBankNumber2 = 0;
            for (int i = 0; i < BANK_COUNT_FLASH2; i++)
            {
                if (numOfValidSectorsInBank2[i] != 0)
                {
                    startBankNumber2 = (UInt16)i;
                    break;
                }
            }

            lastBankNumber2 = 0;
            lastSectorNumberOfTheLastBank2 = 0;

            // Scans down from bank 390, the last Flash 2 bank. The last sector index is the count
            // minus one, which is valid because padding made the count equal to the last index +
            // 1. Both stay 0 when nothing was written.
            for (int i = 390; i >= 0; i--)
            {
                if (numOfValidSectorsInBank2[i] != 0)
                {
                    lastBankNumber2 = (UInt16)i;
                    lastSectorNumberOfTheLastBank2 = (byte)(numOfValidSectorsInBank2[i] - 1);
                    break;
                }
            }
        }

        //Negative and missing values are written as zero
        private static byte NonNegativeOrZero(int? value)
        {
            // Null and negative values both become zero. Values above 255 keep only their low
            // eight bits under C#'s default unchecked conversion, so 300 is stored as 44.
            return (byte)(value < 0 ? 0 : value ?? 0);
        }

    }
}
