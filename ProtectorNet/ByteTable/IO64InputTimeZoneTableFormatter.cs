/*
 * Packs input time zone rows into the byte image of bank 121 and splits that image into panel
 * update packets. PopulateDataArray must run first: it writes Hour, Min and TimeSpanState triples
 * into TableRawByte at a slot chosen by Index and DayOfWeek, then counts the valid words per
 * sector and records the last bank and sector. GetTablePackets then walks the bank and sector
 * sequence from GetTheNextBankSector and emits one packet for each sector whose word count is
 * non-zero, reading those counts and bytes from the state held in the base class.
 */
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// Formatting Input Time Zone Table which consists of 16 time zones with 16 bytes per day of week (BNK 121)
    /// </summary>
    public class IO64InputTimeZoneTableFormatter : OneBankTableFormatter<IO64InputTimeZoneTable, IO64InputTimeZoneTableCollection>
    {
        /// <summary>
        /// The panel id goes to the base class and is later stamped on each packet built by
        /// GetTablePackets.
        /// </summary>
        public IO64InputTimeZoneTableFormatter(uint panelId) : base(panelId)
        {
        }

        /// <summary>
        /// GET STARTING BANK ( 121 )
        /// </summary>
        public override int StartBank { get => 121; }

        /// <summary>
        /// Collects the ordered list of objects into the byte table
        /// </summary>
        /// <param name="data"></param>
        public override void PopulateDataArray(Guid tenantId, Customer customer,TimeZoneInfo siteTimeZone, IO64InputTimeZoneTableCollection data)
        {
            int i = 0;
            uint index = 0;
            uint currDOW = 0;
            uint nextDOW = 0;
            // Starts at -1 so that a first row with any non-negative index takes the slot branch,
            // which replaces the index set before the loop.
            long currIndex = -1;
            List<IO64InputTimeZoneTable> orderedData = data.AsOrdered().ToList();
            int max = orderedData.Count;
            if (orderedData.Count == 0)
            {
                return;
            }

            index = (uint)orderedData[0].Index * 7 * 16;
            currDOW = 0;
            for (i = 0; i < max; i++)
            {
                nextDOW = (uint)orderedData[i].DayOfWeek;
                // A new slot is computed only when the day or the time zone index changes; rows of
                // the same day follow on at the next three bytes, so the ordering by TimeZoneId,
                // DayOfWeek, Hour and Min keeps each day's spans together.
                if (nextDOW != currDOW || orderedData[i].Index != currIndex)
                {
                    // Rows with index 16 or more fall outside the 16 time zones; they are skipped
                    // without updating currIndex, so every later row of that index is skipped too.
                    if (orderedData[i].Index >= 16)
                    {
                        continue;
                    }
                    currDOW = nextDOW;
                    currIndex = orderedData[i].Index;
                    index = (uint)orderedData[i].Index * 7 * 16;
                    // Each index owns 7 day slots of 16 bytes, for example Index 2 with DayOfWeek
                    // 3 gives 2*7*16 + 3*16 = 272.
                    index = (index) + (currDOW * 16);
                }

                // Each span takes 3 bytes, so a 16-byte day slot holds five spans, the number per
                // time zone and day that the collection's validation allows.
                TableRawByte[index++] = (byte)orderedData[i].Hour;
                TableRawByte[index++] = (byte)orderedData[i].Min;
                TableRawByte[index++] = (byte)orderedData[i].TimeSpanState;
            }
            // Word counts are taken from the filled byte image, so this must follow the writes
            // above.
            NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);
            NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);

            LastBankNumber = (byte)StartBank;
            LastSectorNumberOfTheLastBank = 0;
            // With no valid sectors the last sector stays 0; otherwise it is the count less one,
            // so 3 sectors give 2.
            if (NumOfValidSectorsInBank != 0)
            {
                LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);
            }
        }

        /// <summary>
        /// Splits the whole table into packets
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<TablePacket> GetTablePackets()
        {
            byte bank = (byte)StartBank;
            byte sector = 0;
            List<TablePacket> Packets = new List<TablePacket>();
            Tuple<byte, byte> bankSector = null;
            uint incTableId = 1;
            do
            {
                if (bankSector != null)
                {
                    bank = bankSector.Item1;
                    sector = bankSector.Item2;
                }
                // Sectors with no valid words are skipped, yet incTableId still advances below, so
                // packet ids can have gaps.
                if (NumOfValidWordsInSector[sector] != 0)
                {
                    var newTablePacket = new TablePacket(PanelId, ServerPacketType.UpdateFlashInputTzTable, PanelPacketType.UpdateFlashInputTzTable_Ack, PanelPacketType.UpdateFlashInputTzTable_Nack, incTableId);
                    // The header holds the bank, the sector, the number of valid sectors, and the
                    // word count.
                    var payloadHeaderBuffer = new byte[] { bank, sector, NumOfValidSectorsInBank, NumOfValidWordsInSector[sector] };
                    newTablePacket.InitPayloadBuffer(payloadHeaderBuffer.Length, NumOfValidWordsInSector[sector] * 2);
                    var newPayload = new byte[NumOfValidWordsInSector[sector] * 2];
                    for (int i = 0; i < newPayload.Length; i++)
                    {
                        // Each sector is a 256-byte window of TableRawByte, so sector 2 starts at
                        // byte 512; the payload takes twice the word count in bytes.
                        newPayload[i] = TableRawByte[(sector << 8) + i];
                    }
                    newTablePacket.SetPayloadHeader(payloadHeaderBuffer);
                    newTablePacket.SetPayload(newPayload);
                    newTablePacket.SetPacketIdentifiers(incTableId, bank, sector);
                    Packets.Add(newTablePacket);
                }
                var tmpBankSector = GetTheNextBankSector(bank, sector);
                // Getting the same bank and sector back twice would keep the loop from ending, so
                // it throws instead.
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
