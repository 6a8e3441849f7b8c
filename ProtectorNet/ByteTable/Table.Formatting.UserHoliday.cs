/*
 * Serializes user holiday groups into a raw byte table and then splits that table into panel
 * update packets. PopulateDataArray gives each group a 256-byte block at GroupIndex × 256, and
 * each holiday in it takes 4 bytes: year, month, day and time-zone index. PopulateDataArray2 fills
 * the same buffer through ByteWriter and then calls UpdateBanksAndSectors. GetTablePackets then
 * emits one packet per sector that holds data, walking bank and sector through
 * GetTheNextBankSector.
 */
using ProtectorNet.ByteTools;
using System.Collections.Generic;
using System.Linq;
using ProtectorNet.Db;
using System;

namespace ProtectorNet.ByteTable
{
    public class ODMUserHolidayGroupFormatter : OneBankTableFormatter<ODMUserHolidayGroupTable, ODMUserHolidayGroupTableCollection>
    {
        public ODMUserHolidayGroupFormatter(uint panelId) : base(panelId) { }

        /// <summary>
        /// Holiday groups are written starting at bank 108, and GetTablePackets begins its walk
        /// here.
        /// </summary>
        public override int StartBank { get => 108; }

        public override void PopulateDataArray(Guid tenantId, Db.Customer customer, TimeZoneInfo siteTimeZone, ODMUserHolidayGroupTableCollection data)
        {
            int length = data.Count;

			uint byteIndex = 0;
            // currentGroup and byteIndex both start at 0, so group 0 begins at byte 0 without
            // taking the reset branch.
            uint currentGroup = 0;
            var iter = data.AsOrdered().ToArray();
            for (int i = 0; i < length; ++i)
            {
                if (currentGroup != iter[i].GroupIndex)
                {
                    currentGroup = (uint)iter[i].GroupIndex;
                    // A group change jumps to that group's 256-byte block, which is exactly one
                    // sector under the sector << 8 addressing in GetTablePackets. Example: the
                    // third holiday of group 2 is written at 2 × 256 + 2 × 4 = 520.
                    byteIndex = (uint)(iter[i].GroupIndex * (32 * 8));
                }

                // Each value is cast to a byte, so Year keeps only its low 8 bits. One block holds
                // 256 / 4 = 64 holidays.
                TableRawByte[byteIndex++] = (byte)iter[i].Year;
                TableRawByte[byteIndex++] = (byte)iter[i].Month;
                TableRawByte[byteIndex++] = (byte)iter[i].Date;
                TableRawByte[byteIndex++] = (byte)iter[i].TimeZoneIndex;
            }

            NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);
            NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);
            LastBankNumber = (byte)StartBank;
            LastSectorNumberOfTheLastBank = 0;
            if (NumOfValidSectorsInBank != 0)
            {
                LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);
            }
        }

        public void PopulateDataArray2(Db.Customer customer, ODMUserHolidayGroupTableCollection data)
        {
            // Builds the table through ByteWriter over a MemoryStream that wraps TableRawByte.
            // Groups are passed in ascending GroupIndex with a partition size of 32 × 8. Inside
            // each group, holidays are sorted by year, month and date with a partition size of 4.
            var iter = data.AsOrdered().ToArray();

            using (var stream = new System.IO.MemoryStream(TableRawByte))
            {
                ByteWriter.WriteTo(stream, true,
                    writer => {
                        writer.PartitionBy(
                            data.GroupBy(a => a.GroupIndex).OrderBy(a => a.Key),
                            32 * 8,
                            (groups, index) =>
                            {
                                writer.PartitionBy(groups
                                    .OrderBy(a => a.Year)
                                    .ThenBy(a => a.Month)
                                    .ThenBy(a => a.Date),
                                    4,
                                    (holiday, index2) => {
                                        writer.WriteByte(holiday.Year);
                                        writer.WriteByte(holiday.Month);
                                        writer.WriteByte(holiday.Date);
                                        writer.WriteByte(holiday.TimeZoneIndex);
                                    });
                            });
                    } ,
                    $"ODM_UserHoliday_{PanelId}");

                // Called inside the using block after all writes, so the bank and sector fields
                // are computed from the finished bytes.
                UpdateBanksAndSectors();
            }
        }
        public override IEnumerable<Controllers.TablePacket> GetTablePackets()
        {
            byte bank = (byte)StartBank;
            byte sector = 0x00;
            List<Controllers.TablePacket> packets = new List<Controllers.TablePacket>();
            Tuple<byte, byte> lastBankNSector = null;
            uint packetId = 1;

            do
            {
                if (lastBankNSector != null)
                {
                    bank = lastBankNSector.Item1;
                    sector = lastBankNSector.Item2;
                }
                // Empty sectors produce no packet, but packetId still advances below, so
                // identifiers can have gaps.
                if (NumOfValidWordsInSector[sector] != 0)
                {
                    var packet = new Controllers.TablePacket(PanelId, Controllers.ServerPacketType.UpdateFlashUserHgTable, PanelPacketType.UpdateFlashUserHgTable_Ack, PanelPacketType.UpdateFlashUserHgTable_Nack, packetId);
                    var extPayloadHeader = new byte[] { bank, sector, NumOfValidSectorsInBank, NumOfValidWordsInSector[sector] };
                    packet.InitPayloadBuffer(extPayloadHeader.Length, NumOfValidWordsInSector[sector] * 2);
                    var payload = new byte[NumOfValidWordsInSector[sector] * 2];
                    // The payload is read from offset sector × 256. The bank number goes only into
                    // the header and the identifiers, not into the source offset.
                    for (int i = 0; i < payload.Length; i++) payload[i] = TableRawByte[(sector << 8) + i];
                    packet.SetPayloadHeader(extPayloadHeader);
                    packet.SetPayload(payload);
                    packet.SetPacketIdentifiers(packetId, bank, sector);
                    packets.Add(packet);
                }
                Tuple<byte, byte> tmp = GetTheNextBankSector(bank, sector);
                // There is no repeat check on the first pass, since lastBankNSector is still null.
                if (tmp != null && lastBankNSector != null)
                {
                    if (tmp.Item1 == lastBankNSector.Item1 && tmp.Item2 == lastBankNSector.Item2)
                    {
                        // should never get here but keeping to stop algorithm from running forever
                        throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");
                    }
                }
                lastBankNSector = tmp;
                packetId++;
            } while (lastBankNSector != null);

            return packets;
        }
    }
}
