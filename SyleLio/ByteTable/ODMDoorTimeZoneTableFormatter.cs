/*
 * Lays out a weekly door time-zone table starting at bank 111 and sends it as per-sector
 * TablePackets. Each Index owns seven 256-byte sectors, one per DayOfWeek from Sunday. Each entry
 * adds three bytes (hour, minute and TimeSpanState) to its day's sector. PopulateDataArray sets
 * TableRawByte and the sector counters that GetTablePackets later reads, so the calls must come in
 * that order.
 */
using ProtectorNet.Controllers;
using ProtectorNet.Db;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.ByteTable
{
    public class ODMDoorTimeZoneTableFormatter : OneBankTableFormatter<ODMDoorTimeZoneTable, ODMDoorTimeZoneTableCollection>
    {
        public ODMDoorTimeZoneTableFormatter(uint panelId) : base(panelId)
        {
        }

        public override int StartBank => 111;

        public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, ODMDoorTimeZoneTableCollection data)
        {
            int i;
            int LastIndex = data.Count;
            UInt32 idx = 0;
            UInt32 lastIndex, tmpIndex;
            var dataArray = data.AsOrdered().ToArray();
            // Requires at least one entry. The first block is chosen here because a first entry on
            // Sunday (day 0) matches the initial lastIndex and triggers no jump below.
            idx = (UInt32)(dataArray[0].Index) * (7 * 256);
            lastIndex = 0;
            for (i = 0; i < LastIndex; ++i)
            {
                // Yields the DayOfWeek number, Sunday 0 to Saturday 6, which picks the sector
                // inside the Index block.
                tmpIndex = Convert.ToUInt32(Enum.Parse(typeof(DayOfWeek), dataArray[i].DayOfWeek.ToString()));
                if (tmpIndex != lastIndex || (i > 0 && dataArray[i].Index != dataArray[i - 1].Index))
                {
                    lastIndex = tmpIndex;
                    // Example: Index 2 on Tuesday starts at 2*1792 + 2*256 = 4096. The reset only
                    // happens when the day or Index changes between consecutive entries.
                    idx = (UInt32)(dataArray[i].Index) * (7 * 256) + lastIndex * 256;
                }
                // Consecutive entries for the same day and Index sit three bytes apart. For
                // example, two Monday entries for Index 0 occupy bytes 256-258 and 259-261.
                TableRawByte[idx++] = (byte)(dataArray[i].Hour);
                TableRawByte[idx++] = (byte)(dataArray[i].Min);
                TableRawByte[idx++] = (byte)(dataArray[i].TimeSpanState);
            }
            // MakeBridgeBetweenSectors may revise the sector count that every packet header
            // carries. LastBankNumber is set to StartBank, and the last sector is the count minus
            // one, or 0 when there are no valid sectors.
            NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);

            NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);
            i = StartBank;
            LastSectorNumberOfTheLastBank = 0;
            LastBankNumber = (byte)i;
            if (NumOfValidSectorsInBank != 0)
                LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);
        }

        public override IEnumerable<TablePacket> GetTablePackets()
        {
            byte bank = (byte)StartBank, sector = 0;
            List<TablePacket> ret = new List<TablePacket>();
            Tuple<byte, byte> lastIndex = null;
            UInt32 TransactionId = 1;
            do
            {
                if (lastIndex != null)
                {
                    bank = lastIndex.Item1;
                    sector = lastIndex.Item2;
                }

                // Empty sectors yield no packet but still consume a TransactionId. Each payload is
                // word count * 2 bytes copied from sector * 256, behind a header of bank, sector,
                // valid sector count and word count.
                if (NumOfValidWordsInSector[sector] != 0)
                {
                    TablePacket p = new TablePacket(PanelId
                        , ServerPacketType.UpdateFlashDoorTzTable
                        , (PanelPacketType)0x5C
                        , (PanelPacketType)0x5D
                        , TransactionId);

                    byte[] packet_header = new byte[4] { bank, sector, NumOfValidSectorsInBank, NumOfValidWordsInSector[sector] };
                    p.InitPayloadBuffer(packet_header.Length, NumOfValidWordsInSector[sector] * 2);

                    byte[] data = new byte[NumOfValidWordsInSector[sector] * 2];

                    for (int i = 0; i < data.Length; i++)
                    {
                        data[i] = TableRawByte[(sector << 8) + i];
                    }

                    p.SetPayloadHeader(packet_header);
                    p.SetPayload(data);
                    p.SetPacketIdentifiers(TransactionId, bank, sector);
                    ret.Add(p);
                }

                var nextBankAndSector = GetTheNextBankSector(bank, sector);

                // Stops a next position equal to the current one from repeating forever; iteration
                // ends when GetTheNextBankSector returns null.
                if (nextBankAndSector != null && lastIndex != null && nextBankAndSector.Item1 == lastIndex.Item1 && nextBankAndSector.Item2 == lastIndex.Item2)
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");

                lastIndex = nextBankAndSector;
                TransactionId++;
            } while (lastIndex != null);

            return ret;
        }
    }
}
