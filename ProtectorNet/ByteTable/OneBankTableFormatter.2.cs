using ProtectorNet.Auth.Abstract;
using ProtectorNet.ByteTools;
using ProtectorNet.Db;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// Formatter for a table that fits one bank of 128 sectors of 256 bytes. Data fills the sectors
    /// from sector 0 in order.
    /// </summary>
    public abstract class OneBankTableFormatter<T, CT> : TableFormatter<T, CT>
    {
        public const int BankCount = 1;
        /// <summary>
        /// Bank is totally filled with zero and used for all tables that are not validated then, we must add one more
        /// bank and fill it with garbage numbers(255) for using at the manager
        /// The legacy table did not need this
        /// We need to populate the table and reformat it so the STARTING BANK NUMBER isn't always zero.  (I don't think this issue exists for legacy format.)
        /// The arrays are totally zero, we must fill it with 255 and add one bank that contains the pattern 
        /// of FF 00 repeated for 256 bytes.
        /// The logical meaning of this two byte value pair is for mark sectors as separation purpose (from manager point of view)
        /// </summary>
        public abstract int StartBank { get; }

        public abstract override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, CT data);

        public OneBankTableFormatter(uint panelId) : base(panelId)
        {
            // must be initialized zero for legacy version;
            // hard coding table 1155 size to 128 sectors = (32768 Bytes) / (256);

            TableRawByte = new byte[32768];
            // One word count per sector: 128 sectors × 256 bytes = 32768 bytes in TableRawByte.
            NumOfValidWordsInSector = new byte[128];

            // This fill must run before PopulateDataArray, because the counting step treats any
            // byte still at 255 as unused.
            InitTableArrays(TableRawByte, NumOfValidWordsInSector);

        }

        /// <summary>
        /// Because the table 1155 is the Program Record Schedules
        /// we should present the numbers based on logical format not the hardware format, thus bank and sector number
        /// not presented.
        /// </summary>
        public byte LastBankNumber { get; protected set; }

        /// <summary>
        /// Last Sector number of the last Bank filled with table data. Sector number could be 0 - 6
        /// </summary>
        public byte LastSectorNumberOfTheLastBank { get; protected set; }

        /// <summary>
        /// byte array contain garbage 7 bank and valid data in the last bank
        /// also the two byte marker for end of sector
        /// </summary>
        public byte[] TableRawByte { get; protected set; }

        /// <summary>
        /// How many sectors contain our table data, used in 0x0096 command send to disk on chip
        /// </summary>
        public byte NumOfValidSectorsInBank { get; protected set; }

        /// <summary>
        /// How Many valid two bytes is in sector.
        /// the number of records(in two bytes) in sector.
        /// </summary>
        public byte[] NumOfValidWordsInSector { get; protected set; }


        /// <summary>
        /// Initialize the arrays
        /// </summary>
        protected void InitTableArrays(
                                                                                            byte[] tableRawByte,
                                                                                            byte[] numOfValidWordsInSector)
        {
            // Sector i starts at byte i << 8, so sector 3 begins at offset 768.
            int i = 0;
            for (; i < 128; i++)
                for (int j = 0; j < 256; j++)
                    tableRawByte[(i << 8) + j] = 255;

            for (i = 0; i < 128; i++)
                numOfValidWordsInSector[i] = 0;
        }

        /// <summary>
        /// return the Next bank & Sector is any aviale
        /// </summary>
        protected Tuple<byte, byte> GetTheNextBankSector(byte bank, byte sector)
        {
            // Only the start bank is walked. Any other bank returns null, which ends the walk.
            if (bank != (byte)StartBank)
                return null;
            // The next sector is returned only if it is inside the valid sector count and holds
            // words. Because sector + 1 < NumOfValidSectorsInBank ≤ 128, the index stays in range.
            if (NumOfValidSectorsInBank > (sector + 1))
            {
                sector++;
                if (NumOfValidWordsInSector[sector] != 0)
                    return new Tuple<byte, byte>(bank, sector);
            }

            return null;
        }

        /// <summary>
        /// Count the valid Words in each of the Sectors
        /// </summary>
        protected byte CountValidWordsInSector(byte[] tableRawByte, byte[] numOfValidWordsInSector)
        {
            int i, j;
            byte n = 0;
            for (i = 0; i < 128; i++)
            {
                // Scans each sector backward for its last byte that is not 255. For example, if
                // the last data byte is at offset 9, then j = 9 and the count is 9 / 2 + 1 = 5
                // words.
                for (j = 255; j >= 0; j--)
                    if (tableRawByte[(i << 8) + j] != 255)
                        break;
                // Counts are only set here, never cleared, so a sector keeps any count it already
                // had.
                if (j >= 0)
                    numOfValidWordsInSector[i] = (byte)((j / 2) + 1);

                if (numOfValidWordsInSector[i] != 0)
                    n++;
            }

            // Returns how many sectors hold a nonzero count. The most is 128, which fits in a
            // byte.
            return n;
        }

        /// <summary>
        /// The legacy table must have at least one bank full FF and then bank00
        /// bank 21 Sector 1 contain "FF00    FF00" pattern and this bank get as full FF.
        /// for multiple banks the last word in First bank for First Time Schedule is must 00ff and everything
        /// before it will be bank 31.0 full with 1
        /// </summary>
        protected byte MakeBridgeBetweenSectors(
                                                                       byte[] tableRawByte,
                                                                       byte[] numOfValidWordsInSector,
                                                                       byte numOfValidSectorsInBank)
        {
            // With no valid sectors, nothing is changed and 0 is returned.
            if (numOfValidSectorsInBank != 0)
            {
                int i;
                byte j = 0;
                byte M = 0;
                // Walks forward until it has seen as many non-empty sectors as were counted. Each
                // empty sector before that point gets a count of 1, so the used sectors run
                // unbroken from sector 0. For example, counts {3,0,2} become {3,1,2} and the total
                // goes from 2 to 3.
                for (i = 0; i < 128; i++)
                    if (numOfValidWordsInSector[i] != 0)
                    {
                        j++;
                        if (j == numOfValidSectorsInBank)
                            break;
                    }
                    else
                    {
                        numOfValidWordsInSector[i] = 1;
                        M++;
                    }
                numOfValidSectorsInBank += M;
            }
            return numOfValidSectorsInBank;
        }

        /// <summary>
        /// Counting must come before bridging, since the bridge reads the counts. The last sector
        /// is total − 1, or 0 when nothing is valid.
        /// </summary>
        protected void UpdateBanksAndSectors()
        {
            NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);
            NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);

            LastBankNumber = (byte)StartBank;
            LastSectorNumberOfTheLastBank = 00;
            if (NumOfValidSectorsInBank != 0)
                LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);
        }
    }
}
