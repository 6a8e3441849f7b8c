/*
 * Encodes input time-zone rows into one flash bank starting at 420 and splits that bank into
 * per-sector upload packets. PopulateDataArray must run first: it fills TableRawByte, the
 * per-sector word counts and the sector count that GetTablePackets then reads. Rows are written
 * grouped by their Index, each group as seven day slots of three-byte spans.
 */
using ProtectorNet.ByteTools;
using System;
using System.Buffers;
using System.Buffers.Binary;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ProtectorNet.Controllers;

namespace ProtectorNet.ByteTable;

public class PRSInputTimeZoneTableFormatter : PRSOneBankTableFormatter<PRSInputTimeZoneTable, PRSInputTimeZoneTableCollection>
{
    public PRSInputTimeZoneTableFormatter(uint panelId)
        : base(panelId)
    {
    }

    public override int StartBank => 420;

    public override void PopulateDataArray(Guid tenantId, ProtectorNet.Db.Customer customer, TimeZoneInfo siteTimeZone, PRSInputTimeZoneTableCollection data)
    {
        // Sorting by time zone, day, hour and minute fixes the byte order, and GroupBy below keeps
        // groups in the order their first row appears here.
        PRSInputTimeZoneTable[] orderedData = data.AsOrdered().ToArray();
        
        using var memoryStream = new MemoryStream(this.TableRawByte);
        ByteWriter.WriteTo(memoryStream, true, (ByteWriter writer) =>
        {
            writer.MoveToPos(0);

            // Each Index group gets 112 bytes, which equals the 16 per day times the 7 days below.
            writer.PartitionBy(
                orderedData.GroupBy(a => a.Index),
                112,
                (IGrouping<int, PRSInputTimeZoneTable> tzItems, int outerIndex) =>
                {
                    // Days 0 to 6 each yield their rows, possibly none, so every day keeps its
                    // slot; the five-span limit checked by the collection's Validate uses 15 of
                    // the 16 bytes.
                    writer.PartitionBy(
                        Enumerable.Range(0, 7).Select(day => tzItems.Where(a => a.DayOfWeek == day)),
                        16,
                        (IEnumerable<PRSInputTimeZoneTable> dailyItems, int index) =>
                        {
                            foreach (var item in dailyItems)
                            {
                                writer.WriteByte(item.Hour);
                                writer.WriteByte(item.Min);
                                writer.WriteByte(item.TimeSpanState);
                            }
                        });
                });
        }, $"PRS_InputTZ_{PanelId}");
         

        // The sector count comes from the per-sector word counts, and the bridging step may then
        // revise it.
        base.NumOfValidSectorsInBank = base.CountValidWordsInSector(base.TableRawByte, base.NumOfValidWordsInSector);
        base.NumOfValidSectorsInBank = base.MakeBridgeBetweenSectors(base.TableRawByte, base.NumOfValidWordsInSector, base.NumOfValidSectorsInBank);

        base.LastBankNumber = (ushort)this.StartBank;
        base.LastSectorNumberOfTheLastBank = 0;
        // With no valid sectors the last sector stays 0 instead of wrapping to 255.
        if (this.NumOfValidSectorsInBank != 0) base.LastSectorNumberOfTheLastBank = (byte)((uint)this.NumOfValidSectorsInBank - 1);
    }

    public override IEnumerable<TablePacket> GetTablePackets()
    {
        ushort nextBank = (ushort)StartBank;
        byte nextSector = 0;
        List<TablePacket> list = new List<TablePacket>();

        Tuple<ushort, byte>? currentBankSector = null;
        uint requestId = 1;
        do
        {
            if (currentBankSector != null)
            {
                nextBank = currentBankSector.Item1;
                nextSector = currentBankSector.Item2;
            }
            // Sectors with no valid words send no packet but still use up a request id.
            if (NumOfValidWordsInSector[nextSector] != 0)
            {
                var packet = new TablePacket(this.PanelId, ServerPacketType.UpdateFlashInputTzTable, PanelPacketType.UpdateFlashInputTzTable_Ack, PanelPacketType.UpdateFlashInputTzTable_Nack, requestId);
                // The header holds the bank in little-endian order (420 gives 164, 1), then the
                // sector, the sector count and this sector's word count.
                byte[] header = [(byte)nextBank, (byte)(nextBank >> 8), nextSector, NumOfValidSectorsInBank, NumOfValidWordsInSector[nextSector]];
                var payloadLenth = NumOfValidWordsInSector[nextSector] * 2;
                packet.InitPayloadBuffer(header.Length, payloadLenth);

                var fillData = new byte[payloadLenth];
                for (int i = 0; i < fillData.Length; i++)
                {
                    // Each sector takes 256 bytes of the raw table, and words are two bytes, so
                    // sector 2 with 10 words copies bytes 512 to 531.
                    fillData[(int)i] = TableRawByte[(nextSector << 8) + (ushort)i];
                }
                packet.SetPayloadHeader(header);
                packet.SetPayload(fillData);
                packet.SetPacketIdentifiers(requestId, nextBank, nextSector);

                list.Add(packet);
            }
            var theNextBankSector = GetTheNextBankSector(nextBank, nextSector);
            // Stopping when the next pair equals the current one keeps a stuck walk from looping
            // forever; a null pair ends the loop.
            if (theNextBankSector != null && currentBankSector != null && theNextBankSector.Item1 == currentBankSector.Item1
                && theNextBankSector.Item2 == currentBankSector.Item2)
                throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");

            currentBankSector = theNextBankSector;
            requestId++;
        } while (currentBankSector != null);
        return list;
    }
}
