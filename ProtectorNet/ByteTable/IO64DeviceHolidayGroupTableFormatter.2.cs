/*
 * Writes holiday entries into a byte table at bank 0x70 and splits it into sector packets for
 * transfer. Each entry fills an 8-byte slot chosen by its group and its position within the group.
 * The slot holds the entry's date and the output and input time zone indexes to use.
 * PopulateDataArray must run before GetTablePackets, which reads the sector word counts it
 * records.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ProtectorNet.Controllers;
using ProtectorNet.Db;

namespace ProtectorNet.ByteTable
{
    public class IO64DeviceHolidayGroupTableFormatter : OneBankTableFormatter<IO64DeviceHolidayGroupTable, IO64DeviceHolidayGroupTableCollection>
    {
        public IO64DeviceHolidayGroupTableFormatter(uint panelId)
            : base(panelId) { }

        public override int StartBank { get => 0x70; }

        public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, IO64DeviceHolidayGroupTableCollection data)
        {
            int i;
            int count = data.Count;
            uint bankStartAddr = 0;
            var orderedData = data.AsOrdered().ToArray();

            for (i = 0; i < count; i++)
            {
                // The table holds 8 groups of 50 slots of 8 bytes, so each group spans 400 bytes;
                // entries outside those ranges are skipped.
                if (orderedData[i].GroupIndex >= 8)
                    continue;
                if (orderedData[i].LocalIndex >= 50)
                    continue;

                // Example: GroupIndex 2 and LocalIndex 3 land at 2*400 + 3*8 = 824. Two entries
                // with the same pair write the same slot, so the later one in ordered data wins.
                bankStartAddr = (uint)(orderedData[i].GroupIndex * 400 + orderedData[i].LocalIndex * 8);

                // Year, month and date are each cast to a byte, keeping only their low 8 bits.
                TableRawByte[bankStartAddr++] = (byte)orderedData[i].Year;
                TableRawByte[bankStartAddr++] = (byte)orderedData[i].Month;
                TableRawByte[bankStartAddr++] = (byte)orderedData[i].Date;

                TableRawByte[bankStartAddr++] = 0;
                TableRawByte[bankStartAddr++] = 0; // not used

                // A missing time zone index is written as 0xFF, with the output index placed
                // before the input index.
                TableRawByte[bankStartAddr++] = (byte)(orderedData[i].OutputTimeZoneIndex == null ? 0xFF : orderedData[i].OutputTimeZoneIndex.Value);
                TableRawByte[bankStartAddr++] = (byte)(orderedData[i].InputTimeZoneIndex == null ? 0xFF : orderedData[i].InputTimeZoneIndex.Value);
                
                TableRawByte[bankStartAddr++] = 0;
            }

            // The base class derives the sector bookkeeping from the filled bytes; GetTablePackets
            // depends on it.
            this.NumOfValidSectorsInBank = this.CountValidWordsInSector(this.TableRawByte, this.NumOfValidWordsInSector);
            this.NumOfValidSectorsInBank = this.MakeBridgeBetweenSectors(this.TableRawByte, this.NumOfValidWordsInSector, this.NumOfValidSectorsInBank);

            this.LastBankNumber = (byte)this.StartBank;
            this.LastSectorNumberOfTheLastBank = 0;

            if (this.NumOfValidSectorsInBank != 0)
                this.LastSectorNumberOfTheLastBank = (byte)(this.NumOfValidSectorsInBank - 1);
        }

        /// <summary>
        /// Uses the same sector walk as the device formatter. It emits one packet per sector with
        /// valid words, with a header of bank, sector, valid sector count and word count. The
        /// payload is copied from offset sector*256, and the walk throws if the next position
        /// repeats. txnId counts every step, including skipped sectors.
        /// </summary>
        public override IEnumerable<TablePacket> GetTablePackets()
        {
            byte lastBank = (byte)this.StartBank, lastSector = 0;
            List<TablePacket> packetList = new List<TablePacket>();
            Tuple<byte, byte> nextBankSector = null;

            uint txnId = 1;

            do
            {
                if (nextBankSector != null)
                {
                    lastBank = nextBankSector.Item1;
                    lastSector = nextBankSector.Item2;
                }

                if (this.NumOfValidWordsInSector[lastSector] != 0)
                {
                    TablePacket packet = new TablePacket(this.PanelId,
                        ServerPacketType.AC2PanelHolidayGroupTableTransfer,
                        PanelPacketType.SetInformationHolidayGroupTableErrorResponse,
                        PanelPacketType.SetInformationHolidayGroupTableResponse,
                        txnId);

                    byte[] packetHeader = new byte[4]
                    {
                        lastBank,
                        lastSector,
                        this.NumOfValidSectorsInBank,
                        this.NumOfValidWordsInSector[lastSector]
                    };

                    packet.InitPayloadBuffer(packetHeader.Length, this.NumOfValidWordsInSector[lastSector] * 2 /* to covert word to bytes */);

                    byte[] payload = new byte[this.NumOfValidWordsInSector[lastSector] * 2];

                    for (int i = 0; i < payload.Length; i++)
                        payload[i] = this.TableRawByte[(lastSector << 8) + i];

                    packet.SetPayloadHeader(packetHeader);
                    packet.SetPayload(payload);
                    packet.SetPacketIdentifiers(txnId, lastBank, lastSector);

                    packetList.Add(packet);
                }

                var tempNextBankSector = this.GetTheNextBankSector(lastBank, lastSector);

                if (tempNextBankSector != null && nextBankSector != null &&
                    tempNextBankSector.Item1 == nextBankSector.Item1 && tempNextBankSector.Item2 == nextBankSector.Item2)
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");

                nextBankSector = tempNextBankSector;

                txnId++;
            }
            while (nextBankSector != null);

            return packetList;
        }
    }
}
