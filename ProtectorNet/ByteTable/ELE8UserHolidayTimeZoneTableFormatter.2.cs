/*
 * Builds a one-bank byte image from a list of time entries and splits it into panel packets.
 * PopulateDataArray writes each entry's Hour, Min and Mode into TableRawByte, in a row picked by
 * the entry's Index. It then stores the sector count and the last bank and sector, which
 * GetTablePackets reads, so PopulateDataArray has to run first. GetTablePackets starts at
 * StartBank and builds one packet for each sector that holds valid words.
 */
using ProtectorNet.Controllers;
using ProtectorNet.Db;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ProtectorNet.ByteTable
{
    public class ELE8UserHolidayTimeZoneTableFormatter : OneBankTableFormatter<ELE8UserHolidayTimeZoneTable, ELE8UserHolidayTimeZoneTableCollection>
    {
        public ELE8UserHolidayTimeZoneTableFormatter(UInt32 panelId)
            : base(panelId)
        {   }

        public override int StartBank
        {
            // Used as LastBankNumber and as the bank where GetTablePackets starts.
            get { return 0x6d; }
        }

        public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, ELE8UserHolidayTimeZoneTableCollection data)
        {
            int outter;
            var totalCount = data.Count;
            uint offset = 0;

            var arr = data.AsOrdered().ToArray();
              var currentTableId = 0u;
            for (outter = 0; outter < totalCount; outter++)
            {
              
                // Each new Index starts a 16-byte row at Index * 16, and later items with the same
                // Index continue after the previous triple. Example: Index 2 starts at byte 32 and
                // its second entry at byte 35. currentTableId starts at 0, so Index 0 items write
                // from offset 0 without entering this branch.
                if (currentTableId != arr[outter].Index)
                {
                    currentTableId = (byte)arr[outter].Index;
                    offset = (uint)(arr[outter].Index * 16);
                }

                // Each entry takes three bytes, so five entries fill the first 15 bytes of a
                // 16-byte row.
                TableRawByte[offset++] = (byte)arr[outter].Hour;
                TableRawByte[offset++] = (byte)arr[outter].Min;
                TableRawByte[offset++] = (byte)arr[outter].Mode;
            }

            // The base helpers turn the filled bytes into per-sector word counts and a sector
            // count for the bank, and the bridging step's result replaces the first count.
            NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);

            NumOfValidSectorsInBank =
                MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);

            LastBankNumber = (byte)StartBank;
            LastSectorNumberOfTheLastBank = 0;

            // With no valid sectors the last sector stays 0 instead of wrapping to 255.
            if (NumOfValidSectorsInBank != 0)
                LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);

            StringBuilder sb = new StringBuilder();

            for (int index = 0; index < TableRawByte.Length; index++)
            {
                sb.Append(TableRawByte[index]);
                sb.Append(" ");

                if (index > 0 && (index + 1) % 16 == 0)
                    sb.Append(Environment.NewLine);
            }
        }

        public override IEnumerable<TablePacket> GetTablePackets()
        {
            byte bankIndex = (byte)StartBank;
            byte sectorIndex = 0;

            List<TablePacket> packets = new List<TablePacket>();

            Tuple<byte, byte> bankIndexSectorIndex = null;
            uint sequenceNumber = 1;
            do
            {
                if (bankIndexSectorIndex != null)
                {
                    bankIndex = bankIndexSectorIndex.Item1;
                    sectorIndex = bankIndexSectorIndex.Item2;
                }

                // Sectors with no valid words produce no packet, but sequenceNumber still advances
                // below, so sequence numbers can skip values.
                if (NumOfValidWordsInSector[sectorIndex] != 0)
                {
                    var pkt = new TablePacket(PanelId, ServerPacketType.TABLE_ELEVATE,
                        PanelPacketType.ELEVATE_TABLE_PACKET,
                        PanelPacketType.ELEVATE_TABLE_RX_HEADER, sequenceNumber);

                    
                    // Header bytes are the bank, the sector, the number of valid sectors in the
                    // bank and the number of words in this sector.
                    byte[] header = new byte[4]
					{
						bankIndex,
						sectorIndex,
						NumOfValidSectorsInBank,
						NumOfValidWordsInSector[sectorIndex]
					};
                    

                    pkt.InitPayloadBuffer(header.Length, NumOfValidWordsInSector[sectorIndex] * 2);

                    byte[] payload = new byte[NumOfValidWordsInSector[sectorIndex] * 2];
                    // Each sector is 256 bytes of TableRawByte, so sector 3 reads from byte 768; a
                    // word is two bytes.
                    for (int i = 0; i < payload.Length; i++)
                        payload[i] = TableRawByte[((sectorIndex << 8) + i)];

                    pkt.SetPayloadHeader(header);

                    
                    pkt.SetPayload(payload);

                    pkt.SetPacketIdentifiers(sequenceNumber, bankIndex, sectorIndex);

                    packets.Add(pkt);
                }

                var nextBankSector = GetTheNextBankSector(bankIndex, sectorIndex);

                // Throws if the next position equals the one just handled, which would otherwise
                // repeat forever.
                if (nextBankSector != null && bankIndexSectorIndex != null)
                {
                    if (nextBankSector.Item1 == bankIndexSectorIndex.Item1 &&
                        nextBankSector.Item2 == bankIndexSectorIndex.Item2)
                        throw new Exception(
                            "This Bank and Sector are the same as last calculated. Something has gone wrong");
                }

                bankIndexSectorIndex = nextBankSector;

                sequenceNumber++;
            } while (bankIndexSectorIndex != null);

            return packets;
        }    }
}
