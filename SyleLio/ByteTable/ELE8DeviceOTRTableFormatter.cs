/*
 * Encodes a panel's elevator off-time-zone entries as fixed 12-byte records in one bank and splits
 * that bank into sector packets for upload. PopulateDataArray must run before GetTablePackets,
 * because it fills TableRawByte and the per-sector word counts that the packets are built from.
 * Times are stored as seconds since 1 January 2000 in the site's time zone, with the low byte
 * first.
 */
using System.Collections.Generic;
using ProtectorNet.Controllers;
using ProtectorNet.Db;
using System;
using System.Linq;

namespace ProtectorNet.ByteTable
{
    public class ELE8DeviceOTRTableFormatter : OneBankTableFormatter<ELE8DeviceOTRTable, ELE8DeviceOTRTableCollection>
    {
        #region Constructor
        public ELE8DeviceOTRTableFormatter(uint panelId) : base(panelId)
        {
        }

        /// <summary>
        /// Bank id of the first packet and the value stored in LastBankNumber.
        /// </summary>
        public override int StartBank { get { return 120; } }

        #endregion Constructor

        #region public methods
        public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, ELE8DeviceOTRTableCollection data)
        {
            // Counts the records actually written; skipped entries don't advance it, so the
            // records stay packed with no gaps.
            int j = 0;
            uint loError = 0;

            uint startTime;
            uint endTime;

            foreach (ELE8DeviceOTRTable loItem in data.AsOrdered())
            {
                startTime = DateTimeToString(loItem.StartTime, siteTimeZone);
                endTime = DateTimeToString(loItem.StopTime, siteTimeZone);
                endTime--;//We Subtract 1 sec from the end of the time (make 23:59:59 out of 00:00:00)

                // Entries whose inclusive end falls before their start are dropped, and equal
                // values are kept.
                if (startTime > endTime)
                {
                    continue;
                }

                // Record j starts at j*12; e.g. the third kept entry (j = 2) fills bytes 24 to 35
                // with status, Mode, ElevatorNum and FloorNumber, then the start and end times in
                // four bytes each.
                loError = Convert.ToUInt32(j * 12);
                TableRawByte[loError++] = 0xFE; //Status Byte: all table
                TableRawByte[loError++] = (byte)loItem.Mode;
                TableRawByte[loError++] = (byte)loItem.ElevatorNum;
                TableRawByte[loError++] = (byte)loItem.FloorNumber;
                // Little-endian split: 0x01020304 is written as 04, 03, 02, 01.
                TableRawByte[loError++] = (byte)startTime;
                TableRawByte[loError++] = (byte)(startTime >> 8);
                TableRawByte[loError++] = (byte)(startTime >> 16);
                TableRawByte[loError++] = (byte)(startTime >> 24);
                TableRawByte[loError++] = (byte)endTime;
                TableRawByte[loError++] = (byte)(endTime >> 8);
                TableRawByte[loError++] = (byte)(endTime >> 16);
                TableRawByte[loError++] = (byte)(endTime >> 24);

                j++;
            }

            NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);
            NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);

            LastBankNumber = (byte)StartBank;
            LastSectorNumberOfTheLastBank = 0;

            // Zero-based index of the last valid sector; it stays 0 when no sector holds data.
            if (NumOfValidSectorsInBank > 0)
                LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);
        }

        public override IEnumerable<TablePacket> GetTablePackets()
        {
            byte bankId = (byte)StartBank;
            byte sectorId = 0;

            var laPackets = new List<TablePacket>();
            Tuple<byte, byte> oNext = null;

            uint packetSeqId = 1;
            do
            {
                if (oNext != null)
                {
                    bankId = oNext.Item1;
                    sectorId = oNext.Item2;
                }

                // Empty sectors are skipped but still use up a sequence number.
                if (NumOfValidWordsInSector[sectorId] != 0)
                {
                    var oPacket = new TablePacket(PanelId, ServerPacketType.UpdateFlashElevatorOtzTable, PanelPacketType.UpdateFlashElevatorOtzTable_Ack, PanelPacketType.UpdateFlashElevatorOtzTable_Nack, packetSeqId);
                    byte[] loPayloadHead = { bankId, sectorId, NumOfValidSectorsInBank, NumOfValidWordsInSector[sectorId] };

                    oPacket.InitPayloadBuffer(loPayloadHead.Length, NumOfValidWordsInSector[sectorId] * 2);

                    byte[] loData = new byte[NumOfValidWordsInSector[sectorId] * 2];
                    for (int i = 0; i < loData.Length; i++)
                        loData[i] = TableRawByte[(sectorId << 8) + i];

                    oPacket.SetPayloadHeader(loPayloadHead);
                    oPacket.SetPayload(loData);
                    oPacket.SetPacketIdentifiers(packetSeqId, bankId, sectorId);
                    laPackets.Add(oPacket);
                }

                Tuple<byte, byte> oNextRes = this.GetTheNextBankSector(bankId, sectorId);

                // Throws if the next position equals the one just processed, which ends the walk
                // instead of repeating a sector.
                if (oNextRes != null && oNext != null && oNextRes.Item1 == oNext.Item1 && oNextRes.Item2 == oNext.Item2)
                {
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");
                }

                oNext = oNextRes;
                ++packetSeqId;
            }
            while (oNext != null);

            return laPackets;
        }

        #endregion public methods

        #region Private Methods

        /// <summary>
        /// Converts a UTC time to site local time and returns whole seconds since midnight on
        /// 1/1/2000, dropping fractions; e.g. local 2000-01-02 00:00:30.9 gives 86430.
        /// </summary>
        private uint DateTimeToString(DateTime dateTime, TimeZoneInfo siteTimeZone)
        {
            dateTime = TimeZoneInfo.ConvertTimeFromUtc(dateTime, siteTimeZone);
            var startTicks = DateTime.Parse("1/1/2000 0:0:0 AM").Ticks;
            return (uint) ((dateTime.Ticks - startTicks) / TimeSpan.TicksPerSecond);
        }
        #endregion

    }
}
