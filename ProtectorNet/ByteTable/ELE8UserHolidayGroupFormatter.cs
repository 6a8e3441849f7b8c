/*
 * Packs holiday group entries into one flash bank, bank 108, with one 256-byte sector per group,
 * and turns the used sectors into update packets. PopulateDataArray writes 4 bytes per holiday and
 * sets the inherited sector and word counts through the base class helpers. GetTablePackets then
 * walks the sectors with the inherited GetTheNextBankSector, so it needs PopulateDataArray to have
 * run first.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using System.Text;
using ProtectorNet.Controllers;
using ProtectorNet.CommonActors;

namespace ProtectorNet.ByteTable
{
    public class ELE8UserHolidayGroupFormatter : OneBankTableFormatter<ELE8UserHolidayGroupTable, ELE8UserHolidayGroupTableCollection>
    {
        public override int StartBank
        {
            get
            {
                // This bank number goes into every packet header and is stored as LastBankNumber.
                return 108;
            }
        }

        public ELE8UserHolidayGroupFormatter(uint panelId) : base(panelId)
        {

        }
        public override void PopulateDataArray(Guid tenantId, ProtectorNet.Db.Customer customer, TimeZoneInfo siteTimeZone, ELE8UserHolidayGroupTableCollection data)
        {

            int i;
            var numOfEntries = data.Count;
            // utzAddress and groupIndex both start at 0, so group 0 entries are written from byte
            // 0 without a group switch.
            uint utzAddress = 0;
            uint groupIndex = 0;
            var humanReadableData = data.AsOrdered().ToArray();

            for (i = 0; i < numOfEntries; i++)
            {

                // Entries are ordered by GroupIndex, so each group's start is seen once and the
                // address jumps to its sector; for example, group 3 starts at byte 768.
                if (groupIndex != humanReadableData[i].GroupIndex)
                {
                    groupIndex = (uint)humanReadableData[i].GroupIndex;
                    utzAddress = (uint)(humanReadableData[i].GroupIndex * 256);
                }

                // Each holiday takes 4 bytes (year, month, date, time-zone index), and each keeps
                // only its low 8 bits. 64 holidays fill a sector.
                TableRawByte[utzAddress++] = (byte)humanReadableData[i].Year;
                TableRawByte[utzAddress++] = (byte)humanReadableData[i].Month;
                TableRawByte[utzAddress++] = (byte)humanReadableData[i].Date;
                TableRawByte[utzAddress++] = (byte)humanReadableData[i].TimeZoneIndex;
            }

            // The value each helper returns replaces the bank's sector count, and the second call
            // receives the count from the first.
            NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);
            NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);

            LastBankNumber = (byte)StartBank;
            LastSectorNumberOfTheLastBank = 0;
            // With no sectors counted, the last sector stays 0 rather than wrapping to 255.
            if (NumOfValidSectorsInBank != 0)
                LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);

            StringBuilder sb = new StringBuilder();

            for (i = 0; i < TableRawByte.Length; i++)
            {
                sb.Append(TableRawByte[i]);
                sb.Append(" ");
                if (i > 0 && (i + 1) % 256 == 0)
                    sb.Append(Environment.NewLine);
            }
        }

        public override IEnumerable<TablePacket> GetTablePackets()
        {
            byte bank = (byte)StartBank;
            byte sector = 0;

            var packets = new List<TablePacket>();

            Tuple<byte, byte> t = null;
            uint messageId = 1;

            do
            {
                if (t != null)
                {
                    bank = t.Item1;
                    sector = t.Item2;
                }

                // Only one bank is held, so the word count is indexed by sector alone and the
                // payload starts at sector << 8.
                if (NumOfValidWordsInSector[sector] != 0)
                {

                    var packet = new TablePacket(PanelId, ServerPacketType.UpdateFlashUserHgTable, PanelPacketType.UpdateFlashUserHgTable_Ack, PanelPacketType.UpdateFlashUserHgTable_Nack, messageId);
                    // Header: bank, sector, the bank's sector count, and the words in this sector;
                    // the payload is twice that many bytes.
                    byte[] bitmapPayload = { bank, sector, NumOfValidSectorsInBank, NumOfValidWordsInSector[sector] };
                    packet.InitPayloadBuffer(bitmapPayload.Length, (NumOfValidWordsInSector[sector] * 2));
                    byte[] payload = new byte[(NumOfValidWordsInSector[sector] * 2)];
                    for (int j = 0; j < payload.Length; j++)
                        payload[j] = TableRawByte[(sector << 8) + j];

                    packet.SetPayloadHeader(bitmapPayload);
                    packet.SetPayload(payload);
                    packet.SetPacketIdentifiers(messageId, bank, sector);
                    packets.Add(packet);
                }


                // The loop ends when GetTheNextBankSector returns null, and throws if it returns
                // the current position.
                var next = GetTheNextBankSector(bank, sector);
                if (next != null && t != null && next.Item1 == t.Item1 && next.Item2 == t.Item2)
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");
                t = next;
                messageId++;

            } while (t != null);

            return packets;
        }

    }
}
