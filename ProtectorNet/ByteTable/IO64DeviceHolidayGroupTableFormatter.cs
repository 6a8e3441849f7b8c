/*
 * Packs holiday entries into NVRAM bank 112 and splits the bank into download packets.
 * PopulateDataArray gives each holiday group a 400-byte block of fifty 8-byte slots and places
 * every entry by its GroupIndex and LocalIndex, then fills the sector counts. GetTablePackets must
 * follow it, and it sends each 256-byte sector that holds data as one holiday packet.
 */
using ProtectorNet.Db;
using ProtectorNet.Controllers;

namespace ProtectorNet.ByteTable
{
    public class IO64DeviceHolidayGroupTableFormatter : OneBankTableFormatter<IO64DeviceHolidayGroupTable, IO64DeviceHolidayGroupTableCollection>
    {
        public IO64DeviceHolidayGroupTableFormatter(uint panelId) : base(panelId)
        {
        }

        #region NVRAM_LAYOUT - bank constant to be defined here:

        // Range of NVRAM banks can be adjusted for the target panel type by simple modification of StartBank.
        public override int StartBank
        {
            get
            {
                return 112;
            }
        }
        #endregion

        /// <summary>
        /// Entries are written in AsOrdered order, so if two share a group and local index, the
        /// later one overwrites the earlier slot.
        /// </summary>
        public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, IO64DeviceHolidayGroupTableCollection data)
        {
            uint item;
            int holidayGroupCountInTable = data.Count;
            IO64DeviceHolidayGroupTable[] ordered = data.AsOrdered().ToArray();

            for (int holidayGroupIndex = 0; holidayGroupIndex < holidayGroupCountInTable; holidayGroupIndex++)
            {
                // Only groups 0 to 7 have a block, and only local indexes 0 to 49 fit inside one;
                // entries outside either range are skipped without error.
                if (ordered[holidayGroupIndex].GroupIndex > 7) continue;

                if (ordered[holidayGroupIndex].LocalIndex < 50)
                {
                    // The slot offset is GroupIndex × 400 + LocalIndex × 8. Group 2, local 3 lands
                    // at 800 + 24 = 824, and the highest slot, group 7 local 49, ends at byte
                    // 3199.
                    item = (uint)((ordered[holidayGroupIndex].GroupIndex * 400) + (ordered[holidayGroupIndex].LocalIndex * 8));
                    TableRawByte[item++] = (byte)ordered[holidayGroupIndex].Year;
                    TableRawByte[item++] = (byte)ordered[holidayGroupIndex].Month;
                    TableRawByte[item++] = (byte)ordered[holidayGroupIndex].Date;
                    TableRawByte[item++] = 0;
                    TableRawByte[item++] = 0;
                    // Bytes 3, 4 and 7 are always 0, and 0xFF marks an entry with no output or
                    // input time zone index.
                    TableRawByte[item++] = (byte)(ordered[holidayGroupIndex].OutputTimeZoneIndex == null ? 0xFF : ordered[holidayGroupIndex].OutputTimeZoneIndex.Value);
                    TableRawByte[item++] = (byte)(ordered[holidayGroupIndex].InputTimeZoneIndex == null ? 0xFF : ordered[holidayGroupIndex].InputTimeZoneIndex.Value);
                    TableRawByte[item++] = 0;
                }
            }

            // amend config to target array of byte:
            NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector); // number of populated Sectors
            NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);
            LastBankNumber = (byte)StartBank;
            LastSectorNumberOfTheLastBank = 0;
            if (NumOfValidSectorsInBank != 0) LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);
        }

        /// <summary>
        /// Same sector walk as the device formatter, with holiday packet types: one packet for each
        /// sector that has words, a header of bank, sector, valid sector count and word count, and
        /// a payload copied from offset sector × 256.
        /// </summary>
        public override IEnumerable<TablePacket> GetTablePackets()
        {
            byte newBank = (byte)StartBank;
            byte newSector = 0;
            List<TablePacket> packets = new List<TablePacket>();
            Tuple<byte, byte> nextBankSector = null;
            uint count = 1;
            do
            {
                if (nextBankSector != null)
                {
                    newBank = nextBankSector.Item1;
                    newSector = nextBankSector.Item2;
                }
                if (NumOfValidWordsInSector[newSector] != 0)
                {
                    TablePacket packet = new TablePacket(PanelId, ServerPacketType.UpdateFlashDeviceHgTable, PanelPacketType.UpdateFlashDeviceHgTable_Ack, PanelPacketType.UpdateFlashDeviceHgTable_Nack, count);
                    // Fill up the packet
                    // payload =  Bank + Sector + LastBank(#ofValidSectors-in-the-LAST-bank) + WordCntInSector (#ofValidWords)+ TANK_DATA (count of words)*2

                    byte[] header = new byte[] { newBank, newSector, NumOfValidSectorsInBank, NumOfValidWordsInSector[newSector] };
                    packet.InitPayloadBuffer(header.Length, NumOfValidWordsInSector[newSector] * 2);
                    byte[] payload = new byte[NumOfValidWordsInSector[newSector] * 2];
                    for (int i = 0; i < payload.Length; i++)
                        payload[i] = TableRawByte[(newSector << 8) + i];

                    // set the initial id..
                    packet.SetPayloadHeader(header);
                    packet.SetPayload(payload);
                    packet.SetPacketIdentifiers(count, newBank, newSector);

                    packets.Add(packet);
                }

                Tuple<byte, byte> followingBankSector = GetTheNextBankSector(newBank, newSector);
                // Throws rather than loop forever when the next position repeats the current one.
                if (followingBankSector != null && nextBankSector != null && followingBankSector.Item1 == nextBankSector.Item1 && followingBankSector.Item2 == nextBankSector.Item2)
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");
                nextBankSector = followingBankSector;
                count++;
            } while (nextBankSector != null);
            return packets;
        }
    }
}
