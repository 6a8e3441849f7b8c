/*
 * Lays out user time-zone records in a two-bank flash image and splits that image into one packet
 * per used sector. PopulateDataArray must run first. It writes 3-byte entries into tableRawByte,
 * then sets a sector count for each bank and a word count for each sector. GetTablePackets then
 * uses GetTheNextBankSector to walk banks 398 and 399 sector by sector, sending only the counted
 * bytes of each sector. All of this state lives in the instance fields, so one formatter holds one
 * table image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtectorNet.Controllers;
using ProtectorNet.Db;

namespace ProtectorNet.ByteTable
{
    /// <inheritdoc />
    public class PRSUserTimeZoneTableFormatter : MultiBankTableFormatter<PRSUserTimeZoneTable, PRSUserTimeZoneTableCollection>
    {
        /// <summary>
        /// First possible user time zone table bank
        /// </summary>
        public const int START_BANK = 398;

        /// <summary>
        /// Number of user time zone banks
        /// </summary>
        public const int BANK_COUNT = 2;

        /// <summary>
        /// Maximum number of bank supported in any firmware
        /// </summary>
        public const int BANK_COUNT_MAX = 512;

        /// <summary>
        /// Maximum number of sector supported in any firmware
        /// </summary>
        public const int SECTOR_COUNT_MAX = 128;

        /// <summary>
        /// Size of a bank in bytes
        /// </summary>
        public const int BANK_SIZE = 32768;

        /// <summary>
        /// Each sector is 256 bytes long
        /// </summary>
        public const int SECTOR_SIZE = 256;

        /// <summary>
        /// Set by PopulateDataArray to the highest bank holding data and to that bank's last sector
        /// index; both stay 0 when no bank has data.
        /// </summary>
        private ushort lastBankNumber = 0;
        private byte lastSectorNumberOfTheLastBank = 0;
        /// <summary>
        /// Image of banks 398 and 399 only, 2 × 32768 = 65536 bytes, addressed as (bank −
        /// START_BANK) * BANK_SIZE + sector * SECTOR_SIZE + byte.
        /// </summary>
        private readonly byte[] tableRawByte = new byte[BANK_COUNT * BANK_SIZE];
        /// <summary>
        /// Indexed by absolute bank number, so entries 398 and 399 are the ones used, unlike
        /// tableRawByte, which is relative to START_BANK.
        /// </summary>
        private readonly byte[] numOfValidSectorsInBank = new byte[BANK_COUNT_MAX];
        /// <summary>
        /// Number of 2-byte words to send per sector, indexed bank * SECTOR_COUNT_MAX + sector with
        /// the absolute bank number.
        /// </summary>
        private readonly byte[] numOfValidWordsInSector = new byte[BANK_COUNT_MAX * SECTOR_COUNT_MAX];

        /// <inheritdoc />
        public PRSUserTimeZoneTableFormatter(uint panelId) : base(panelId)
        {
            //Initialize the data structures
            for (int i = 0; i < BANK_COUNT; i++)
            {
                for (int j = 0; j < SECTOR_COUNT_MAX; j++)
                {
                    for (int k = 0; k < SECTOR_SIZE; k++)
                    {
                        // Every byte starts as 0xff so the backward scan in PopulateDataArray can
                        // tell written bytes from unused ones; 2 banks × 128 sectors × 256 bytes
                        // covers the whole array.
                        tableRawByte[i * BANK_SIZE + j * SECTOR_SIZE + k] = 0xff;
                    }
                }
            }
            for (int i = 0; i < SECTOR_COUNT_MAX; i++)
            {
                numOfValidSectorsInBank[i] = 0;
                for (int j = 0; j < SECTOR_COUNT_MAX; j++)
                    numOfValidWordsInSector[i * SECTOR_COUNT_MAX + j] = 0;
            }
        }

        /// <inheritdoc />
        public override IEnumerable<TablePacket> GetTablePackets()
        {
            // Starts at bank 398, sector 0, whether or not that sector holds data; with no counts
            // set, no packet is built and the list comes back empty.
            ushort bank = START_BANK;
            byte sector = 0;
            List<TablePacket> packets = new List<TablePacket>();
            Tuple<ushort, byte> res = null;
            Tuple<ushort, byte> prevBankSectorTuple = null;
            uint packetIndex = 1;

            do
            {
                ///First fetch the location of the first packet
                if (res != null)
                {
                    bank = res.Item1;
                    sector = res.Item2;
                }

                if (numOfValidWordsInSector[bank * SECTOR_COUNT_MAX + sector] != 0)
                {
                    var packet = new TablePacket(PanelId, ServerPacketType.UpdateFlashUserTzTable, PanelPacketType.UpdateFlashUserTzTable_Ack, PanelPacketType.UpdateFlashUserTzTable_Nack, packetIndex);
                    // Bank goes out little-endian, followed by the sector, the bank's sector count
                    // and the sector's word count; bank 399 gives bytes 143 and 1.
                    var payloadHeader = new byte[]
                    {
                        //Bank, sector and their valid counts
                        (byte) bank,
                        (byte) (bank >> 8),
                        sector,
                        numOfValidSectorsInBank[bank],
                        numOfValidWordsInSector[bank * SECTOR_COUNT_MAX + sector],
                    };
                    packet.InitPayloadBuffer(payloadHeader.Length, numOfValidWordsInSector[bank * SECTOR_COUNT_MAX + sector] * 2);

                    // Copies words × 2 bytes from the start of the sector: 10 words in bank 399,
                    // sector 3 copies 20 bytes from offset 32768 + 768 = 33536.
                    var dataSize = new byte[numOfValidWordsInSector[bank * SECTOR_COUNT_MAX + sector] * 2];
                    for (var j = 0; j < dataSize.Length; j++)
                        dataSize[j] = tableRawByte[(bank - START_BANK) * BANK_SIZE + sector * SECTOR_SIZE + j];

                    packet.SetPayloadHeader(payloadHeader);
                    packet.SetPayload(dataSize);
                    packet.SetPacketIdentifiers(packetIndex, bank, sector);
                    packets.Add(packet);
                }

                res = GetTheNextBankSector(bank, sector);
                // Throws instead of looping forever if the walk yields the same bank and sector
                // twice in a row.
                if (res != null && (prevBankSectorTuple != null && (res.Item1 == prevBankSectorTuple.Item1 && res.Item2 == prevBankSectorTuple.Item2)))
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");

                prevBankSectorTuple = res;
                // Advances on every step, including sectors that built no packet, so packet
                // indexes need not be consecutive.
                packetIndex++;
            } while (res != null);

            return packets;
        }

        /// <summary>
        /// Function to GO to the next sector possible.  This function will first look at the next sector available in the current bank.
        /// Otherwise the function will look a the next available bank if bank is not done.
        /// </summary>
        /// <param name="bank">Current Bank</param>
        /// <param name="sector">Current Sector</param>
        /// <returns>The next sector with valid data or null if there is nothing left</returns>
        public Tuple<ushort, byte> GetTheNextBankSector(ushort bank, byte sector)
        {
            if (bank >= START_BANK + BANK_COUNT) return null;

            // Steps within the bank while sector + 1 is below its sector count: with 3 sectors,
            // (398,1) moves to (398,2), but (398,2) falls through to the next bank.
            if (numOfValidSectorsInBank[bank] > sector + 1)
            {
                ++sector;
                if (numOfValidWordsInSector[bank * SECTOR_COUNT_MAX + sector] != 0) return new Tuple<ushort, byte>(bank, sector);
            }

            // Returns sector 0 of the next bank with a nonzero sector count, or null once past
            // bank 399.
            ++bank;
            sector = 0;
            if (bank >= START_BANK + BANK_COUNT) return null;
            for (; bank < START_BANK + BANK_COUNT; ++bank)
            {
                if (numOfValidSectorsInBank[bank] == 0) continue;
                return new Tuple<ushort, byte>(bank, sector);
            }

            return null;
        }

        /// <inheritdoc />
        public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, PRSUserTimeZoneTableCollection data)
        {
            // An empty collection throws at index 0 on the next lines.
            PRSUserTimeZoneTable[] userTimeZoneTables = data.AsOrdered().ToArray();
            var recordCount = userTimeZoneTables.Length;
            uint dataIndex = 0;
            // Each Index owns 7 × 32 = 224 bytes, with a 32-byte slot per day inside it; starting
            // at day 0 lets a leading Sunday record skip the recompute.
            dataIndex = (ushort)(userTimeZoneTables[0].Index * 32 * 7);
            uint currDayOfWeek = 0;
            for (var i = 0; i < recordCount; i++)
            {
                // Parsed as System.DayOfWeek, so Sunday is 0 and Saturday 6.
                var temp = Convert.ToUInt32(Enum.Parse(typeof(DayOfWeek), userTimeZoneTables[i].DayOfWeek.ToString()));
                // The write offset is recomputed only when the day or Index differs from the
                // previous record's. Records with the same day keep appending after the last entry.
                if (temp != currDayOfWeek || (i > 0 && userTimeZoneTables[i].Index != userTimeZoneTables[i - 1].Index))
                {
                    currDayOfWeek = temp;
                    // Index 2 on Tuesday gives 2 × 224 + 2 × 32 = 512, the start of sector 2 in
                    // bank 398; the ushort cast keeps the offset below 65536, the image size.
                    dataIndex = (ushort)(userTimeZoneTables[i].Index * 32 * 7 + currDayOfWeek * 32);
                }

                // Each record takes three bytes, hour, minute and mode, each cut to its low 8
                // bits.
                tableRawByte[dataIndex++] = (byte)userTimeZoneTables[i].Hour;
                tableRawByte[dataIndex++] = (byte)userTimeZoneTables[i].Min;
                tableRawByte[dataIndex++] = (byte)userTimeZoneTables[i].Mode;
            }

            for (var i = START_BANK; i < START_BANK + BANK_COUNT; i++)
            {
                byte counts = 0;
                for (var j = 0; j < SECTOR_COUNT_MAX; j++)
                {
                    // Scans back from byte 255 to byte 1 for the last byte that isn't 0xff; byte 0
                    // itself is never examined.
                    var count = 255;
                    for (; count > 0; count--)
                    {
                        if (tableRawByte[(i - START_BANK) * BANK_SIZE + j * SECTOR_SIZE + count] == 0xff)
                            continue;
                        break;
                    }

                    // Rounds the last used byte position up to whole words: two entries end at
                    // byte 5, giving 5/2 + 1 = 3 words, and one entry ends at byte 2, giving 2
                    // words.
                    if (count != 0)
                        numOfValidWordsInSector[i * SECTOR_COUNT_MAX + j] = (byte)(count / 2 + 1);

                    if (numOfValidWordsInSector[i * SECTOR_COUNT_MAX + j] != 0)
                        counts++;
                }

                // Counts only sectors with data here; the next pass adds the gaps.
                numOfValidSectorsInBank[i] = counts;
            }

            // Gives each empty sector before a bank's last used one a word count of 1 and adds it
            // to the sector count, so GetTheNextBankSector finds every sector below that count
            // nonempty. With used sectors 0 and 2, sector 1 gets one word and the count goes from
            // 2 to 3.
            for (var i = START_BANK; i < START_BANK + BANK_COUNT; i++)
            {
                if (numOfValidSectorsInBank[i] == 0)
                    continue;
                byte counts = 0, countBlank = 0;
                for (var j = 0; j < SECTOR_COUNT_MAX; j++)
                {
                    if (numOfValidWordsInSector[i * SECTOR_COUNT_MAX + j] == 0)
                    {
                        numOfValidWordsInSector[i * SECTOR_COUNT_MAX + j] = 1;
                        countBlank++;
                    }
                    else
                    {
                        ++counts;
                        // Stops after the last used sector, so empty sectors past it keep a count
                        // of 0.
                        if (counts == numOfValidSectorsInBank[i])
                            break;
                    }
                }

                numOfValidSectorsInBank[i] += countBlank;
            }

            lastBankNumber = 0;
            lastSectorNumberOfTheLastBank = 0;
            // Searches downward for the highest bank with sectors: bank 399 with 3 sectors gives
            // lastBankNumber 399 and last sector 2.
            for (var i = START_BANK + BANK_COUNT - 1; i >= START_BANK; --i)
            {
                if (numOfValidSectorsInBank[i] == 0) continue;
                lastBankNumber = (ushort)i;
                lastSectorNumberOfTheLastBank = (byte)(numOfValidSectorsInBank[i] - 1);
                break;
            }
        }
    }
}
