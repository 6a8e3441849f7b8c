/*
 * Builds a user time zone table image for one panel and splits it into upload packets.
 * PopulateDataArray writes each entry's hour, minute and mode into a byte image covering banks 106
 * and 107. It then counts the used two-byte words in each 256-byte sector and the sectors in each
 * bank, padding gaps between used sectors. GetTablePackets walks bank and sector pairs through
 * GetTheNextBankSector and makes one packet for each sector that has words. The image and counters
 * are instance state, so PopulateDataArray must run first; with the counters still zero,
 * GetTablePackets returns an empty list.
 */
using ProtectorNet.ByteTools;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.ByteTable
{
    public class ODMUserTimeZoneTableFormatter : MultiBankTableFormatter<ODMUserTimeZoneTable, ODMUserTimeZoneTableCollection>
    {
        public const int START_BANK = 106;
        public const int BANK_COUNT = 2;

        /// <summary>
        /// Set at the end of PopulateDataArray to the highest bank holding data and the index of
        /// its last sector, or to 0 and 0 when no bank has data.
        /// </summary>
        private byte lastSectorNumberOfTheLastBank;
        private byte lastBankNumber;
        /// <summary>
        /// The image is indexed relative to START_BANK: (bank - 106) * 32768 + sector * 256 + byte.
        /// Two banks of 128 sectors of 256 bytes give 65536 bytes.
        /// </summary>
        private readonly byte[] tableRawByte = new byte[BANK_COUNT * 128 * 256];
        /// <summary>
        /// Unlike tableRawByte, these counters use the absolute bank number, 106 or 107, and the
        /// word counts use bank * 128 + sector.
        /// </summary>
        private readonly byte[] numOfValidSectorsInBank = new byte[128];
        private readonly byte[] numOfValidWordsInSector = new byte[128 * 128];

        public ODMUserTimeZoneTableFormatter(uint panelId) : base(panelId)
        {
            // 0xff marks an unused byte, and the sector scan in PopulateDataArray counts only
            // bytes that differ from it.
            for (var bank = 0; bank < BANK_COUNT; bank++)
            {
                for (var sector = 0; sector < 128; sector++)
                {
                    for (var word = 0; word < 256; word++)
                    {
                        tableRawByte[bank * 128 * 256 + sector * 256 + word] = 0xff;
                    }
                }
            }
            for (var bankIdx = 0; bankIdx < 128; bankIdx++)
            {
                numOfValidSectorsInBank[bankIdx] = 0;

                for (var sectorIdx = 0; sectorIdx < 128; sectorIdx++)
                {
                    numOfValidWordsInSector[bankIdx * 128 + sectorIdx] = 0;
                }
            }
        }

        public override IEnumerable<ProtectorNet.Controllers.TablePacket> GetTablePackets()
        {
            // The walk starts at bank 106, sector 0. That first pair is checked directly, and each
            // later pair comes from GetTheNextBankSector.
            byte bank = START_BANK, sector = 0;
            List<ProtectorNet.Controllers.TablePacket> tablePackets = new List<ProtectorNet.Controllers.TablePacket>();
            Tuple<byte, byte> nextSector = null;
            UInt32 blockId = 1;

            do
            {
                if (nextSector != null)
                {
                    bank = nextSector.Item1;
                    sector = nextSector.Item2;
                }

                if (numOfValidWordsInSector[bank * 128 + sector] > 0)
                {
                    var tablePacket = new ProtectorNet.Controllers.TablePacket(
                        panelId: PanelId,
                        packetType: ProtectorNet.Controllers.ServerPacketType.UpdateFlashUserTzTable,
                        successfullResponse: ProtectorNet.PanelPacketType.UpdateFlashUserTzTable_Ack,
                        failedResponse: ProtectorNet.PanelPacketType.UpdateFlashUserTzTable_Nack,
                        packetNumber: blockId
                        );
                    // The header holds the bank, the sector, the bank's sector count including
                    // padding, and the sector's word count. The payload is twice the word count in
                    // bytes, so 3 words send 6 bytes.
                    var payloadHeader = new byte[] { bank, sector, numOfValidSectorsInBank[bank], numOfValidWordsInSector[bank * 128 + sector] };
                    tablePacket.InitPayloadBuffer(payloadHeader.Length, numOfValidWordsInSector[bank * 128 + sector] * 2);

                    var payload = new byte[numOfValidWordsInSector[bank * 128 + sector] * 2];
                    for (int i = 0; i < payload.Length; i++)
                    {
                        payload[i] = tableRawByte[((bank-START_BANK) * 128 * 256 + sector * 256) + i];
                    }

                    tablePacket.SetPayloadHeader(payloadHeader);
                    tablePacket.SetPayload(payload);
                    tablePacket.SetPacketIdentifiers(blockId, bank, sector);

                    tablePackets.Add(tablePacket);
                }

                // The exception stops a walk that would repeat the same pair forever. blockId
                // grows on every pass, so if the starting pair has no words, packet numbering
                // begins at 2.
                var ns = GetTheNextBankSector(bank, sector);
                if (ns != null)
                {
                    if (nextSector != null)
                    {
                        if ((ns.Item1 == nextSector.Item1) && (ns.Item2 == nextSector.Item2))
                            throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");
                    }
                }
                nextSector = ns;

                blockId++;

            } while (nextSector != null);

            return tablePackets;
        }

        /// <summary>
        /// Returns the next sector in the same bank when it lies within that bank's sector count
        /// and has words. Otherwise it returns sector 0 of the next bank that has any sectors, or
        /// null once past bank 107. For example, with 4 sectors in bank 106, sector 2 gives (106,
        /// 3), and sector 3 moves on to (107, 0) if bank 107 has sectors.
        /// </summary>
        public Tuple<byte, byte> GetTheNextBankSector(byte bank, byte sector)
        {
            if (bank >= START_BANK + BANK_COUNT)
                return null;

            if (numOfValidSectorsInBank[bank] > sector + 1)
            {
                sector++;
                if (numOfValidWordsInSector[bank * 128 + sector] != 0)
                {
                    return new Tuple<byte, byte>(bank, sector);
                }
            }

            bank++;
            sector = 0;
            if (bank >= START_BANK + BANK_COUNT)
                return null;
            for (; bank < START_BANK + BANK_COUNT; bank++)
            {
                if (numOfValidSectorsInBank[bank] != 0)
                {
                    return new Tuple<byte, byte>(bank, sector);
                }
            }
            return null;
        }

        public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, ODMUserTimeZoneTableCollection data)
        {
            int i, j;
            int n = data.Count;
            UInt32 biPresent = 0;

            // At least one entry is required, because parsedData[0] is read before the loop. The
            // writes assume entries with the same Index and day arrive together; a day that
            // appears again later restarts at the beginning of its slot and overwrites what was
            // there.
            var parsedData = data.AsOrdered().ToArray();
            // Starting at the first entry's Sunday slot is what places a first entry that is a
            // Sunday, because day_index begins at 0 and the jump below would not fire for it.
            biPresent = (UInt32)(parsedData[0].Index * 32 * 7);

            UInt32 bi;
            UInt32 day_index = 0;
            for (i = 0; i < n; i++)
            {
                // Enum.Parse of the numeric string gives the DayOfWeek with that number, so bi
                // equals the stored day, from 0 for Sunday to 6 for Saturday.
                bi = Convert.ToUInt32(Enum.Parse(typeof(System.DayOfWeek), parsedData[i].DayOfWeek.ToString()));
                // Each time the day or Index changes, the write position jumps to that day's 32-byte slot.
                // Entries for the same day follow each other in 3-byte triples, hour, minute and
                // mode, so up to 10 fit in a slot.
                if (bi != day_index || (i > 0 && parsedData[i].Index != parsedData[i - 1].Index))
                {
                    day_index = bi;
                    // Each Index owns 7 × 32 = 224 bytes. For example, Index 2 and day 3 start at
                    // 2 × 224 + 3 × 32 = 544, which is bank 106, sector 2, byte 32.
                    biPresent = (UInt32)(parsedData[i].Index * 32 * 7);
                    biPresent += day_index * 32;
                }
                tableRawByte[biPresent++] = (byte)parsedData[i].Hour;
                tableRawByte[biPresent++] = (byte)parsedData[i].Min;
                tableRawByte[biPresent++] = (byte)parsedData[i].Mode;

            }

            /* Calculate the number of valid sector per bank.*/
            for (i = START_BANK; i < START_BANK + BANK_COUNT; i++)
            {
                byte numSectors = 0;
                for (j = 0; j < 128; j++)
                {
                    int k;
                    // Each sector is scanned from its end for the last byte that is not 0xff, and
                    // 0x8000 is the size of one bank. The word count is k/2 + 1, so a last used
                    // byte at offset 5 gives 3 words, which is 6 bytes.
                    for (k = 0x100 - 1; k > 0; k--)
                    {
                        if (tableRawByte[((i-START_BANK) * 0x8000 + j * 0x100) + k] != 0xff)
                        {
                            break;
                        }
                    }
                    if (k > 0)
                    {
                        numOfValidWordsInSector[(i * 128) + j] = (byte)(k/2 + 1);
                    }

                    if (numOfValidWordsInSector[(i * 128) + j] > 0)
                    {
                        numSectors++;
                    }
                }
                numOfValidSectorsInBank[i] = numSectors;
            }

            /* Calculate the number of sectors that the data will be saved.*/
            for (i = START_BANK; i < START_BANK + BANK_COUNT; i++)
            {
                // Empty sectors before a bank's last used sector each get one word, so the sectors
                // from 0 up to that last one are contiguous. For example, data in sectors 0 and 3
                // marks sectors 1 and 2, and the bank count becomes 2 + 2 = 4.
                if (numOfValidSectorsInBank[i] > 0)
                {
                    byte numSectors = 0;
                    byte numEmptySectors = 0;
                    for (j = 0; j < 128; j++)
                    {
                        if (numOfValidWordsInSector[(i * 128) + j] > 0)
                        {
                            numSectors++;
                            if (numSectors == numOfValidSectorsInBank[i])
                            {
                                break;
                            }
                        }
                        else
                        {
                            // A padded sector sends one word, which is the two 0xff bytes at the
                            // start of that sector.
                            numOfValidWordsInSector[(i * 128) + j] = 1;
                            numEmptySectors++;
                        }
                    }
                    numOfValidSectorsInBank[i] += numEmptySectors;
                }
            }

            lastBankNumber = 0;
            lastSectorNumberOfTheLastBank = 0;
            // Scanning from bank 107 downward makes the first bank found with sectors the highest
            // one.
            for (i = START_BANK + BANK_COUNT - 1; i >= START_BANK; i--)
            {
                if (numOfValidSectorsInBank[i] > 0)
                {
                    lastBankNumber = (byte)i;
                    lastSectorNumberOfTheLastBank = (byte)(numOfValidSectorsInBank[i] - 1);
                    break;
                }
            }
        }
    }

}
