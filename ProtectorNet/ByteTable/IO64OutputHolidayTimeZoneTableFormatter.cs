/*
 * Packs output holiday time zone rows into the byte image of bank 124 and turns that image into
 * update packets for the panel. PopulateDataArray writes up to five Hour, Min and Mode triples per
 * holiday index 0 to 15 into a 16-byte slot, then derives the per-sector word counts and the last
 * bank and sector. GetTablePackets reads that state and emits one packet per sector holding data,
 * following GetTheNextBankSector until it returns null.
 */
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.DateHelpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// Standard formatter to format OUTPUT Holiday Time table
    ///     BNK Start 124, 16 time zone indexes of 16 bytes each
    ///     Holds up to 5 entries per time zone index
    /// </summary>
    public class IO64OutputHolidayTimeZoneTableFormatter : OneBankTableFormatter<IO64OutputHolidayTimeZoneTable, IO64OutputHolidayTimeZoneTableCollection>
    {
        public IO64OutputHolidayTimeZoneTableFormatter(uint panelId) : base(panelId)
        {
        }

        /// <summary>
        /// GET STARTING BANK ( 124 )
        /// </summary>
        public override int StartBank { get => 124; }

        /// <summary>
        /// Populate byte array with form fill values
        /// </summary>
        /// <param name="data"></param>
        public override void PopulateDataArray(Guid tenantId, Customer customer,TimeZoneInfo siteTimeZone, IO64OutputHolidayTimeZoneTableCollection data)
        {
            int i = 0;
            int max = data.Count;
            uint index = 0;
            IO64OutputHolidayTimeZoneTable[] orderedData = data.AsOrdered().ToArray();
            // idx counts how many entries each of the 16 indexes has written so far, which picks
            // the next triple within that index's slot.
            uint[] idx = new uint[16];
            Array.Clear(idx, 0, 16);
            for (i = 0; i < max; i++)
            {
                // Rows with index 16 or more, and rows beyond the fifth for an index, are dropped;
                // because the data is ordered by Index, Hour and Min, the five earliest times of
                // each index are the ones kept.
                if (orderedData[i].Index >= 16)
                {
                    continue;
                }
                if (idx[orderedData[i].Index] >= 5)
                {
                    continue;
                }
                // The offset is Index*16 plus 3 bytes per earlier entry, so the third entry of
                // index 4 lands at 64 + 2*3 = 70.
                index = (uint)(orderedData[i].Index * 16);
                index += idx[orderedData[i].Index] * 3;
                TableRawByte[index++] = (byte) orderedData[i].Hour;
                TableRawByte[index++] = (byte) orderedData[i].Min;
                TableRawByte[index++] = (byte) orderedData[i].Mode;
                idx[orderedData[i].Index]++;
            }
            // There is no early return on empty input here, so the counts are still taken from the
            // byte image as it stands.
            NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);
            NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);

            LastBankNumber = (byte)StartBank;
            LastSectorNumberOfTheLastBank = 0;
            if (NumOfValidSectorsInBank != 0)
            {
                LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);
            }
        }

        /// <summary>
        /// Collect table packets into pure byte buffers
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<TablePacket> GetTablePackets()
        {
            byte bank = (byte)StartBank;
            byte sector = 0;
            List<TablePacket> Packets = new List<TablePacket>();
            Tuple<byte, byte> bankSector = null;
            uint incTableId = 1;// incrementing packet id
            do
            {
                if (bankSector != null)
                {
                    bank = bankSector.Item1;
                    sector = bankSector.Item2;
                }
                // Only sectors holding valid words produce a packet; the header carries bank,
                // sector, valid-sector count and word count, and the payload is twice the word
                // count in bytes.
                if (NumOfValidWordsInSector[sector] != 0)
                {
                    var newTablePacket = new TablePacket(PanelId, ServerPacketType.UpdateFlashOutputHtzTable, PanelPacketType.UpdateFlashOutputHtzTable_Ack, PanelPacketType.UpdateFlashOutputHtzTable_Nack, incTableId);
                    var payloadHeaderBuffer = new byte[] { bank, sector, NumOfValidSectorsInBank, NumOfValidWordsInSector[sector] };
                    newTablePacket.InitPayloadBuffer(payloadHeaderBuffer.Length, NumOfValidWordsInSector[sector] * 2);
                    var newPayload = new byte[NumOfValidWordsInSector[sector] * 2];
                    for (int i = 0; i < newPayload.Length; i++)
                    {
                        // Sector n starts at byte n*256 of TableRawByte.
                        newPayload[i] = TableRawByte[(sector << 8) + i];
                    }
                    newTablePacket.SetPayloadHeader(payloadHeaderBuffer);
                    newTablePacket.SetPayload(newPayload);
                    newTablePacket.SetPacketIdentifiers(incTableId, bank, sector);
                    Packets.Add(newTablePacket);
                }
                var tmpBankSector = GetTheNextBankSector(bank, sector);
                // A repeat of the previous bank and sector would keep the loop from ending, so it
                // throws.
                if (tmpBankSector != null && bankSector != null && tmpBankSector.Item1 == bankSector.Item1 && tmpBankSector.Item2 == bankSector.Item2)
                {
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");
                }
                bankSector = tmpBankSector;
                incTableId++;
            } while (bankSector != null);

            return Packets;
        }
    }

}
