/*
 * Packs a panel's holiday time-zone rows into one bank of bytes and cuts that bank into sector
 * packets for upload. PopulateDataArray must run first, because it fills TableRawByte and the
 * per-sector word counts that GetTablePackets then reads. Each packet has a four-byte header
 * (bank, sector, valid sector count, word count) followed by that sector's bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtectorNet.Controllers;
using ProtectorNet.Db;

namespace ProtectorNet.ByteTable
{
    public class ELE8DeviceHolidayTimeZoneTableFormatter : OneBankTableFormatter<ELE8DeviceHolidayTimeZoneTable, ELE8DeviceHolidayTimeZoneTableCollection>
    {
        public ELE8DeviceHolidayTimeZoneTableFormatter(uint panelId) :base(panelId)
        {
        }

        #region Constructors/Properties
        /// <summary>
        /// Bank id given to the first packet and stored as LastBankNumber.
        /// </summary>
        public override int StartBank { get {return 115;} }

        #endregion Constructors/Properties

        #region public methods

        public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, ELE8DeviceHolidayTimeZoneTableCollection data)
        {
            int i;
            int items = data.Count();
            uint index = 0;

            // Rows arrive sorted by Index, Hour and Min, so the five rows kept for each Index are
            // its earliest times.
            var tableData = data.AsOrdered().ToArray();
            // Count of rows already written for each Index; the 16 slots match the Index limit
            // checked below.
            var laNum = new uint[16];
            Array.Clear(laNum, 0, 16);
            items = tableData.Length;
            for (i = 0; i < items; i++)
            {
                if (tableData[i].Index >= 16)
                    continue;

                // Each Index owns a 32-byte slot that holds at most five 3-byte entries; rows
                // beyond the fifth are dropped without error.
                if (laNum[tableData[i].Index] >= 5)
                    continue;

                // Offset = Index*32 + count*3; e.g. the third row for Index 3 starts at 96 + 6 =
                // 102 and fills bytes 102 to 104 with Hour, Min and Mode.
                index = Convert.ToUInt32(tableData[i].Index * 32);
                index += laNum[tableData[i].Index] * 3;
                TableRawByte[index++] = (byte)tableData[i].Hour;
                TableRawByte[index++] = (byte)tableData[i].Min;
                TableRawByte[index++] = (byte)tableData[i].Mode;

                laNum[tableData[i].Index]++;
            }

            NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);
            NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);

            LastBankNumber = (byte)StartBank;
            LastSectorNumberOfTheLastBank = 0;

            // The last sector number is zero-based, so three valid sectors give 2; with no valid
            // sectors it stays 0.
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

                // An empty sector produces no packet, but packetSeqId still advances, so sequence
                // numbers can skip.
                if (NumOfValidWordsInSector[sectorId] != 0)
                {
                    var oPacket = new TablePacket(PanelId, ServerPacketType.UpdateFlashFloorHtzTable, PanelPacketType.UpdateFlashFloorHtzTable_Ack, PanelPacketType.UpdateFlashFloorHtzTable_Nack, packetSeqId);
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

                // If the next position is the same as the one just handled, the loop ends with an
                // exception instead of visiting it again.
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

    }
}
