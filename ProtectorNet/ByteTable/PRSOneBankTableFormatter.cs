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
    /// Single-bank formatter with ushort bank numbers, because a start bank can exceed 255 (for
    /// example, 423).
    /// </summary>
    public abstract class PRSOneBankTableFormatter<T, CT> : TableFormatter<T, CT>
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

        public PRSOneBankTableFormatter(uint panelId) : base(panelId)
        {
            // must be initialized zero for legacy version;
            // hard coding table 1155 size to 128 sectors = (32768 Bytes) / (256);

            TableRawByte = new byte[32768];
            // One word count for each of the 128 sectors; 128 × 256 = 32768 bytes.
            NumOfValidWordsInSector = new byte[128];

            // Every byte is set to 255 before any data is written, because counting later treats
            // 255 as unused.
            InitTableArrays(TableRawByte, NumOfValidWordsInSector);

        }

        /// <summary>
        /// Because the table 1155 is the Program Record Schedules
        /// we should present the numbers based on logical format not the hardware format, thus bank and sector number
        /// not presented.
        /// </summary>
        public ushort LastBankNumber { get; protected set; }

        /// <summary>
        /// Last Sector number of the last Bank filled with table data. Sector number could be 0 - 6
        /// </summary>
        public ushort LastSectorNumberOfTheLastBank { get; protected set; }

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
            // Sector i occupies bytes (i << 8) to (i << 8) + 255.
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
        protected Tuple<ushort, byte> GetTheNextBankSector(ushort bank, byte sector)
        {
            // Any bank other than StartBank returns null and ends the walk.
            if (bank != (ushort)StartBank)
                return null;
            // Advances only while sector + 1 is below the valid sector count and the next sector
            // holds words. Otherwise it returns null.
            if (NumOfValidSectorsInBank > (sector + 1))
            {
                sector++;
                if (NumOfValidWordsInSector[sector] != 0)
                    return new Tuple<ushort, byte>(bank, sector);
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
                // Finds each sector's last byte that is not 255. A last data byte at offset 19
                // gives 19 / 2 + 1 = 10 words.
                for (j = 255; j >= 0; j--)
                    if (tableRawByte[(i << 8) + j] != 255)
                        break;
                // Existing counts are overwritten or left alone here, but never reset to zero.
                if (j >= 0)
                    numOfValidWordsInSector[i] = (byte)((j / 2) + 1);

                if (numOfValidWordsInSector[i] != 0)
                    n++;
            }

            // Number of sectors with a nonzero count, at most 128.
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
            // A zero total leaves the counts as they are and returns 0.
            if (numOfValidSectorsInBank != 0)
            {
                int i;
                byte j = 0;
                byte M = 0;
                // Each empty sector that comes before the last counted sector gets one word, so
                // the sectors sent form a run starting at 0. The total grows by the number of
                // sectors filled this way.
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
        /// Must run after data is written: count first, then bridge, then derive the last sector as
        /// total − 1, or 0 when empty.
        /// </summary>
        protected void UpdateBanksAndSectors()
        {
            NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);
            NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);

            LastBankNumber = (ushort)StartBank;
            LastSectorNumberOfTheLastBank = 00;
            if (NumOfValidSectorsInBank != 0)
                LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);
        }
    }
}
