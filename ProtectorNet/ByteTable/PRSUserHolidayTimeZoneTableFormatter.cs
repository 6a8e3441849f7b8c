/*
 * Packs user holiday time zone rows into a single flash bank as fixed 16-byte slots, one slot per
 * Index, then cuts the filled sectors into panel update packets. PopulateDataArray fills
 * TableRawByte and the sector counts that GetTablePackets reads, so it has to run first. The
 * packet loop is the same sector walk as in the device holiday group formatter, with a different
 * bank and different packet types.
 */
using ProtectorNet.ByteTools;
using ProtectorNet.Controllers;
using ProtectorNet.Db;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.ByteTable
{
    public class PRSUserHolidayTimeZoneTableFormatter : PRSOneBankTableFormatter<PRSUserHolidayTimeZoneTable, PRSUserHolidayTimeZoneTableCollection>
    {
        public PRSUserHolidayTimeZoneTableFormatter(uint panelId) : base(panelId)
        {
        }

        public override int StartBank => 413;

        public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, PRSUserHolidayTimeZoneTableCollection data)
        {
            // Rows are taken in AsOrdered order. That order decides which five rows of an Index
            // are kept when more are supplied.
            var oData = data.AsOrdered().ToArray();
            int totalEntry = oData.Length;
            UInt32 location = default;
            // counter tracks how many 3-byte entries each of the fifty Index slots already holds.
            UInt32[] counter = new UInt32[50];
            Array.Clear(counter, 0, 50);
            for(int i = 0; i < totalEntry; i++)
            {
                // Index 50 or above is dropped. A sixth or later row for the same Index is dropped
                // too, since five 3-byte entries fill 15 of the slot's 16 bytes.
                if(oData[i].Index >= 50) continue;
                if(counter[oData[i].Index] >= 5) continue;
                // The offset is Index*16 plus counter*3. For example, the third row for Index 2
                // lands at 32 + 6 = 38 and writes bytes 38, 39 and 40.
                location = (UInt32)(oData[i].Index * 16);
                location += (UInt32)(counter[oData[i].Index] * 3);
                // Hour, minute and mode are cast straight to bytes, so any value above 255 keeps
                // only its low eight bits.
                TableRawByte[location++] = (byte)oData[i].Hour;
                TableRawByte[location++] = (byte)oData[i].Min;
                TableRawByte[location++] = (byte)oData[i].Mode;
                counter[oData[i].Index]++;
            }

            // Sector counts are derived from the bytes just written. The last sector is the count
            // minus one, or 0 when nothing was written.
            NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);
            NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);
            LastBankNumber = (ushort)StartBank;
            LastSectorNumberOfTheLastBank = 0;
            if(NumOfValidSectorsInBank != 0)
                LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);
        }

        public override IEnumerable<TablePacket> GetTablePackets()
        {
            var serverPacketType = (byte)ServerPacketType.UpdateFlashUserHtzTable;//0x54
            var panelComPacketType = (byte)PanelPacketType.UpdateFlashUserHtzTable_Ack;//0x58
            var panelAckPacketType = (byte)PanelPacketType.UpdateFlashUserHtzTable_Nack;//0x59

            var requestedBank = (ushort)StartBank;
            var requestedSector = (byte)0;
            var result = new List<TablePacket>();
            Tuple<ushort, byte> lastCalculatedBankSector = null;
            uint comId = 1;
            do
            {
                if(lastCalculatedBankSector != null)
                {
                    requestedBank = lastCalculatedBankSector.Item1;
                    requestedSector = lastCalculatedBankSector.Item2;
                }

                // An empty sector sends nothing, but comId still increments below, so ids can skip
                // numbers.
                if(NumOfValidWordsInSector[requestedSector] != 0)
                {
                    var packet = new TablePacket(PanelId, (ServerPacketType)serverPacketType, (PanelPacketType)panelComPacketType, (PanelPacketType)panelAckPacketType, comId);
                    byte[] pH = new byte[] { (byte)requestedBank, (byte)(requestedBank >> 8), requestedSector, NumOfValidSectorsInBank, NumOfValidWordsInSector[requestedSector] };
                    packet.InitPayloadBuffer(pH.Length, NumOfValidWordsInSector[requestedSector] * 2);
                    byte[] p = new byte[NumOfValidWordsInSector[requestedSector] * 2];
                    for(int i = 0; i < p.Length; i++)
                        p[i] = TableRawByte[(requestedSector << 8) + i];
                    packet.SetPayloadHeader(pH);
                    packet.SetPayload(p);
                    packet.SetPacketIdentifiers(comId, requestedBank, requestedSector);
                    result.Add(packet);
                }

                var currentCalculatedBankSector = GetTheNextBankSector(requestedBank, requestedSector);

                if(currentCalculatedBankSector != null && lastCalculatedBankSector != null)
                    if(currentCalculatedBankSector.Item1 == lastCalculatedBankSector.Item1 && currentCalculatedBankSector.Item2 == lastCalculatedBankSector.Item2)
                        throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");

                lastCalculatedBankSector = currentCalculatedBankSector;

                comId++;
            }
            while(lastCalculatedBankSector != null);

            return result;
        }
    }
}
