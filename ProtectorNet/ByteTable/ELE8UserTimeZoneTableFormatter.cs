/*
 * Packs time-zone rows into a 64 KB byte image of two flash banks, 106 and 107, each with 128
 * sectors of 256 bytes. It then cuts the image into one packet per sector that holds data.
 * PopulateDataArray must run before GetTablePackets, because it writes the entries and fills the
 * per-bank sector counts and per-sector word counts that GetTablePackets and GetTheNextBankSector
 * read. Bytes never written keep 0xFF, which the counting step treats as empty, and a word is two
 * bytes.
 */
using ProtectorNet.Controllers;
using ProtectorNet.Db;
using ProtectorNet.Utilities;
using System.Numerics;

namespace ProtectorNet.ByteTable
{

        public class ELE8UserTimeZoneTableFormatter : MultiBankTableFormatter<ELE8UserTimeZoneTable, ELE8UserTimeZoneTableCollection>
        {
            /// <summary>
            /// The count arrays index banks by their absolute number. tableRawByte indexes them
            /// relatively, so bank 106 starts at offset 0 and bank 107 at offset 32768.
            /// </summary>
            public const int START_BANK = 106;
            public const int BANK_COUNT = 2;
            private byte lastBankNumber = 0;
            private byte lastSectorNumberOfTheLastBank = 0;

            /// <summary>
            /// Image of both banks, where the byte offset is (bank - START_BANK) * 32768 + sector *
            /// 256 + position.
            /// </summary>
            private readonly byte[] tableRawByte = new byte[0x10000];
            private readonly byte[] numOfValidSectorsInBank = new byte[128];
            /// <summary>
            /// Word count per sector, indexed by bank * 128 + sector, so bank 107, sector 3 is
            /// entry 13699.
            /// </summary>
            private readonly byte[] numOfValidWordsInSector = new byte[128 * 128];


            /// <summary>
            /// Sets every byte of both banks to 0xFF; (i &lt;&lt; 15) + (j &lt;&lt; 8) + k walks
            /// the whole 65536-byte array once.
            /// </summary>
            public ELE8UserTimeZoneTableFormatter(uint panelId) : base(panelId)
            {
                for (int i = 0; i < BANK_COUNT; i++)
                {
                    for (int j = 0; j < 128; j++)
                    {
                        for (int k = 0; k < 256; k++)
                        {
                            tableRawByte[(i << 15) + (j << 8) + k] = 0xFF;
                        }
                    }
                }
                for (int i = 0; i < 128; i++)
                {
                    numOfValidSectorsInBank[i] = 0;
                    for (int j = 0; j < 128; j++)
                    {
                        numOfValidWordsInSector[(i << 7) + j] = 0;
                    }
                }
            }

            public override IEnumerable<TablePacket> GetTablePackets()
            {
                byte index1 = START_BANK, index2 = 0;

                List<TablePacket> packetList = new List<TablePacket>();

                Tuple<byte, byte> next = null;
                // The counter goes up at every visited position, even one that yields no packet,
                // and is passed to the packet as its identifier.
                uint uuidCounter = 1;

                do
                {
                    if (next != null)
                    {
                        index1 = next.Item1;
                        index2 = next.Item2;
                    }

                    if(numOfValidWordsInSector[(index1 << 7) + index2] != 0)
                    {
                        TablePacket packet = new TablePacket((uint)PanelId, ServerPacketType.UpdateFlashUserTzTable, PanelPacketType.UpdateFlashUserTzTable_Ack, PanelPacketType.UpdateFlashUserTzTable_Nack, uuidCounter);
                        // The payload header holds the bank, the sector, the bank's sector count
                        // and this sector's word count. The body is word count * 2 bytes copied
                        // from the start of the sector, so 3 words send bytes 0 to 5.
                        var indState = new byte[] {
                            index1,
                            index2,
                            numOfValidSectorsInBank[index1],
                            numOfValidWordsInSector[(index1 << 7) + index2],
                        };

                        packet.InitPayloadBuffer(indState.Length, numOfValidWordsInSector[(index1 << 7) + index2] * 2);
                        byte[] dataRec = new byte[numOfValidWordsInSector[(index1 << 7) + index2] * 2];

                        for (int i = 0; i < dataRec.Length; i++)
                        {
                            dataRec[i] = tableRawByte[((index1 - START_BANK) << 15) + (index2 << 8) + i];
                        }

                        packet.SetPayloadHeader(indState);
                        packet.SetPayload(dataRec);
                        packet.SetPacketIdentifiers(uuidCounter, index1, index2);

                        packetList.Add(packet);
                    }

                    var tempNext = GetTheNextBankSector(index1, index2);

                // Throws if the walk would revisit the position it just handled, which would
                // otherwise repeat forever.
                if (tempNext != null && next != null && tempNext.Item1 == next.Item1 && tempNext.Item2 == next.Item2)
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");

                next = tempNext;
                    uuidCounter++;
                }
                while (next != null);

                return packetList;
            }

            /// <summary>
            /// Returns the position after (bank, sector), or null when none remains. Within a bank
            /// it steps to the next sector if the bank counts more; otherwise it moves to sector 0
            /// of the next bank that has any sectors. From (106, 3) in a bank counting 4 sectors,
            /// the answer is (107, 0) if bank 107 has sectors, else null.
            /// </summary>
            public Tuple<byte, byte> GetTheNextBankSector(byte bank, byte sector)
            {
                if (bank >= (START_BANK + BANK_COUNT))
                    return null;

                if (numOfValidSectorsInBank[bank] > sector + 1)
                {
                    sector++;

                    // If the stepped-to sector has no words, control falls through to the next
                    // bank.
                    if (numOfValidWordsInSector[(bank << 7) + sector] != 0)
                        return new Tuple<byte, byte>(bank, sector);
                }

                bank++;
                sector = 0;

                if (bank >= (START_BANK + BANK_COUNT))
                    return null;

                for (; bank < (START_BANK + BANK_COUNT); bank++)
                {
                    if (numOfValidSectorsInBank[bank] != 0)
                        return new Tuple<byte, byte>(bank, sector);
                }

                return null;
            }
            /// <summary>
            /// Expects a non-empty collection, since it reads dataList[0]. Each index owns 7 * 32 =
            /// 224 bytes, one 32-byte slot per day.
            /// </summary>
            public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, ELE8UserTimeZoneTableCollection data)
            {
                int i, j, k;
                int length = data.Count;
                uint idx = 0;

                var dataList = data.AsOrdered().ToArray();
                var startIndex = dataList[0].Index;

            idx = (uint)(startIndex * 7 * 32);

            uint dayOfWeek = (uint)DayOfWeek.Sunday, currentDow;
                for (i = 0; i < length; i++)
                {
                        // Round-trips the stored int through DayOfWeek to get the day as a number,
                        // from Sunday 0 to Saturday 6.
                        currentDow = Convert.ToUInt32(Enum.Parse(typeof(DayOfWeek), ((DayOfWeek)dataList[i].DayOfWeek).ToString()));
                if (currentDow != dayOfWeek || (i > 0 && dataList[i].Index != dataList[i - 1].Index))
                        {
                            dayOfWeek = currentDow;
                            // Index 2, Tuesday (2) gives 2 * 224 + 2 * 32 = 512.
                            idx = (uint)((dataList[i].Index * 7 * 32) + (dayOfWeek << 5));
                        }

                // Each entry takes three bytes: hour, minute, mode. The offset jumps to a new slot
                // only when the day or Index changes.
                tableRawByte[idx++] = (byte)dataList[i].Hour;
                tableRawByte[idx++] = (byte)dataList[i].Min;
                tableRawByte[idx++] = (byte)dataList[i].Mode;
                }

                for (i = START_BANK; i < (START_BANK + BANK_COUNT); i++)
                {
                    byte validCounterInBank = 0;
                    for (j = 0; j < 128; j++)
                    {
                        // Scans down from byte 255 for the last byte that is not 0xFF. Byte 0 is
                        // not examined, so when bytes 1 to 255 are all 0xFF the sector's count is
                        // left unchanged.
                        for (k = 255; k > 0; k--)
                        {
                            if (tableRawByte[((i - START_BANK) << 15) + (j << 8) + k] != 0xFF)
                            {
                                break;
                            }
                        }

                        // The word count covers bytes 0 to k, so a last used byte of 5 gives 5 / 2
                        // + 1 = 3 words.
                        if (k != 0)
                            numOfValidWordsInSector[(i << 7) + j] = (byte)((k / 2) + 1);

                        if (numOfValidWordsInSector[(i << 7) + j] != 0)
                            validCounterInBank++;
                    }
                    numOfValidSectorsInBank[i] = validCounterInBank;
                }



                // Each empty sector before a bank's last used one gets a count of 1 word, which
                // sends two bytes of 0xFF, and the bank count grows by the number filled. If data
                // sits only in sectors 0 and 3, sectors 1 and 2 get one word each and the bank
                // counts 4.
                for (i = START_BANK; i < (START_BANK + BANK_COUNT); i++)
                {
                    if (numOfValidSectorsInBank[i] == 0)
                        continue;

                    byte validCounter = 0;
                    byte Add = 0;

                    for (j = 0; j < 128; j++)
                    {
                        if (numOfValidWordsInSector[(i << 7) + j] != 0)
                        {
                            validCounter++;
                            if (validCounter == numOfValidSectorsInBank[i])
                            {
                                break;
                            }
                        }
                        else
                        {
                            numOfValidWordsInSector[(i << 7) + j] = 1;
                            Add++;
                        }
                    }

                    numOfValidSectorsInBank[i] += Add;
                }

                // Records the highest bank that holds sectors and the index of its last sector;
                // both stay 0 when no bank has any.
                lastBankNumber = 0;
                lastSectorNumberOfTheLastBank = 0;
                for (i = START_BANK + BANK_COUNT - 1; i >= START_BANK; i--)
                {
                    if (numOfValidSectorsInBank[i] != 0)
                    {
                        lastBankNumber = (byte)i;
                        lastSectorNumberOfTheLastBank = (byte)(numOfValidSectorsInBank[i] - 1);
                        break;
                    }
                }
            }
        }
}
