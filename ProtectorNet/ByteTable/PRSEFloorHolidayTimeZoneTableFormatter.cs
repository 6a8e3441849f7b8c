/*
 * Packs a panel's holiday floor time-zone rows into a single-bank raw byte table that starts at
 * bank 415. It then splits that table into one upload packet per sector that holds data.
 * PopulateDataArray must run first, because it fills TableRawByte, the per-sector word counts, the
 * sector count and the last bank/sector fields that GetTablePackets reads. Rows go into 32-byte
 * slots, one per time-zone index, and each slot holds up to five 3-byte Hour/Min/Mode entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.ByteTable
{
    public class PRSEFloorHolidayTimeZoneTableFormatter : PRSOneBankTableFormatter<PRSEFloorHolidayTimeZoneTable, PRSEFloorHolidayTimeZoneTableCollection>
    {
        public PRSEFloorHolidayTimeZoneTableFormatter(uint panelId) : base(panelId)
        {
            
        }
        public override int StartBank => 415;

        public override void PopulateDataArray(Guid tenantId, Db.Customer customer, TimeZoneInfo siteTimeZone, PRSEFloorHolidayTimeZoneTableCollection data)
        {
            //ALARM_CONTROLLER_PBX_LIST_HOLIDAY_TIMEZONES                    415
            uint totaldataused = 0;
            int i;
            int j = data.Count;

            // Because rows are ordered by Index, Hour and Min, an index with more than five
            // entries keeps its five earliest times.
            var timezoneData = data.AsOrdered().ToArray();
            // counter tracks how many entries each of the 16 index slots has received so far.
            uint[] counter = new uint[16];
            Array.Clear(counter, 0, 16);
            j = timezoneData.Length;
            for (i = 0; i < j; i++)
            {
                if (timezoneData[i].Index >= 16) continue;

                if (counter[timezoneData[i].Index] >= 5) continue;

                // The offset is Index*32 + count*3. For example, the third entry (counter 2) of
                // Index 2 lands at 64+6 = 70 and fills bytes 70–72.
                totaldataused = (uint)timezoneData[i].Index * 32;
                totaldataused += counter[timezoneData[i].Index] * 3;
                TableRawByte[totaldataused++] = (byte)timezoneData[i].Hour;
                TableRawByte[totaldataused++] = (byte)timezoneData[i].Min;
                TableRawByte[totaldataused++] = (byte)timezoneData[i].Mode;

                counter[timezoneData[i].Index]++;

            }
            // The sector count is first derived from the word counts, then replaced by the result
            // of MakeBridgeBetweenSectors.
            NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);
            NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);

            LastBankNumber = (ushort)StartBank;
            LastSectorNumberOfTheLastBank = 0;
            // With no valid sectors, the last sector stays 0 instead of underflowing.
            if (NumOfValidSectorsInBank != 0)
                LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);
        }



        public override IEnumerable<ProtectorNet.Controllers.TablePacket> GetTablePackets()
        {
            ushort startingBank = (ushort)this.StartBank;
            byte startingSector = 0;
            var tablePackets = new List<ProtectorNet.Controllers.TablePacket>();
            Tuple<ushort, byte> sequenceInfo = null;

            uint tablePacketNumber = 1;

            do
            {
                if (sequenceInfo != null)
                {
                    startingBank = sequenceInfo.Item1;
                    startingSector = sequenceInfo.Item2;
                }



                // A sector with no words produces no packet, but the packet number still advances,
                // so the numbering can skip values.
                if (NumOfValidWordsInSector[startingSector] != 0)
                {
                    var packet = new ProtectorNet.Controllers.TablePacket(this.PanelId, ServerPacketType.UpdateFlashFloorHtzTable, PanelPacketType.UpdateFlashFloorHtzTable_Ack, PanelPacketType.UpdateFlashFloorHtzTable_Nack, tablePacketNumber);
                    // Header bytes are the bank number low byte then high byte, the sector, the
                    // total valid sectors, and this sector's word count.
                    var packetHeader = new byte[]
                    {
                        (byte)startingBank,
                        (byte)(startingBank >> 8),
                        startingSector,
                        NumOfValidSectorsInBank,
                        NumOfValidWordsInSector[startingSector]
                    };

                    packet.InitPayloadBuffer(packetHeader.Length, NumOfValidWordsInSector[startingSector] * 2);

                    var packetPayload = new byte[NumOfValidWordsInSector[startingSector] * 2];
                    // Each sector spans 256 bytes of TableRawByte. For example, sector 1 with 10
                    // words copies 20 bytes starting at offset 256.
                    for (var i = 0; i < packetPayload.Length; i++)
                        packetPayload[i] = TableRawByte[(startingSector << 8) + i];

                    packet.SetPayloadHeader(packetHeader);
                    packet.SetPayload(packetPayload);
                    packet.SetPacketIdentifiers(tablePacketNumber, startingBank, startingSector);
                    tablePackets.Add(packet);
                }
                var sectorInfo = this.GetTheNextBankSector(startingBank, startingSector);

                // If the next position equals the current one, the walk would never end, so the
                // method throws instead.
                if (sectorInfo != null && sequenceInfo != null)
                    if (sectorInfo.Item1 == sequenceInfo.Item1 && sectorInfo.Item2 == sequenceInfo.Item2)
                        throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");
                sequenceInfo = sectorInfo;
                tablePacketNumber++;
            } while (sequenceInfo != null);


            return tablePackets;
        }

    }
}
