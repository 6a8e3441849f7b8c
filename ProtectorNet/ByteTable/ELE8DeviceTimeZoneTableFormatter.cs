/*
 * Turns an ordered set of floor time-zone entries into a raw byte image and then splits that image
 * into table packets for one panel. PopulateDataArray must run first: it fills TableRawByte with
 * one block per relay and records how many sectors and words hold data. GetTablePackets reads
 * those counts and the same byte image. It walks the sectors from StartBank onward and emits one
 * packet for each sector that holds data.
 */
using ProtectorNet.Controllers;
using ProtectorNet.Db;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// Contains methods used to format Floor Time Zone commnads
    /// </summary>
    public class ELE8DeviceTimeZoneTableFormatter : OneBankTableFormatter<ELE8DeviceTimeZoneTable, ELE8DeviceTimeZoneTableCollection>
    {
        public ELE8DeviceTimeZoneTableFormatter(uint panelId)
            : base(panelId) { }

        /// <summary>
        /// Bank 114 is both the first bank visited by GetTablePackets and the value stored in
        /// LastBankNumber.
        /// </summary>
        public override int StartBank => 114;

        #region Overrides
        /// <summary>
        /// Needs at least one entry, since the first element is read before the loop. Each relay
        /// owns 224 bytes (7 days of 32), each day starts at a 32-byte slot, and each entry takes 3
        /// bytes there. For example, relay 2 on Wednesday (3) starts at 2*224 + 3*32 = 544, so its
        /// entries go to 544-546, then 547-549, and so on.
        /// </summary>
        public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, ELE8DeviceTimeZoneTableCollection data)
        {
            uint dowIndex = 0;

            // The layout relies on this order: the entries of one relay and day must be adjacent
            // so they land one after another in the same slot.
            var Data = data.AsOrdered().ToList();
            var count = Data.Count;

            dowIndex = (uint)(Data[0].Index * 7 * 32);
            uint curDayOfWeek = 0;

            for (int i = 0; i < count; i++)
            {
                // The write position moves only when the day or relay differs from the previous
                // entry's; otherwise the entry follows the last one written.
                var dayOfWeek = (uint)Data[i].DayOfWeek;

                //move index to appropriate location
                if (dayOfWeek != curDayOfWeek || (i > 0 && Data[i].Index != Data[i - 1].Index))
                {
                    //if we havent made it to the last relay yet then 
                    if (Data[i].Index < 64)
                    {
                        curDayOfWeek = dayOfWeek;
                        dowIndex = (uint)(Data[i].Index * 7 * 32); //7 days 8 locations*4 (Time + MIN)
                        dowIndex += (uint)(curDayOfWeek * 32);
                    }
                    else
                    {
                        //beyond the last relay, skip this entry
                        continue;
                    }
                }

                // Hour, minute and mode are each truncated to one byte.
                TableRawByte[dowIndex++] = (byte)Data[i].Hour;
                TableRawByte[dowIndex++] = (byte)Data[i].Min;
                TableRawByte[dowIndex++] = (byte)Data[i].TimeSpanState;
            }

            // The sector count is derived from the filled image, and the result of the second call
            // replaces it.
            NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);
            NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);

            LastBankNumber = (byte)StartBank;
            LastSectorNumberOfTheLastBank = 0;

            // With no valid sectors the last sector stays 0 rather than wrapping to 255.
            if (NumOfValidSectorsInBank != 0)
                LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);
        }


        /// <summary>
        /// Walks bank/sector pairs from StartBank sector 0 through GetTheNextBankSector until that
        /// returns null. The sequence number i rises for every sector visited, including sectors
        /// skipped for having no words, so packet numbers can have gaps.
        /// </summary>
        public override IEnumerable<TablePacket> GetTablePackets()
        {
            byte bankNumber = (byte)StartBank;
            byte sectorNumber = 0;
            List<TablePacket> packetList = new List<TablePacket>();
            Tuple<byte, byte> previousBankSectorTuple = null;

            uint i = 1;
            do
            {
                if (previousBankSectorTuple != null)
                {
                    bankNumber = previousBankSectorTuple.Item1;
                    sectorNumber = previousBankSectorTuple.Item2;
                }


                if (NumOfValidWordsInSector[sectorNumber] != 0)
                {
                    TablePacket p = new TablePacket(PanelId, ServerPacketType.UpdateFlashFloorTzTable, PanelPacketType.UpdateFlashFloorTzTable_Ack, PanelPacketType.UpdateFlashFloorTzTable_Nack, i);
                    // The four header bytes are the bank, the sector, the total number of valid
                    // sectors, and this sector's word count.
                    byte[] payloadHeaderByte = new byte[] { bankNumber, sectorNumber, NumOfValidSectorsInBank, NumOfValidWordsInSector[sectorNumber] };

                    p.InitPayloadBuffer(payloadHeaderByte.Length, NumOfValidWordsInSector[sectorNumber] * 2);

                    // Each sector is 256 bytes of the image and each word is 2 bytes, so sector 2
                    // with 10 words copies bytes 512-531.
                    byte[] array = new byte[NumOfValidWordsInSector[sectorNumber] * 2];
                    for (int j = 0; j < array.Length; j++)
                        array[j] = TableRawByte[(sectorNumber << 8) + j];

                    p.SetPayloadHeader(payloadHeaderByte);
                    p.SetPayload(array);
                    p.SetPacketIdentifiers(i, bankNumber, sectorNumber);
                    packetList.Add(p);
                }

                Tuple<byte, byte> currentBankSectorTuple = GetTheNextBankSector(bankNumber, sectorNumber);
                // Stops an endless loop if the next pair repeats the previous one.
                if (currentBankSectorTuple != null && previousBankSectorTuple != null && currentBankSectorTuple.Item1 == previousBankSectorTuple.Item1 && currentBankSectorTuple.Item2 == previousBankSectorTuple.Item2)
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");

                previousBankSectorTuple = currentBankSectorTuple;
                i++;
            }
            while (previousBankSectorTuple != null);

            return packetList;
        }
        #endregion
    }
}
