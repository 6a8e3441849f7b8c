/*
 * Packs elevator floor time-window records into the byte image of one flash bank, starting at bank
 * 120, and splits that image into panel update packets. PopulateDataArray must run first. It fills
 * TableRawByte with fixed 12-byte records and sets the per-sector word counts, the valid-sector
 * count and the last bank and sector. GetTablePackets then reads those values, walking bank/sector
 * positions from bank 120, sector 0, and building one packet per non-empty sector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.Controllers;
using ProtectorNet.DateHelpers;
using ProtectorNet.MultiTenant.Abstract;

namespace ProtectorNet.ByteTable
{
    public class IO64DeviceOTRTableFormatter : OneBankTableFormatter<IO64DeviceOTRTable, IO64DeviceOTRTableCollection>
    {
        public IO64DeviceOTRTableFormatter(uint panelId) : base(panelId)
        {
        }

        /// <summary>
        /// Bank where this table begins. PopulateDataArray records it as the last bank, and
        /// GetTablePackets starts its walk from it.
        /// </summary>
        public override int StartBank
        {
            get
            {
                return 120;
            }
        }

        public override void PopulateDataArray(Guid tenantId, ProtectorNet.Db.Customer customer, TimeZoneInfo siteTimeZone, IO64DeviceOTRTableCollection data)
        {
            int i = 0;
            uint tableIndex = 0;
            // Records are written in the collection's AsOrdered order, so that order becomes the
            // order of records in flash.
            var Otrs = data.AsOrdered();
            foreach (var ote in Otrs)
            {
                uint startTime = DateTimeToString(ote.StartTime);
                uint stopTime = DateTimeToString(ote.StopTime);

                // The stored stop second is inclusive, so one second is taken off. An entry whose
                // start equals its stop then covers no second and is skipped: start 100 and stop
                // 100 give stop 99, and 100 > 99 drops it.
                stopTime -= 1;
                if (startTime > stopTime)
                {
                    continue;
                }
                // i counts only written records, so skipped entries leave no gap. Record k
                // occupies bytes k*12 to k*12+11, so the third written record starts at byte 24.
                tableIndex = (uint)(i * 12);

                // Record layout is the marker byte 0xFE, then mode, elevator and floor (each cut
                // to one byte), then start and stop seconds as four little-endian bytes each.
                TableRawByte[tableIndex++] = 0xFE;
                TableRawByte[tableIndex++] = (byte)ote.Mode;
                TableRawByte[tableIndex++] = (byte)ote.ElevatorNum;
                TableRawByte[tableIndex++] = (byte)ote.FloorNumber;
                TableRawByte[tableIndex++] = (byte)startTime;
                TableRawByte[tableIndex++] = (byte)(startTime >> 8);
                TableRawByte[tableIndex++] = (byte)(startTime >> 16);
                TableRawByte[tableIndex++] = (byte)(startTime >> 24);
                TableRawByte[tableIndex++] = (byte)stopTime;
                TableRawByte[tableIndex++] = (byte)(stopTime >> 8);
                TableRawByte[tableIndex++] = (byte)(stopTime >> 16);
                TableRawByte[tableIndex++] = (byte)(stopTime >> 24);
                i++;
            }

            // Create the bank/sector/index table
            NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);
            // Sector counts are derived from the filled image, so they can only be computed after
            // every record is written.
            NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);

            // The whole table sits in StartBank. With no valid sectors, the last sector stays 0.
            LastBankNumber = (byte)StartBank;
            LastSectorNumberOfTheLastBank = 0;
            if (NumOfValidSectorsInBank != 0)
            {
                LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);
            }
        }

        public override IEnumerable<TablePacket> GetTablePackets()
        {
            var Bank = (byte)StartBank;
            byte Sector = 0;

            var packets = new List<TablePacket>();
            Tuple<byte, byte>? NextBankSector = null;
            uint Index = 1;

            // Each pass handles one bank/sector position and asks GetTheNextBankSector for the
            // next one. The loop stops when that returns null.
            do
            {
                if (NextBankSector != null)
                {
                    Bank = NextBankSector.Item1;
                    Sector = NextBankSector.Item2;
                }

                // An empty sector sends no packet, but Index still advances below, so packet
                // indices can skip numbers.
                if (NumOfValidWordsInSector[Sector] != 0)
                {
                    var packet = new TablePacket(PanelId, ServerPacketType.UpdateFlashElevatorOtzTable, PanelPacketType.UpdateFlashElevatorOtzTable_Ack, PanelPacketType.UpdateFlashElevatorOtzTable_Nack, Index);
                    // The header gives the panel the position, the total count of valid sectors
                    // and this sector's word count.
                    var header = new byte[] { Bank, Sector, NumOfValidSectorsInBank, NumOfValidWordsInSector[Sector] };

                    packet.InitPayloadBuffer(header.Length, NumOfValidWordsInSector[Sector] * 2);
                    // Words are two bytes and each sector spans 256 bytes of TableRawByte, so
                    // sector 1 holding 10 words sends bytes 256 to 275. The bank does not enter
                    // the offset.
                    var payload = new byte[NumOfValidWordsInSector[Sector] * 2];
                    for (int ii = 0; ii < payload.Length; ii++)
                        payload[ii] = TableRawByte[(Sector * 256) + ii];
                    packet.SetPayloadHeader(header);
                    packet.SetPayload(payload);
                    packet.SetPacketIdentifiers(Index, Bank, Sector);
                    packets.Add(packet);
                }

                var tempNextBankSector = GetTheNextBankSector(Bank, Sector);
                // If the next position repeats the one just computed, the walk would never
                // advance. It throws here instead of looping forever.
                if (tempNextBankSector != null && NextBankSector != null && tempNextBankSector.Item1 == NextBankSector.Item1 && tempNextBankSector.Item2 == NextBankSector.Item2)
                {
                    throw new Exception($"This Bank and Sector are the same as last calculated. Something has gone wrong");
                }

                NextBankSector = tempNextBankSector;
                Index++;
            } while (NextBankSector != null);

            return packets;
        }
        /// <summary>
        /// Returns whole seconds elapsed since midnight on 1 January 2000, truncated toward zero.
        /// For example, 00:01:30 on that day gives 90. Only the tick count is used, not the
        /// DateTime's Kind.
        /// </summary>
        private UInt32 DateTimeToString(DateTime dateTime)
        {
            var baseTick = DateTime.Parse("01/01/2000 0:00:00 AM").Ticks;
            return (uint)((dateTime.Ticks - baseTick) / TimeSpan.TicksPerSecond);
        }
    }
}
