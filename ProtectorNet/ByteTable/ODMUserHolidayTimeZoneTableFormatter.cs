/*
 * Formats an ODM panel's user holiday time-zone table (server type UpdateFlashUserHtzTable, acked
 * with UpdateFlashUserHtzTable_Ack), in the layout of the door holiday time-zone table.
 */
using ProtectorNet.Controllers;
using ProtectorNet.Db;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// Builds the user holiday time-zone table in the single bank StartBank (109, as the ELE8 user
    /// holiday time-zone table), laid out as the door holiday time-zone table; one
    /// packet for each sector that holds data.
    /// </summary>
    public class ODMUserHolidayTimeZoneTableFormatter : OneBankTableFormatter<ODMUserHolidayTimeZoneTable, ODMUserHolidayTimeZoneTableCollection>
    {
        public ODMUserHolidayTimeZoneTableFormatter(uint panelId) : base(panelId)
        {
        }

        public override int StartBank => 109;

        public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, ODMUserHolidayTimeZoneTableCollection data)
        {
            int i;
            int LastIndex = data.Count;
            UInt32 idx = 0;
            UInt32 lastIndex;
            // Sorted by Index, then Hour and Min, so each Index's entries sit together in time
            // order.
            var dataArray = data.AsOrdered().ToArray();
            lastIndex = 0;
            for (i = 0; i < LastIndex; ++i)
            {
                // Each Index owns a 16-byte slot at Index*16, with its entries following one
                // another, three bytes each (hour, minute, mode). Index 0 starts at byte 0 because
                // lastIndex and idx both begin at 0. For example, Index 2 at 08:00 mode 1 then
                // 17:30 mode 0 puts 8,0,1 in bytes 32-34 and 17,30,0 in bytes 35-37.
                if (lastIndex != dataArray[i].Index)
                {
                    lastIndex = (byte)dataArray[i].Index;
                    idx = (UInt32)(dataArray[i].Index * 0x10);
                }
                TableRawByte[idx++] = (byte)dataArray[i].Hour;
                TableRawByte[idx++] = (byte)dataArray[i].Min;
                TableRawByte[idx++] = (byte)dataArray[i].Mode;
            }
            // The result is the number of sectors holding data, which GetTablePackets sends as the
            // third header byte.
            NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);

            NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);
            // With one bank, the last bank is StartBank itself; the last sector is the count less
            // one, or 0 when no sector holds data.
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
            // TransactionId grows with every sector visited, sent or not, so data in sectors 0 and
            // 2 only gives ids 1 and 3.
            UInt32 TransactionId = 1;
            do
            {
                if (lastIndex != null)
                {
                    bank = lastIndex.Item1;
                    sector = lastIndex.Item2;
                }

                // Empty sectors get no packet; only the sector indexes the word counts, as
                // everything sits in one bank.
                if (NumOfValidWordsInSector[sector] != 0)
                {
                    TablePacket p = new TablePacket(PanelId
                        , ServerPacketType.UpdateFlashUserHtzTable
                        , PanelPacketType.UpdateFlashUserHtzTable_Ack
                        , PanelPacketType.UpdateFlashUserHtzTable_Nack
                        , TransactionId);

                    byte[] packet_header = new byte[4] { bank, sector, NumOfValidSectorsInBank, NumOfValidWordsInSector[sector] };
                    p.InitPayloadBuffer(packet_header.Length, NumOfValidWordsInSector[sector] * 2);

                    // Words are two bytes and each sector is a 256-byte block of TableRawByte, so
                    // sector 1 with 10 words sends bytes 256 to 275.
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

                // A next position equal to the current one would loop forever, so it throws
                // instead; the first pass has nothing to compare with.
                if (nextBankAndSector != null && lastIndex != null && nextBankAndSector.Item1 == lastIndex.Item1 && nextBankAndSector.Item2 == lastIndex.Item2)
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");

                lastIndex = nextBankAndSector;
                TransactionId++;
            } while (lastIndex != null);

            return ret;
        }
    }
}
