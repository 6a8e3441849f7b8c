/*
 * Lays out a panel's holiday entries in bank 112, then cuts the image into upload packets.
 * PopulateDataArray writes each entry to a fixed 8-byte slot chosen by its group and slot numbers
 * and records which sectors hold data. GetTablePackets must run afterwards and sends one packet
 * per sector that has valid words.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtectorNet.Controllers;

namespace ProtectorNet.ByteTable
{
    public class ELE8DeviceHolidayGroupTableFormatter : OneBankTableFormatter<ELE8DeviceHolidayGroupTable, ELE8DeviceHolidayGroupTableCollection>
    {
        public ELE8DeviceHolidayGroupTableFormatter(uint panelId) : base(panelId) { }

        public override int StartBank => 112;

        public override void PopulateDataArray(Guid tenantId, ProtectorNet.Db.Customer customer, TimeZoneInfo siteTimeZone, ELE8DeviceHolidayGroupTableCollection data)
        {
            int dataCount = data.Count;
            uint currentAddress = 0;

            // Sort the collection, just to be safe
            ELE8DeviceHolidayGroupTable[] sortedTable = data.AsOrdered().ToArray();

            // Entries with a group of 8 or more, or a slot of 50 or more, are skipped without any
            // error.
            for (int idx = 0; idx < dataCount; ++idx)
            {
                if (sortedTable[idx].GroupIndex >= 8)
                    continue;

                if (sortedTable[idx].LocalIndex >= 50)
                    continue;

                // Each group takes 50 × 8 = 400 bytes, so group 1, slot 3 starts at 400 + 24 =
                // 424, and the eight groups fill bytes 0 to 3199. Two entries for the same slot
                // overwrite each other; because of the sort, the entry with the latest date is
                // written last and wins.
                currentAddress = (uint)(sortedTable[idx].GroupIndex * 400 + sortedTable[idx].LocalIndex * 0x08);
                // Only the low byte of the year is stored, so 2009 is written as 217.
                TableRawByte[currentAddress++] = (byte)sortedTable[idx].Year;
                TableRawByte[currentAddress++] = (byte)sortedTable[idx].Month;
                TableRawByte[currentAddress++] = (byte)sortedTable[idx].Date;
                // Bytes 3, 5, 6 and 7 of each slot are always zero, and a null TimeZoneIndex is
                // written as 0.
                TableRawByte[currentAddress++] = 0;
                TableRawByte[currentAddress++] =
                    (byte)(sortedTable[idx].TimeZoneIndex.HasValue ? sortedTable[idx].TimeZoneIndex.Value : 0);
                TableRawByte[currentAddress++] = 0;
                TableRawByte[currentAddress++] = 0;
                TableRawByte[currentAddress++] = 0;
            }

            // Sector counts must come from the finished image. With a single bank, the last sector
            // is the count minus one, or 0 when no sector holds data.
            NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);
            NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);

            LastBankNumber = (byte)StartBank;
            LastSectorNumberOfTheLastBank = 0;

            if (NumOfValidSectorsInBank != 0)
                LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);
        }

        /// <summary>
        /// Walks bank 112 from sector 0 and sends one holiday-table packet for each non-empty
        /// sector. The header holds the bank, the sector, the sector count and the word count, and
        /// the payload is read from offset sector × 256. Packet numbers advance for empty sectors
        /// too, and getting the same next position twice throws.
        /// </summary>
        public override IEnumerable<TablePacket> GetTablePackets()
        {
            byte nextBank = (byte)StartBank;        // search starting with Bank 112
            byte nextSector = 0;                    // search starting with bank sector 0
            var packets = new List<TablePacket>();
            Tuple<byte, byte> lastBankSector = null;
            uint numOfPackets = 1;

            do
            {
                if (lastBankSector != null)
                {
                    nextBank = lastBankSector.Item1;
                    nextSector = lastBankSector.Item2;
                }

                if (NumOfValidWordsInSector[nextSector] != 0)
                {
                    var packet = new TablePacket(
                        PanelId,
                        ServerPacketType.UpdateFlashDeviceHgTable,
                        PanelPacketType.UpdateFlashDeviceHgTable_Ack,
                        PanelPacketType.UpdateFlashDeviceHgTable_Nack,
                        numOfPackets
                    );

                    var header = new byte[] {
                        nextBank,
                        nextSector,
                        NumOfValidSectorsInBank,
                        NumOfValidWordsInSector[nextSector]
                    };

                    packet.InitPayloadBuffer(header.Length, NumOfValidWordsInSector[nextSector] * 2);

                    var bytes = new Byte[NumOfValidWordsInSector[nextSector] * 2];

                    for (int i = 0; i < bytes.Length; i++)
                        bytes[i] = TableRawByte[(nextSector << 8) + i];

                    packet.SetPayloadHeader(header);
                    packet.SetPayload(bytes);
                    packet.SetPacketIdentifiers(numOfPackets, nextBank, nextSector);

                    packets.Add(packet);
                }

                var bankSector = GetTheNextBankSector(nextBank, nextSector);

                if (bankSector != null && lastBankSector != null &&
                    bankSector.Item1 == lastBankSector.Item1 && bankSector.Item2 == lastBankSector.Item2)
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");

                lastBankSector = bankSector;
                numOfPackets++;

            } while (lastBankSector != null);

            return packets;
        }
    }
}
