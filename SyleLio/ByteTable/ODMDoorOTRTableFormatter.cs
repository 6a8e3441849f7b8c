/*
 * Builds an OTR table starting at bank 118 from ordered entries and turns it into per-sector
 * TablePackets. PopulateDataArray packs 12-byte records back to back into the inherited
 * TableRawByte and sets the sector counters. GetTablePackets walks banks and sectors from that
 * state, so it must run afterwards. Start and stop times become whole seconds since 1 January 2000
 * in the site's time zone via DateTimeToString.
 */
using ProtectorNet.Controllers;
using ProtectorNet.Db;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.ByteTable
{
    public class ODMDoorOTRTableFormatter : OneBankTableFormatter<ODMDoorOTRTable, ODMDoorOTRTableCollection>
    {
        public ODMDoorOTRTableFormatter(uint panelId) : base(panelId)
        {
        }

        public override int StartBank => 118;

        public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, ODMDoorOTRTableCollection data)
        {
            UInt32 idx = 0;
            UInt32 StartTime, FinishTime;
            int LastIndex, i;
            // Counts the records written per door, indexed by DoorNum 0-7; a door's entries beyond
            // its 32nd written record are dropped.
            UInt32[] lastUnlockArrayIndex = new UInt32[8];
            Array.Clear(lastUnlockArrayIndex, 0, lastUnlockArrayIndex.Length);

            var dataArray = data.AsOrdered().ToArray();
            LastIndex = dataArray.Length;

            for (i = 0; i < LastIndex; ++i)
            {
                if (dataArray[i].DoorNum >= 8)
                    continue;

                if (lastUnlockArrayIndex[dataArray[i].DoorNum] >= 32)
                    continue;
                StartTime = DateTimeToString(dataArray[i].StartTime, siteTimeZone);
                FinishTime = DateTimeToString(dataArray[i].StopTime, siteTimeZone);
                // Subtracting one second makes FinishTime the last covered second. An entry whose
                // stop is not after its start then fails the next check and is skipped, for
                // example when start and stop are both 10:00:00.
                FinishTime--;
                if (StartTime > FinishTime)
                    continue;
                // Record layout is a status byte (0xFF for a placeholder, else 0xFE), then mode,
                // door, a 0xFF filler, and the start and finish times, each lowest byte first. For
                // example, 0x01020304 is written as 04 03 02 01.
                TableRawByte[idx++] = dataArray[i].IsPlaceHolder ? (byte)0xFF : (byte)0xFE;
                TableRawByte[idx++] = (byte)dataArray[i].Mode;
                TableRawByte[idx++] = Convert.ToByte(dataArray[i].DoorNum);
                TableRawByte[idx++] = 0xFF;
                TableRawByte[idx++] = (byte)(StartTime);
                TableRawByte[idx++] = (byte)(StartTime >> 8);
                TableRawByte[idx++] = (byte)(StartTime >> 16);
                TableRawByte[idx++] = (byte)(StartTime >> 24);
                TableRawByte[idx++] = (byte)(FinishTime);
                TableRawByte[idx++] = (byte)(FinishTime >> 8);
                TableRawByte[idx++] = (byte)(FinishTime >> 16);
                TableRawByte[idx++] = (byte)(FinishTime >> 24);
                // Only records actually written count toward the door's limit, because skipped
                // entries never reach this line.
                lastUnlockArrayIndex[dataArray[i].DoorNum]++;
            }

            // The sector count from the filled image may be revised by MakeBridgeBetweenSectors,
            // and the last sector becomes that count minus one, or 0 when it is zero.
            NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);

            NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);
            i = StartBank;
            LastSectorNumberOfTheLastBank = 0;
            if (NumOfValidSectorsInBank != 0)
                LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);
        }

        public override IEnumerable<TablePacket> GetTablePackets()
        {
            byte bank = (byte)StartBank, sector = 0;
            List<TablePacket> ret = new List<TablePacket>();
            Tuple<byte, byte> lastIndex = null;
            UInt32 TransactionId = 1;
            do
            {
                if (lastIndex != null)
                {
                    bank = lastIndex.Item1;
                    sector = lastIndex.Item2;
                }

                // Empty sectors send nothing but still use up a TransactionId. Each payload is
                // word count * 2 bytes from offset sector * 256.
                if (NumOfValidWordsInSector[sector] != 0)
                {
                    TablePacket p = new TablePacket(PanelId, (ServerPacketType)0x59
                        , (PanelPacketType)0x62
                        , (PanelPacketType)0x63
                        , TransactionId);

                    byte[] packet_header = new byte[4] { bank, sector, NumOfValidSectorsInBank, NumOfValidWordsInSector[sector] };
                    p.InitPayloadBuffer(packet_header.Length, NumOfValidWordsInSector[sector] * 2);

                    byte[] data = new byte[NumOfValidWordsInSector[sector] * 2];

                    for (int i = 0; i < data.Length; i++)
                    {
                        data[i] = TableRawByte[(sector << 8) + i];
                    }

                    p.SetPayloadHeader(packet_header);
                    p.SetPayload(data);
                    p.SetPacketIdentifiers(TransactionId, bank, sector);
                    ret.Add(p);
                }

                var nextBankAndSector = GetTheNextBankSector(bank, sector);

                // Guards against a next position equal to the current one, which would loop
                // forever; iteration ends when GetTheNextBankSector returns null.
                if (nextBankAndSector != null && lastIndex != null && nextBankAndSector.Item1 == lastIndex.Item1 && nextBankAndSector.Item2 == lastIndex.Item2)
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");

                lastIndex = nextBankAndSector;
                TransactionId++;
            } while (lastIndex != null);

            return ret;
        }

        /// <summary>
        /// Converts a UTC or unspecified-kind DateTime to site local time and returns whole seconds
        /// since midnight 1 January 2000, dropping fractions. For example, 2 January 2000 00:00:30
        /// local gives 86430. ConvertTimeFromUtc throws ArgumentException for a Local-kind value.
        /// </summary>
        private UInt32 DateTimeToString(DateTime dateTime, TimeZoneInfo siteTimeZone)
        {
            long _20000101 = DateTime.Parse("1/1/2000 0:0:0 AM").Ticks;
            dateTime = TimeZoneInfo.ConvertTimeFromUtc(dateTime, siteTimeZone);
            var diff = dateTime.Ticks - DateTime.Parse("1/1/2000 0:0:0 AM").Ticks;
            return (UInt32)(diff / TimeSpan.TicksPerSecond);
        }
    }
}
