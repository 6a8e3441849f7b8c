/*
 * Encodes out-of-service elevator floor entries as 12-byte records in a single-bank raw table at
 * bank 419. It then splits the table into one upload packet per sector that holds data.
 * PopulateDataArray must run first, because it fills TableRawByte, the per-sector word counts and
 * the sector totals that GetTablePackets reads. Start and stop times are converted from UTC to the
 * site's time zone and stored as whole seconds since a fixed local base moment.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.ByteTable
{
    public class PRSEFloorOTRTableFormatter : PRSOneBankTableFormatter<PRSEFloorOTRTable, PRSEFloorOTRTableCollection>
    {
        public PRSEFloorOTRTableFormatter(uint panelId) : base(panelId)
        {
            
        }
        public override int StartBank => 419;        

        public override void PopulateDataArray(Guid tenantId, Db.Customer customer, TimeZoneInfo siteTimeZone, PRSEFloorOTRTableCollection data)
        {
            //ALARM_CONTROLLER_PBX_LIST_OUT_OF_SERVICE_ACCESSLEVELS          419
            int j = 0;
            uint strposition = 0;
            uint mstitemp, staroloc;

            // j counts only records actually written, so skipped rows leave no gaps. Record j
            // starts at j*12; for example, the third written record begins at byte 24.
            foreach (var item in data.AsOrdered())
            {
                mstitemp = DateTimeToString(item.StartTime, siteTimeZone);
                staroloc = DateTimeToString(item.StopTime, siteTimeZone);
                // Stop becomes the last included second. For example, start 100 and stop 101 store
                // 100 and 100, while equal start and stop values fail the check below.
                staroloc--;

                // Drops rows whose start is after the adjusted stop, which means any start at or
                // after the original stop.
                if (mstitemp > staroloc)
                {
                    continue;
                }
                strposition = (uint)(j * 12);
                // Record layout: a 0xFE marker, Mode, ElevatorNum and FloorNumber, then the start
                // and stop seconds as little-endian 32-bit values.
                TableRawByte[strposition++] = 0xfe;
                TableRawByte[strposition++] = (byte)item.Mode;
                TableRawByte[strposition++] = (byte)item.ElevatorNum;
                TableRawByte[strposition++] = (byte)item.FloorNumber;
                TableRawByte[strposition++] = (byte)mstitemp;
                TableRawByte[strposition++] = (byte)(mstitemp >> 8);
                TableRawByte[strposition++] = (byte)(mstitemp >> 16);
                TableRawByte[strposition++] = (byte)(mstitemp >> 24);
                TableRawByte[strposition++] = (byte)staroloc;
                TableRawByte[strposition++] = (byte)(staroloc >> 8);
                TableRawByte[strposition++] = (byte)(staroloc >> 16);
                TableRawByte[strposition++] = (byte)(staroloc >> 24);
                j++;
            }


            NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);
            NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);

            LastBankNumber = (ushort)StartBank;
            LastSectorNumberOfTheLastBank = 0;
            if (NumOfValidSectorsInBank != 0)
                LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);
        }
        public override IEnumerable<ProtectorNet.Controllers.TablePacket> GetTablePackets()
        {
           ushort startingBank = (ushort)this.StartBank;
            byte startingSector = 0;
            var tablePackets = new List<ProtectorNet.Controllers.TablePacket>();
            Tuple<ushort, byte> sequenceInfo = null;

            uint tablePacketNumber = 1;

            do
            {
                if (sequenceInfo != null)
                {
                    startingBank = sequenceInfo.Item1;
                    startingSector = sequenceInfo.Item2;
                }



                // Empty sectors are skipped, but each one still uses up a packet number.
                if (NumOfValidWordsInSector[startingSector] != 0)
                {
                    var packet = new ProtectorNet.Controllers.TablePacket(this.PanelId, ServerPacketType.EL2SetOutOfServices, PanelPacketType.CSP_ELEVATOR_OUT_OF_SERVICE_INFO, PanelPacketType.CSP_ELEVATOR_OUT_OF_SERVICE_DATA_SEGMENT, tablePacketNumber);
                    // Header bytes are the bank in little-endian order, the sector, the total
                    // valid sectors, and this sector's word count. The payload is the word count
                    // times two bytes, read from offset sector*256.
                    var packetHeader = new byte[]
                    {
                        (byte)startingBank,
                        (byte)(startingBank >> 8),
                        startingSector,
                        NumOfValidSectorsInBank,
                        NumOfValidWordsInSector[startingSector]
                    };

                    packet.InitPayloadBuffer(packetHeader.Length, NumOfValidWordsInSector[startingSector] * 2);

                    var packetPayload = new byte[NumOfValidWordsInSector[startingSector] * 2];
                    for (var i = 0; i < packetPayload.Length; i++)
                        packetPayload[i] = TableRawByte[(startingSector << 8) + i];

                    packet.SetPayloadHeader(packetHeader);
                    packet.SetPayload(packetPayload);
                    packet.SetPacketIdentifiers(tablePacketNumber, startingBank, startingSector);
                    tablePackets.Add(packet);
                }
                var sectorInfo = this.GetTheNextBankSector(startingBank, startingSector);

                // Guards against a next-sector result that repeats the current position, which
                // would loop forever.
                if (sectorInfo != null && sequenceInfo != null)
                    if (sectorInfo.Item1 == sequenceInfo.Item1 && sectorInfo.Item2 == sequenceInfo.Item2)
                        throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");
                sequenceInfo = sectorInfo;
                tablePacketNumber++;
            } while (sequenceInfo != null);


            return tablePackets;
        }

        /// <summary>
        /// ConvertTimeFromUtc throws when the value's Kind is Local, so stored times must be UTC or
        /// unspecified. The result counts seconds after the parsed base moment in site time; for
        /// example, one day after the base gives 86400.
        /// </summary>
        private uint DateTimeToString(DateTime dateTime, TimeZoneInfo siteTimeZone)
        {
            dateTime = TimeZoneInfo.ConvertTimeFromUtc(dateTime, siteTimeZone);
            var datum = DateTime.Parse("1/1/2000 0:0:0 AM", CultureInfo.InvariantCulture);
            // Integer division drops any sub-second ticks.
            return (uint)((dateTime.Ticks - datum.Ticks) / TimeSpan.TicksPerSecond);
        }
    }
}
