/*
 * Lays input time-zone periods into a raw byte buffer for one bank and splits that buffer into
 * per-sector packets. PopulateDataArray must run before GetTablePackets, because it fills
 * TableRawByte and sets the sector counts the packet builder reads. The last bank is always the
 * start bank.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using ProtectorNet.ByteTools;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Utilities;

namespace ProtectorNet.ByteTable
{
    public class IO64InputHolidayTimeZoneTableFormatter : OneBankTableFormatter<IO64InputHolidayTimeZoneTable, IO64InputHolidayTimeZoneTableCollection>
    {
        public IO64InputHolidayTimeZoneTableFormatter(uint panelId)
        : base(panelId)
        {

        }
        /// <summary>
        /// Bank 122.
        /// </summary>
        public override int StartBank => 112 + 10;

        public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, IO64InputHolidayTimeZoneTableCollection data)
        {
            var dataRecordsCount = data.Count;
            uint index = 0;
            // The order set by AsOrdered decides which five periods per index are kept when more
            // are supplied.
            var heplerObjects = data.AsOrdered().ToArray();

            // Counts the periods written for each of the 16 supported indexes.
            uint[] periodsCount = new uint[16];
            Array.Clear(periodsCount, 0, 16);

            for (var i = 0; i < dataRecordsCount; ++i)
            {
                // Indexes 16 to 49 pass the table's Range check but are skipped here without any
                // message.
                if (!(heplerObjects[i].Index < 16))
                    continue;

                // A sixth or later period for the same index is dropped.
                if (periodsCount[heplerObjects[i].Index] >= 5)
                continue;

                // Each index owns 16 bytes, and each period takes 3 bytes, so five periods fill 15
                // bytes. For example, Index 2 with two periods already written starts at 2*16 +
                // 2*3 = 38 and writes bytes 38, 39 and 40.
                index = (uint)(heplerObjects[i].Index * 16);
                index += periodsCount[heplerObjects[i].Index] * 3;


                TableRawByte[index++] = (byte)heplerObjects[i].Hour;
                TableRawByte[index++] = (byte)heplerObjects[i].Min;
                TableRawByte[index++] = (byte)heplerObjects[i].Mode;
                ++periodsCount[heplerObjects[i].Index];

            }
 
            // The bridging call's result replaces the first count as the number of valid sectors.
            NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);
            NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);

            // With no valid sectors, the last sector number stays 0 rather than underflowing.
            LastBankNumber = (byte)StartBank;
            LastSectorNumberOfTheLastBank = 0;
            if (NumOfValidSectorsInBank != 0)
                LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);
        }

        public override IEnumerable<TablePacket> GetTablePackets()
        {
            // Walks bank and sector positions from sector 0 of the start bank, following
            // GetTheNextBankSector until it returns null. The counter rises for every visited
            // position, so skipped empty sectors leave gaps in packet numbering.
            byte bank = (byte)StartBank;
            byte sector = 0;
            var packets = new List<TablePacket>();
            Tuple<byte, byte> nextBankSector = null;
            uint packetCounter = 1;

            do
            {
                if (nextBankSector != null)
                {
                    bank = nextBankSector.Item1;
                    sector = nextBankSector.Item2;
                }
                // A sector with no valid words produces no packet.
                if (NumOfValidWordsInSector[sector] != 0)
                {
                    var packet = new TablePacket(PanelId, (ServerPacketType)0x63, (PanelPacketType)0x76, (PanelPacketType)0x77, packetCounter);
                    // The 4-byte header is the bank, sector, valid-sector count and word count of
                    // this sector.
                    var hedaer = new byte[] { bank, sector, NumOfValidSectorsInBank, NumOfValidWordsInSector[sector] };
                    packet.InitPayloadBuffer(hedaer.Length, NumOfValidWordsInSector[sector] * 2);
                    // Words are two bytes, and each sector starts 256 bytes in (sector << 8). For
                    // example, sector 1 with 10 words copies bytes 256 to 275.
                    var payload = new byte[NumOfValidWordsInSector[sector] * 2];
                    for (int y = 0; y < payload.Length; y++)
                        payload[y] = TableRawByte[(sector << 8) + y];
                    packet.SetPayloadHeader(hedaer);
                    packet.SetPayload(payload);
                    packet.SetPacketIdentifiers(packetCounter, bank, sector);

                    packets.Add(packet);
                }

                var nextBankSectorCalc = GetTheNextBankSector(bank, sector);
                // Stops with an exception if the next position equals the current one, which would
                // otherwise loop forever. On the first pass nextBankSector is null, so the check
                // is skipped.
                if (nextBankSectorCalc != null && nextBankSector != null && nextBankSectorCalc.Item1 == nextBankSector.Item1 && nextBankSectorCalc.Item2 == nextBankSector.Item2)
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");
                nextBankSector = nextBankSectorCalc;
                ++packetCounter;
            } while (nextBankSector != null);

            return packets;
        }
    }
}
