/*
 * Packs output time zone rows into the byte image of bank 123 and splits it into update packets.
 * PopulateDataArray walks the rows in the collection's order, gives each time zone index 0 to 63
 * seven 48-byte day slots, and writes each span as Hour, Min and TimeSpanState bytes one after
 * another in the current slot; it then counts valid words per sector and sets the last bank and
 * sector. GetTablePackets must run afterwards, since it builds one packet per sector with a
 * non-zero word count from that state.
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
    /// Formatting tables of OUTPUT time zones, BNK 123, up to 64 time zones with 48 bytes per day of week
    /// </summary>
    public class IO64OutputTimeZoneTableFormatter : OneBankTableFormatter<IO64OutputTimeZoneTable, IO64OutputTimeZoneTableCollection>
    {
        public IO64OutputTimeZoneTableFormatter(uint panelId) : base(panelId)
        {
        }

        /// <summary>
        /// GET STARTING BANK ( 123 )
        /// </summary>
        public override int StartBank { get => 123; }

        /// <summary>
        /// Populate byte array with form fill info
        /// </summary>
        /// <param name="data"></param>
        public override void PopulateDataArray(Guid tenantId, Customer customer,TimeZoneInfo siteTimeZone, IO64OutputTimeZoneTableCollection data)
        {
            int i = 0;
            uint index = 0;
            uint currDOW = 0;
            uint nextDOW = 0;
            // Starts at -1 so that a first row with any non-negative index takes the slot branch
            // and replaces the index set before the loop.
            long currIndex = -1;
            List<IO64OutputTimeZoneTable> orderedData = data.AsOrdered().ToList();
            int max = orderedData.Count;
            if (max == 0)
            {
                return;
            }

            index = (uint)orderedData[0].Index * 7 * 48;
            currDOW = 0;

            for (i = 0; i < max; i++)
            {
                nextDOW = (uint)orderedData[i].DayOfWeek;
                // The slot is recomputed only on a change of day or index; otherwise spans follow
                // one another 3 bytes apart, so a 48-byte slot holds 16 spans.
                if (nextDOW != currDOW || orderedData[i].Index != currIndex)
                {
                    // Out-of-range rows are skipped without updating currIndex or currDOW, so
                    // every following row with the same index is skipped as well.
                    if (orderedData[i].Index >= 64) // only 64 time zones are stored
                    {
                        continue;
                    }
                    currDOW = nextDOW;
                    currIndex = orderedData[i].Index;
                    index = (uint)orderedData[i].Index * 7 * 48;
                    // Each index spans 7*48 = 336 bytes, so Index 1 with DayOfWeek 2 starts at 336
                    // + 2*48 = 432.
                    index = (index) + (currDOW * 48);
                }

                TableRawByte[index++] = (byte)orderedData[i].Hour;
                TableRawByte[index++] = (byte)orderedData[i].Min;
                TableRawByte[index++] = (byte)orderedData[i].TimeSpanState;
            }
            // Word counts must be taken after every row has been written.
            NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);
            NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);

            LastBankNumber = (byte)StartBank;
            LastSectorNumberOfTheLastBank = 0;
            if (NumOfValidSectorsInBank != 0)
            {
                // The last sector is the valid-sector count less one, or 0 when there are none.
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
            uint incTableId = 1; // incrementing packet id so the receiver knows the order of packets
            do
            {
                if (bankSector != null)
                {
                    bank = bankSector.Item1;
                    sector = bankSector.Item2;
                }
                // Empty sectors send nothing but still use up a packet id below.
                if (NumOfValidWordsInSector[sector] != 0)
                {
                    var newTablePacket = new TablePacket(PanelId, ServerPacketType.UpdateFlashOutputTzTable, PanelPacketType.UpdateFlashOutputTzTable_Ack, PanelPacketType.UpdateFlashOutputTzTable_Nack, incTableId);
                    var payloadHeaderBuffer = new byte[] { bank, sector, NumOfValidSectorsInBank, NumOfValidWordsInSector[sector] };
                    newTablePacket.InitPayloadBuffer(payloadHeaderBuffer.Length, NumOfValidWordsInSector[sector] * 2);
                    var newPayload = new byte[NumOfValidWordsInSector[sector] * 2];
                    for (int i = 0; i < newPayload.Length; i++)
                    {
                        // The byte offset is sector*256; only the sector selects the bytes, while
                        // the bank travels in the header.
                        newPayload[i] = TableRawByte[(sector << 8) + i];
                    }
                    newTablePacket.SetPayloadHeader(payloadHeaderBuffer);
                    newTablePacket.SetPayload(newPayload);
                    newTablePacket.SetPacketIdentifiers(incTableId, bank, sector);
                    Packets.Add(newTablePacket);
                }
                var tmpBankSector = GetTheNextBankSector(bank, sector);
                // Guards against GetTheNextBankSector returning the same pair twice, which would
                // keep the loop from ending.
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
