/*
 * Lays out holiday time-zone entries in one bank starting at bank 0x6D. Each Index gets its own
 * 16-byte slot, filled with consecutive 3-byte hour, minute and mode records in the order
 * AsOrdered returns. PopulateDataArray fills the inherited TableRawByte, derives the sector and
 * word counts through the base helpers, and records the last bank and sector. GetTablePackets must
 * run after it, and it turns every sector with a nonzero word count into one
 * LoadHolidayTimeZoneTablePacket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers;
using ProtectorNet.Db;

namespace ProtectorNet.ByteTable
{
    public class ELE8UserHolidayTimeZoneTableFormatter : OneBankTableFormatter<ELE8UserHolidayTimeZoneTable, ELE8UserHolidayTimeZoneTableCollection>
    {
        public ELE8UserHolidayTimeZoneTableFormatter(UInt32 panelId) : base(panelId)
        {

        }

        public override int StartBank => 0x6D;

        public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, ELE8UserHolidayTimeZoneTableCollection data)
        {
            Int32 x;
            int count = data.Count;

            UInt32 i = 0;
            UInt32 lastIndex = 0;

            var orderedUserHolidayTimeZones = data.AsOrdered().ToArray();

            for (lastIndex = 0, x = 0; x < count; x++)
            {
                // Every Index owns a 16-byte slot, so entries with Index 2 start at byte 32 and
                // then go on to 35, 38 and so on. Entries with the same Index stay contiguous
                // because AsOrdered sorts by Index first. lastIndex starts at 0, so Index 0
                // entries need no jump and begin at byte 0.
                if (lastIndex != orderedUserHolidayTimeZones[x].Index)
                {
                    lastIndex = (byte)orderedUserHolidayTimeZones[x].Index;
                    i = (UInt32)(orderedUserHolidayTimeZones[x].Index * 16);
                }

                TableRawByte[i++] = (byte)orderedUserHolidayTimeZones[x].Hour;
                TableRawByte[i++] = (byte)orderedUserHolidayTimeZones[x].Min;
                TableRawByte[i++] = (byte)orderedUserHolidayTimeZones[x].Mode;
            }

            NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);
            // The sector count from the first helper is passed into the second, so these two calls
            // must stay in this order.
            NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);

            // With a single bank, the last bank is always StartBank. The last sector is the count
            // minus one, or 0 when no sector holds data.
            LastBankNumber = (byte)StartBank;
            LastSectorNumberOfTheLastBank = 0;
            if (NumOfValidSectorsInBank != 0)
                LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);

            StringBuilder sb = new StringBuilder();
            for (int j = 0; j < TableRawByte.Length; j++)
            {
                sb.Append(TableRawByte[j]);
                sb.Append(" ");
                if (j > 0 && (j + 1) % 16 == 0)
                    sb.Append(Environment.NewLine);
            }
        }

        public override IEnumerable<TablePacket> GetTablePackets()
        {
            var currentBank = (byte)StartBank;
            byte currentSector = 0x00;
            List<TablePacket> tablePackets = new List<TablePacket>();

            Tuple<byte, byte> lastBankAndSectorCalculated = null;

            // IDs start at 1 and grow once per visited position, including positions skipped for
            // having no words, so the IDs can have gaps.
            var sequenceID = UInt32.MinValue + 1;

            do
            {
                if (lastBankAndSectorCalculated != null)
                {
                    currentBank = lastBankAndSectorCalculated.Item1;
                    currentSector = lastBankAndSectorCalculated.Item2;
                }

                if (NumOfValidWordsInSector[currentSector] != 0)
                {
                    var packet = new TablePacket(this.PanelId, ServerPacketType.UpdateFlashUserHtzTable, PanelPacketType.UpdateFlashUserHtzTable_Ack, PanelPacketType.UpdateFlashUserHtzTable_Nack, sequenceID);

                    // The header holds the bank, the sector, the bank's valid sector count and the
                    // sector's word count. The payload is that many 16-bit words, so it is twice
                    // as many bytes.
                    byte[] metaData = { currentBank, currentSector, NumOfValidSectorsInBank, NumOfValidWordsInSector[currentSector] };

                    packet.InitPayloadBuffer(metaData.Length, NumOfValidWordsInSector[currentSector] * 2);

                    byte[] senddatabuf = new byte[NumOfValidWordsInSector[currentSector] * 2];

                    for (int intCount = 0; intCount < senddatabuf.Length; intCount++)
                        senddatabuf[intCount] = TableRawByte[(currentSector << 8) + intCount];

                    packet.SetPayloadHeader(metaData);
                    packet.SetPayload(senddatabuf);
                    packet.SetPacketIdentifiers(sequenceID, currentBank, currentSector);

                    tablePackets.Add(packet);
                }

                var nextOne = GetTheNextBankSector(currentBank, currentSector);

                // Stops the walk if it hands back the position just visited; without this the loop
                // would never end.
                if (nextOne != null && lastBankAndSectorCalculated != null && nextOne.Item1 == lastBankAndSectorCalculated.Item1 && nextOne.Item2 == lastBankAndSectorCalculated.Item2)
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");

                lastBankAndSectorCalculated = nextOne;
                sequenceID++;
            } while (lastBankAndSectorCalculated != null);

            return tablePackets;
        }

    }
}
