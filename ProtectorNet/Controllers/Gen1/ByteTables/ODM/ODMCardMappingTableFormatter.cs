/*
 * Writes ordered card-mapping records into the raw byte buffer of bank 99 and splits it into one
 * table packet per sector that holds data. PopulateDataArray has to run first: it sets the buffer,
 * the valid word count of each sector and the sector count, and GetTablePackets only reads these.
 * Packets follow the bank and sector positions returned by the base class, starting from sector 0
 * of the start bank and ending when no next position is returned.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Security.Cryptography;
using ProtectorNet.ByteTools;
using ProtectorNet.ByteTable;
using Enums = ProtectorNet.Db;
using ProtectorNet.Db;

namespace ProtectorNet.Controllers.Gen1.ByteTables.ODM
{
    public class ODMCardMappingTableFormatter : OneBankTableFormatter<ODMCardMappingTable, ODMCardMappingTableCollection>
    {
        /// <summary>
        /// Each record takes 16 bytes (1 + 1 + 2 + 4 + 4 + 4), so a 256-byte sector holds exactly
        /// 16 records.
        /// </summary>
        public const int RECORD_SIZE = 16;

        public override int StartBank
        {
            get
            {
                return 99;
            }
        }

        public ODMCardMappingTableFormatter(uint panelId) : base(panelId)
        {
        }

        public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, ODMCardMappingTableCollection data)
        {
            // Wrapping TableRawByte means the records land directly in that fixed-size array.
            using (MemoryStream stream = new MemoryStream(this.TableRawByte))
            {
                ByteWriter.WriteTo(stream, true, writer =>
                {
                    writer.PartitionBy(data.AsOrdered(), RECORD_SIZE, (item, index) =>
                    {
                        // NumOfBits is narrowed to one byte and SiteCodeOut to two bytes, so only
                        // their low bits reach the panel. For example, a SiteCodeOut of 65537
                        // becomes 1.
                        writer.WriteByte((byte)item.MappingFlag, "Mapping Flag")
                              .WriteByte((byte)item.NumOfBits, "Number of Bits")
                              .WriteUShort((ushort)item.SiteCodeOut, "Site Code Out")
                              .WriteUInt(item.CardNumberOut, "Card Number Out")
                              .WriteUInt(item.SiteCodeIn, "Site Code In")
                              .WriteUInt(item.CardNumberIn, "Card Number In");
                    }, 0, "CardMapping");
                });

                // The bridge pass takes the sector count from the word count pass, and its result
                // overwrites that count, so the two calls depend on this order.
                this.NumOfValidSectorsInBank = CountValidWordsInSector(this.TableRawByte, NumOfValidWordsInSector);
                this.NumOfValidSectorsInBank = MakeBridgeBetweenSectors(this.TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);

                this.LastBankNumber = (byte)this.StartBank;
                this.LastSectorNumberOfTheLastBank = 0;

                // The guard keeps the last sector at 0 for an empty table rather than wrapping to
                // 255. For 4 valid sectors it becomes 3.
                if (NumOfValidSectorsInBank != 0)
                {
                    this.LastSectorNumberOfTheLastBank = (byte)(this.NumOfValidSectorsInBank - 1);
                }
            }
        }

        public override IEnumerable<TablePacket> GetTablePackets()
        {
            byte bank = (byte)this.StartBank;
            byte sector = 0;

            var tablePackets = new List<TablePacket>();

            Tuple<byte, byte> pair = null;
            UInt32 packetIdentifier = 1;
            do
            {
                //This may be a bridge sector
                if (pair != null)
                {
                    bank = pair.Item1;
                    sector = pair.Item2;
                }

                // Empty sectors produce no packet, yet packetIdentifier still increases below, so
                // the identifiers sent may have gaps.
                if (this.NumOfValidWordsInSector[sector] != 0)
                {
                    TablePacket tablePacket = new TablePacket(this.PanelId, ServerPacketType.UpdateFlashCardMappingTable, PanelPacketType.UpdateFlashCardMappingTable_Ack, PanelPacketType.UpdateFlashCardMappingTable_Nack, packetIdentifier);
                    // The bank fits one byte here (99). The header is then bank, sector, total
                    // valid sectors and the word count of this sector.
                    byte[] payloadHeader = { bank, sector, this.NumOfValidSectorsInBank, this.NumOfValidWordsInSector[sector] };
                    tablePacket.InitPayloadBuffer(payloadHeader.Length, this.NumOfValidWordsInSector[sector] * 2);

                    // Get array of size this.NumOfValidWordsInSector[sector]
                    var sectorData = new byte[this.NumOfValidWordsInSector[sector] * 2];
                    for (int i = 0; i < sectorData.Length; i++)
                    {
                        // Sector n begins at byte n * 256. Sector 1 with 10 words copies bytes 256
                        // to 275.
                        sectorData[i] = this.TableRawByte[(sector << 8) + i];
                    }

                    tablePacket.SetPayloadHeader(payloadHeader);

                    tablePacket.SetPayload(sectorData);

                    tablePacket.SetPacketIdentifiers(packetIdentifier, bank, sector);
                    tablePackets.Add(tablePacket);
                }

                // Get the next bank number and sector number
                var result = GetTheNextBankSector(bank, sector);

                // Throws if the next position repeats the current one, which stops an endless loop
                // over the same sector.
                if (result != null && pair != null && result.Item1 == pair.Item1 && result.Item2 == pair.Item2)
                {
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");
                }

                pair = result;
                packetIdentifier++;
            } while (pair != null);

            return tablePackets;
        }
    }
}
