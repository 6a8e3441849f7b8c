/*
 * Base for tables that fit in a single bank of 128 sectors of 256 bytes. The constructor allocates
 * the 32768-byte image and fills it with 0xff, and the derived PopulateDataArray writes into
 * TableRawByte. UpdateBanksAndSectors reads that image, so it must run after it is filled: it
 * trims each sector to its used words, bridges gaps so sectors 0 to count-1 have words, and
 * records the last sector. GetTheNextBankSector then walks those sectors within StartBank only.
 */
using ProtectorNet.Controllers;
using ProtectorNet.Db;
using System;
namespace ProtectorNet.ByteTable
{
    public abstract class OneBankTableFormatter<T, CT> : TableFormatter<T, CT>
    {
        public const int BankCount = 1;
        public abstract int StartBank { get; }

        public abstract override void PopulateDataArray(
            Guid tenantId,
            Customer customer,
            TimeZoneInfo siteTimeZone,
            CT data);

        public OneBankTableFormatter(uint panelId) : base(panelId)
        {
            this.TableRawByte = new byte[32768];
            this.NumOfValidWordsInSector = new byte[128];

            InitTableArrays(this.TableRawByte, this.NumOfValidWordsInSector);
        }
        public Byte LastBankNumber { get; protected set; }
        public Byte LastSectorNumberOfTheLastBank { get; protected set; }
        public Byte[] TableRawByte { get; protected set; }
        public Byte NumOfValidSectorsInBank { get; protected set; }
        public Byte[] NumOfValidWordsInSector { get; protected set; }

        protected void InitTableArrays(byte[] tableRawByte, byte[] numOfValidWordsInSector)
        {
            for (int i = 0; i < 128; i++)
            {
                for (int j = 0; j < 256; j++)
                    tableRawByte[i * 256 + j] = 0xff;
            }

            for (int k = 0; k < 128; k++)
                numOfValidWordsInSector[k] = 0;
        }
        /// <summary>
        /// Returns the next sector of StartBank that has words, or null; any other bank, or the end
        /// of the counted sectors, ends the walk.
        /// </summary>
        protected Tuple<Byte, Byte> GetTheNextBankSector(Byte bank, Byte sector)
        {
            if (bank != (byte)StartBank)
                return null;

            if (NumOfValidSectorsInBank > sector + 1)
            {
                sector++;
                if (NumOfValidWordsInSector[sector] != 0)
                {
                    return new Tuple<Byte, Byte>(bank, sector);
                }
            }

            return null;
        }

        /// <summary>
        /// Sets each sector's word count from its last non-0xff byte (j / 2 + 1) and returns how
        /// many sectors have a non-zero count. When bytes 0–255 are all 0xff the entry keeps its
        /// earlier value, which after InitTableArrays is 0.
        /// </summary>
        protected Byte CountValidWordsInSector(Byte[] tableRawByte, Byte[] numOfValidWordsInSector)
        {
            Int32 i, j;
            Byte resultCnt = 0;

            for (i = 0; i < 128; i++)
            {
                for (j = 255; j >= 0; j--)
                {
                    if (tableRawByte[i * 256 + j] != 0xff)
                        break;
                }

                if (j >= 0)
                    numOfValidWordsInSector[i] = (Byte)((j / 2) + 1);

                if (numOfValidWordsInSector[i] != 0)
                    resultCnt++;
            }

            return resultCnt;
        }

        /// <summary>
        /// Gives each empty sector before the count-th used one a count of 1 word and returns the
        /// enlarged count. Example: used sectors 0 and 2 pass in 2, sector 1 is filled, and 3 is
        /// returned.
        /// </summary>
        protected Byte MakeBridgeBetweenSectors(
            Byte[] tableRawByte,
            Byte[] numOfValidWordsInSector,
            Byte numOfValidSectorsInBank)
        {

            if (numOfValidSectorsInBank != 0)
            {
                Int32 i;
                Byte validSectorCnt = 0;
                Byte extraSectorCount = 0;

                for (i = 0; i < 128; i++)
                {
                    if (numOfValidWordsInSector[i] != 0)
                    {
                        validSectorCnt++;
                        if (validSectorCnt == numOfValidSectorsInBank)
                            break;
                    }
                    else
                    {
                        numOfValidWordsInSector[i] = 1;
                        extraSectorCount++;
                    }
                }

                numOfValidSectorsInBank += extraSectorCount;
            }

            return numOfValidSectorsInBank;
        }

        /// <summary>
        /// The order matters because bridging needs the counts from CountValidWordsInSector.
        /// LastSectorNumberOfTheLastBank is 0 both for a one-sector table and for an empty one.
        /// </summary>
        protected void UpdateBanksAndSectors()
        {
            this.NumOfValidSectorsInBank = this.CountValidWordsInSector(TableRawByte, this.NumOfValidWordsInSector);
            this.NumOfValidSectorsInBank = this.MakeBridgeBetweenSectors(
                TableRawByte,
                this.NumOfValidWordsInSector,
                this.NumOfValidSectorsInBank);

            this.LastBankNumber = (byte)this.StartBank;
            this.LastSectorNumberOfTheLastBank = 0;
            if (this.NumOfValidSectorsInBank != 0)
                this.LastSectorNumberOfTheLastBank = (byte)(this.NumOfValidSectorsInBank - 1);
        }
    }
}
