/*
 * Packs holiday-group rows into the byte table of one flash bank, then splits that table into
 * update packets for the panel, one per sector. PopulateDataArray must run first. It takes the
 * rows in the collection's AsOrdered order and writes four bytes per row into TableRawByte, giving
 * each group its own 256-byte sector. It then fills in the sector counts and the last bank and
 * sector fields. GetTablePackets walks bank/sector pairs from StartBank, sector 0, and reads the
 * shared TableRawByte and NumOfValidWordsInSector state to build a packet for each sector that
 * holds valid words.
 */
using ProtectorNet.Controllers;
using ProtectorNet.Db;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.ByteTable
{


    public class PRSUserHolidayGroupFormatter : PRSOneBankTableFormatter<PRSUserHolidayGroupTable, PRSUserHolidayGroupTableCollection>
    {
        public PRSUserHolidayGroupFormatter(uint panelId)
            : base(panelId)
        {
        }

        public override int StartBank
        {
            // The single bank this table is written to: PopulateDataArray records it as
            // LastBankNumber, and GetTablePackets starts its walk here.
            get { return 406; }
        }

        public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, PRSUserHolidayGroupTableCollection data)
        {
            var data2 = data.AsOrdered().ToArray();
            var loopCount = data2.Length;
            uint finalRawDataByteIndex = 0; // starts with 0 since the first holiday group is #0
            // Starting at group 0 lets the first group write from offset 0 without a reset; any
            // other group jumps to GroupIndex * 256 on its first row.
            int currentHolidayGroupIndex = 0;

            // Holiday dates are sorted by Group Index, then Holiday Number
            for (int i = 0; i < loopCount; i++)
            {
                // The offset is reset only when GroupIndex changes, so rows of one group must be
                // contiguous, which the AsOrdered sort guarantees.
                if (currentHolidayGroupIndex != data2[i].GroupIndex)
                {
                    currentHolidayGroupIndex = data2[i].GroupIndex;
                    // Group n owns sector n, and its rows follow in 4-byte steps, so the third row
                    // of group 2 lands at 512 + 8, bytes 520 to 523; a validated collection has at
                    // most 50 holidays per group, which is 200 bytes.
                    finalRawDataByteIndex = (uint)(data2[i].GroupIndex * 256);
                    // Each group starts at its own 256-byte block
                }
                // Each value keeps only its low 8 bits, so a Year of 2009 is written as 217.
                TableRawByte[finalRawDataByteIndex++] = (byte)data2[i].Year;
                TableRawByte[finalRawDataByteIndex++] = (byte)data2[i].Month;
                TableRawByte[finalRawDataByteIndex++] = (byte)data2[i].Date;
                TableRawByte[finalRawDataByteIndex++] = (byte)data2[i].TimeZoneIndex;
            }

            // The sector counts are derived from the filled buffer, so they must come after the
            // writing loop.
            NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);
            NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);
            LastBankNumber = (ushort)StartBank;
            LastSectorNumberOfTheLastBank = 0;
            // With no valid sectors the last sector stays 0, rather than the byte subtraction
            // wrapping to 255.
            if (NumOfValidSectorsInBank != 0)
                LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);
        }

        public override IEnumerable<TablePacket> GetTablePackets()
        {
            ushort currBankNumber = (ushort)StartBank;
            byte currSectorNumber = 0;
            var res = new List<TablePacket>();
            Tuple<ushort, byte> priorBankIsLastSector = null;
            // Increments for every visited bank/sector pair, including skipped empty sectors, so
            // packet sequence numbers can have gaps.
            uint configSequence = 1;

            do
            {
                if (priorBankIsLastSector != null)
                {
                    currBankNumber = priorBankIsLastSector.Item1;
                    currSectorNumber = priorBankIsLastSector.Item2;
                }
                if (NumOfValidWordsInSector[currSectorNumber] != 0)
                {
                    var tablePacket = new TablePacket(PanelId, ServerPacketType.UpdateFlashUserHgTable,
                                                      PanelPacketType.UpdateFlashUserHgTable_Ack, PanelPacketType.UpdateFlashUserHgTable_Nack, configSequence);
                    // Five-byte header: bank number low byte then high byte (406 gives 150, 1),
                    // sector number, the bank's valid sector count, and this sector's valid word
                    // count.
                    var packetHeader = new byte[] { (byte)currBankNumber, (byte)(currBankNumber >> 8), currSectorNumber, NumOfValidSectorsInBank, NumOfValidWordsInSector[currSectorNumber] };
                    // The payload is the word count times two bytes, matching the bytes taken from
                    // the start of this sector's 256-byte block.
                    tablePacket.InitPayloadBuffer(packetHeader.Length, NumOfValidWordsInSector[currSectorNumber] * 2);
                    tablePacket.SetPayloadHeader(packetHeader);
                    //convert the portion of TableRawByte that corresponds to the currentTable sector to a byte array to send
                    tablePacket.SetPayload(TableRawByte.Skip(currSectorNumber * 256).Take(NumOfValidWordsInSector[currSectorNumber] * 2).ToArray());
                    tablePacket.SetPacketIdentifiers(configSequence, currBankNumber, currSectorNumber);
                    res.Add(tablePacket); // Skip creating the TablePacket when a sector doesn't contains any valid data
                }

                var nextBankSectorPair = GetTheNextBankSector(currBankNumber, currSectorNumber);
                // Stops when the next pair repeats the one just visited, which would otherwise
                // loop forever; on the first pass there is no prior pair, so the check is skipped.
                if (nextBankSectorPair != null && priorBankIsLastSector != null && nextBankSectorPair.Item1 == priorBankIsLastSector.Item1 && nextBankSectorPair.Item2 == priorBankIsLastSector.Item2)
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");
                // A null next pair ends the walk.
                priorBankIsLastSector = nextBankSectorPair;
                configSequence++;
            } while (priorBankIsLastSector != null);
            return res;
        }
    }
}
