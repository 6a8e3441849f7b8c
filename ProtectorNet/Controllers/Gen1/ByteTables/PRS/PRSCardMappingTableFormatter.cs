/*
 * Writes an ordered list of card-mapping records into the raw byte buffer of one bank, starting at
 * bank 411, then cuts that buffer into one table packet per occupied sector. PopulateDataArray
 * must run before GetTablePackets, because it fills the buffer, the per-sector word counts and the
 * sector count that the packet loop reads. The packet loop starts at the start bank, sector 0, and
 * asks the base class for each following bank and sector until it gets none back.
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

namespace ProtectorNet.Controllers.Gen1.ByteTables.PRS
{
    public class PRSCardMappingTableFormatter : PRSOneBankTableFormatter<PRSCardMappingTable, PRSCardMappingTableCollection>
    {
        /// <summary>
        /// Each record takes 16 bytes: flag 1, bit count 1, site code out 2, card number out 4,
        /// site code in 4, card number in 4. With 256-byte sectors that is 16 records per sector.
        /// </summary>
        public const int RECORD_SIZE = 16;
        public override int StartBank { get { return 411; } }

        public PRSCardMappingTableFormatter(uint panelId) : base(panelId)
        { 
        }

        public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, PRSCardMappingTableCollection data)
        {
            // The stream wraps TableRawByte itself, so the writer fills that array in place and
            // cannot grow past its length.
            using (MemoryStream stream = new MemoryStream(this.TableRawByte))
            {
                ByteWriter.WriteTo(stream, true, writer =>
                {
                    writer.PartitionBy(data.AsOrdered(), RECORD_SIZE, (item, index) =>
                    {
                        // The casts keep only the low bits: NumOfBits is written as one byte and
                        // SiteCodeOut as two, so a SiteCodeOut of 70000 is written as 4464.
                        writer.WriteByte((byte)item.MappingFlag, "Mapping Flag")
                              .WriteByte((byte)item.NumOfBits, "Number of Bits")
                              .WriteUShort((ushort)item.SiteCodeOut, "Site Code Out")
                              .WriteUInt(item.CardNumberOut, "Card Number Out")
                              .WriteUInt(item.SiteCodeIn, "Site Code In")
                              .WriteUInt(item.CardNumberIn, "Card Number In");
                    }, 0, "CardMapping");
                });

                // The second call takes the count returned by the first and replaces it, so these
                // two calls must stay in this order.
                this.NumOfValidSectorsInBank = CountValidWordsInSector(this.TableRawByte, NumOfValidWordsInSector);
                this.NumOfValidSectorsInBank = MakeBridgeBetweenSectors(this.TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);

                this.LastBankNumber = (byte)this.StartBank;
                this.LastSectorNumberOfTheLastBank = 0;

                // When there are no valid sectors, the last sector stays 0 instead of wrapping to
                // 255. With 3 valid sectors it becomes 2.
                if (NumOfValidSectorsInBank != 0)
                {
                    this.LastSectorNumberOfTheLastBank = (byte)(this.NumOfValidSectorsInBank - 1);
                }
            }
        }

        public override IEnumerable<TablePacket> GetTablePackets()
        {
            ushort bank = (ushort)this.StartBank;
            byte sector = 0;

            var tablePackets = new List<TablePacket>();

            Tuple<ushort, byte> pair = null;
            UInt32 packetIdentifier = 1;
            do
            {
                //This may be  a bridge sector
                if (pair != null)
                {
                    bank = pair.Item1;
                    sector = pair.Item2;
                }
                
                // A sector with a zero word count sends no packet, but the loop still moves on and
                // packetIdentifier still increases, so identifiers can skip numbers.
                if (this.NumOfValidWordsInSector[sector] != 0)
                {
                    TablePacket tablePacket = new TablePacket(this.PanelId, ServerPacketType.UpdateFlashCardMappingTable, PanelPacketType.UpdateFlashCardMappingTable_Ack, PanelPacketType.UpdateFlashCardMappingTable_Nack, packetIdentifier);
                    // The bank is sent as two bytes, low byte first: 411 is 0x019B, sent as 0x9B
                    // then 0x01. Sector, sector count and word count follow.
                    byte[] payloadHeader = { (byte)bank, (byte)(bank >> 8), sector, this.NumOfValidSectorsInBank, this.NumOfValidWordsInSector[sector] };
                    tablePacket.InitPayloadBuffer(payloadHeader.Length, this.NumOfValidWordsInSector[sector] * 2);
                        
                    // Get array of size  this.NumOfValidWordsInSector[sector]
                    var sectorData = new byte[this.NumOfValidWordsInSector[sector]*2];
                    for (int i = 0; i < sectorData.Length; i++)
                    {
                        // Sector n starts at byte n * 256, so sector 2 with 40 valid words copies
                        // bytes 512 to 591.
                        sectorData[i] = this.TableRawByte[(sector << 8) + i];
                    }

                    tablePacket.SetPayloadHeader(payloadHeader);

                    tablePacket.SetPayload(sectorData);

                    tablePacket.SetPacketIdentifiers(packetIdentifier, bank, sector);
                    tablePackets.Add(tablePacket);
                }

                // Get the next bank number and sector number
                var result = GetTheNextBankSector(bank, sector);

                // Throws when the next position equals the current one, which would otherwise
                // repeat the same packet forever.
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
