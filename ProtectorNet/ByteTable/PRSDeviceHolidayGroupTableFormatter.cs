/*
 * Lays holiday-group rows out as fixed-size byte records in one flash bank, then splits the filled
 * bytes into panel update packets. PopulateDataArray must run before GetTablePackets, because it
 * fills TableRawByte and the per-sector word counts that the packet loop reads. Rows are split by
 * HolidayGroupType into four regions, grouped by GroupIndex and then by LocalIndex, and each local
 * entry becomes four bytes. GetTablePackets then walks sectors from sector 0 of StartBank and
 * emits one packet for each sector that holds data.
 */
using ProtectorNet.ByteTools;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ProtectorNet.ByteTable
{
    public class PRSDeviceHolidayGroupTableFormatter : PRSOneBankTableFormatter<IPRSDeviceHolidayGroupTable, PRSDeviceHolidayGroupTableCollection>
    {
        public PRSDeviceHolidayGroupTableFormatter(uint panelId) : base(panelId)
        {
        }

        /// <summary>
        /// Bank where the packet walk starts and that LastBankNumber is set to. 404 is 0x0194, so a
        /// packet for this bank begins with header bytes 0x94, 0x01.
        /// </summary>
        public override int StartBank => 404;

        public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, PRSDeviceHolidayGroupTableCollection data)
        {
            var oData = data.AsOrdered().ToArray();

            // A row whose type is not exactly one of the four strings is never written. Sorting by
            // Year, Month and Date inside each LocalIndex decides which row survives, because only
            // the first row of a LocalIndex group is written.
            var doorhgs = data.Where(a => a.HolidayGroupType == "Door").OrderBy(a => a.GroupIndex).ThenBy(a => a.LocalIndex).ThenBy(a => a.Year).ThenBy(a => a.Month).ThenBy(a => a.Date);
            var inputhgs = data.Where(a => a.HolidayGroupType == "Input").OrderBy(a => a.GroupIndex).ThenBy(a => a.LocalIndex).ThenBy(a => a.Year).ThenBy(a => a.Month).ThenBy(a => a.Date);
            var outputhgs = data.Where(a => a.HolidayGroupType == "Output").OrderBy(a => a.GroupIndex).ThenBy(a => a.LocalIndex).ThenBy(a => a.Year).ThenBy(a => a.Month).ThenBy(a => a.Date);
            var floorhgs = data.Where(a => a.HolidayGroupType == "Floor").OrderBy(a => a.GroupIndex).ThenBy(a => a.LocalIndex).ThenBy(a => a.Year).ThenBy(a => a.Month).ThenBy(a => a.Date);

            using (MemoryStream ms = new(TableRawByte))
            {
                ByteWriter.WriteTo(ms, true, (writer) =>
                {
                    // Door groups start at byte 0. The four regions are 0x640 (1600) bytes apart,
                    // which is eight 200-byte group slots each. They are laid out in the order
                    // Door, Floor, Output, Input, not the order the queries above are built.
                    writer.MoveToPos(0);
                    // Each GroupIndex gets a 200-byte partition, which is fifty 4-byte local
                    // entries. Partitions whose index is above 8 are not written.
                    writer.PartitionBy(doorhgs.GroupBy(a => a.GroupIndex), 200, (item, index) =>
                    {
                        if(index > 8) return;
                        writer.PartitionBy(item.GroupBy(a => a.LocalIndex), 4, (item2, index2) =>
                        {
                            if(index2 > 50) return;
                            // Only the first row per LocalIndex is written. For example, two rows
                            // with LocalIndex 3, dated 5 March and 1 January of the same year,
                            // write only the 1 January row, because the sort put it first. A
                            // missing TimeZoneIndex becomes 0.
                            var first = item2.FirstOrDefault();
                            writer.WriteByte(first.Year, "Year");
                            writer.WriteByte(first.Month, "Month");
                            writer.WriteByte(first.Date, "Date");
                            writer.WriteByte(first.TimeZoneIndex.HasValue ? first.TimeZoneIndex.Value : 0,"Time Zone Index");
                        }, 0, "Door Holiday Groups");
                    }, 0, "Door Holiday Groups");
                    writer.MoveToPos(0x640);
                    writer.PartitionBy(floorhgs.GroupBy(a => a.GroupIndex), 200, (item, index) =>
                    {
                        if(index > 8) return;
                        writer.PartitionBy(item.GroupBy(a => a.LocalIndex), 4, (item2, index2) =>
                        {
                            if(index2 > 50) return;
                            var first = item2.FirstOrDefault();
                            writer.WriteByte(first.Year, "Year");
                            writer.WriteByte(first.Month, "Month");
                            writer.WriteByte(first.Date, "Date");
                            writer.WriteByte(first.TimeZoneIndex.HasValue ? first.TimeZoneIndex.Value : 0, "Time Zone Index");
                        }, 0, "Floor Holiday Groups");
                    }, 0, "Floor Holiday Groups");
                    writer.MoveToPos(0xC80);
                    writer.PartitionBy(outputhgs.GroupBy(a => a.GroupIndex), 200, (item, index) =>
                    {
                        if(index > 8) return;
                        writer.PartitionBy(item.GroupBy(a => a.LocalIndex), 4, (item2, index2) =>
                        {
                            if(index2 > 50) return;
                            var first = item2.FirstOrDefault();
                            writer.WriteByte(first.Year, "Year");
                            writer.WriteByte(first.Month, "Month");
                            writer.WriteByte(first.Date, "Date");
                            writer.WriteByte(first.TimeZoneIndex.HasValue ? first.TimeZoneIndex.Value : 0, "Time Zone Index");
                        }, 0, "Output Holiday Groups");
                    }, 0, "Output Holiday Groups");
                    writer.MoveToPos(0x12C0);
                    writer.PartitionBy(inputhgs.GroupBy(a => a.GroupIndex), 200, (item, index) =>
                    {
                        if(index > 8) return;
                        writer.PartitionBy(item.GroupBy(a => a.LocalIndex), 4, (item2, index2) =>
                        {
                            if(index2 > 50) return;
                            var first = item2.FirstOrDefault();
                            writer.WriteByte(first.Year, "Year");
                            writer.WriteByte(first.Month, "Month");
                            writer.WriteByte(first.Date, "Date");
                            writer.WriteByte(first.TimeZoneIndex.HasValue ? first.TimeZoneIndex.Value : 0, "Time Zone Index");
                        }, 0, "Input Holiday Groups");
                    }, 0, "Input Holiday Groups");
                }, $"PRS_DeviceHG_{PanelId}");
            }

            // The word counts per sector are derived from the filled bytes. The bridging step
            // returns a new sector count, so it has to run after the counting.
            NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);
            NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);
            // This formatter uses only StartBank. The last sector is the valid sector count minus
            // one, so 3 valid sectors give 2, and it stays 0 when no sector holds data.
            LastBankNumber = (ushort)StartBank;
            LastSectorNumberOfTheLastBank = 0;
            if(NumOfValidSectorsInBank != 0)
                LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);
        }

        public override IEnumerable<TablePacket> GetTablePackets()
        {
            var serverPacketType = (byte)ServerPacketType.UpdateFlashDeviceHgTable;//0x5F
            var panelComPacketType = (byte)PanelPacketType.UpdateFlashDeviceHgTable_Ack;//0x6E
            var panelAckPacketType = (byte)PanelPacketType.UpdateFlashDeviceHgTable_Nack;//0x6F

            // The walk starts at sector 0 of StartBank. After each pass, GetTheNextBankSector
            // picks the next pair, and a null return ends the loop.
            var requestedBank = (ushort)StartBank;
            var requestedSector = (byte)0;
            var result = new List<TablePacket>();
            Tuple<ushort, byte> lastCalculatedBankSector = null;
            // comId rises on every pass, including passes for empty sectors that send nothing. So
            // ids can have gaps: if sector 1 is empty, the packets carry ids 1 and 3.
            uint comId = 1;
            do
            {
                if(lastCalculatedBankSector != null)
                {
                    requestedBank = lastCalculatedBankSector.Item1;
                    requestedSector = lastCalculatedBankSector.Item2;
                }

                if(NumOfValidWordsInSector[requestedSector] != 0)
                {
                    var packet = new TablePacket(PanelId, (ServerPacketType)serverPacketType, (PanelPacketType)panelComPacketType, (PanelPacketType)panelAckPacketType, comId);
                    // The five-byte header holds the bank low byte, the bank high byte, the
                    // sector, the total valid sectors in the bank, and this sector's word count.
                    byte[] pH = new byte[] { (byte)requestedBank, (byte)(requestedBank >> 8), requestedSector, NumOfValidSectorsInBank, NumOfValidWordsInSector[requestedSector] };
                    packet.InitPayloadBuffer(pH.Length, NumOfValidWordsInSector[requestedSector] * 2);
                    byte[] p = new byte[NumOfValidWordsInSector[requestedSector] * 2];
                    // Sectors are 256 bytes apart in TableRawByte, and each word is two bytes. For
                    // example, sector 2 with 10 valid words copies bytes 512 to 531.
                    for(int i = 0; i < p.Length; i++)
                        p[i] = TableRawByte[(requestedSector << 8) + i];
                    packet.SetPayloadHeader(pH);
                    packet.SetPayload(p);
                    packet.SetPacketIdentifiers(comId, requestedBank, requestedSector);
                    result.Add(packet);
                }

                var currentCalculatedBankSector = GetTheNextBankSector(requestedBank, requestedSector);

                // Getting the same bank and sector twice in a row would repeat the walk forever,
                // so the loop throws instead.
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
