/*
 * Builds the byte image of the weekly output time-zone table for one flash bank and splits it into
 * panel update packets. The collection constructors that take data give each record an Index that
 * advances whenever TimeZoneId changes in stored order. PopulateDataArray writes the records
 * sorted by TimeZoneId, day, hour and minute, grouped by Index and then by day, as three bytes
 * each (hour, minute, state). GetTablePackets then sends each non-empty sector with a five-byte
 * bank and sector header, the same as the holiday table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using ProtectorNet.ByteTools;
using ProtectorNet.Controllers;
using ProtectorNet.Lang;
using ProtectorNet.Db;

namespace ProtectorNet.ByteTable
{
    public class PRSOutputTimeZoneTableFormatter : PRSOneBankTableFormatter<PRSOutputTimeZoneTable, PRSOutputTimeZoneTableCollection>
    {
        public override int StartBank
        {
            get { return 403; }
        }

        public PRSOutputTimeZoneTableFormatter(UInt32 panelId) : base(panelId) { }

        public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, PRSOutputTimeZoneTableCollection data)
        {
            var tzArray = data.AsOrdered().ToArray();

            // The stream wraps TableRawByte itself, so every byte written lands directly in the
            // table buffer.
            using (var ms = new MemoryStream(TableRawByte))
            {
                ByteWriter.WriteTo(ms, true, writer =>
                {
                    writer.MoveToPos(0);
                    // Each Index group is given 336 bytes, split into seven day partitions of 48
                    // (7 × 48 = 336). The 11-span limit in Validate needs 11 × 3 = 33 bytes, which
                    // fits in 48.
                    writer.PartitionBy(tzArray.GroupBy(a => a.Index), 336, (tzItems, outerIndex) =>
                    {
                        // Days 0–6 are always enumerated, so a day with no spans still gets its
                        // own partition and keeps later days at fixed positions.
                        writer.PartitionBy(Enumerable.Range(0, 7).Select(day => tzItems.Where(a => a.DayOfWeek == day)), 48, (dailyItems, index) =>
                        {
                            foreach (var item in dailyItems)
                            {
                                writer.WriteByte(item.Hour);
                                writer.WriteByte(item.Min);
                                writer.WriteByte(item.TimeSpanState);
                            }
                        });
                    });
                }, $"PRS_OutputTZ_{PanelId}");
            }

            // Same sector accounting as PopulateDataArray in the holiday table, starting from the
            // bytes just written.
            NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);
            NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);

            //defining  the Last Bank number and LastSectorNumberOfTheLastBank
            LastBankNumber = (ushort)(StartBank);
            // For example, 2 valid sectors give last sector 1; with none it remains 0.
            LastSectorNumberOfTheLastBank = 0;
            if (NumOfValidSectorsInBank != 0)
                LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);
        }


        /// <summary>
        /// Same walk as the holiday formatter; only the server and panel packet types differ.
        /// </summary>
        public override IEnumerable<TablePacket> GetTablePackets()
        {
            var nextBankNo = (ushort)(StartBank);
            byte nextSectorNo = 0;
            var packetList = new List<TablePacket>();
            Tuple<ushort, byte> currBankSector = null;
            uint index = 1;
            do
            {
                if (currBankSector != null)
                {
                    // Item1/2 are the current bank and sector.
                    nextBankNo = currBankSector.Item1;
                    nextSectorNo = currBankSector.Item2;
                }

                if (NumOfValidWordsInSector[nextSectorNo] != 0)
                {
                    var packet = new TablePacket(PanelId,
                        ServerPacketType.UpdateFlashOutputTzTable,
                        PanelPacketType.UpdateFlashOutputTzTable_Ack,
                        PanelPacketType.UpdateFlashOutputTzTable_Nack,
                        index);

                    var payloadHeaderBytes = new byte[] { (byte)nextBankNo,
                        (byte)(nextBankNo >> 8),
                        nextSectorNo,
                        NumOfValidSectorsInBank,
                        NumOfValidWordsInSector[nextSectorNo]
                    };

                    packet.InitPayloadBuffer(payloadHeaderBytes.Length,
                        NumOfValidWordsInSector[nextSectorNo] * 2);


                    var bytesToCopy = new byte[NumOfValidWordsInSector[nextSectorNo] * 2];
                    for (var i = 0; i < bytesToCopy.Length; i++)
                    {
                        // Copies from the start of the sector's 256-byte slice, two bytes per
                        // valid word.
                        bytesToCopy[i] = TableRawByte[(nextSectorNo * 256) + i];
                    }

                    packet.SetPayloadHeader(payloadHeaderBytes);
                    packet.SetPayload(bytesToCopy);
                    packet.SetPacketIdentifiers(index, nextBankNo, nextSectorNo);
                    packetList.Add(packet);
                }

                var current = GetTheNextBankSector(nextBankNo, nextSectorNo);

                // A repeated bank and sector would loop forever, so it throws instead.
                if (current != null && currBankSector != null && current.Item1 == currBankSector.Item1 && current.Item2 == currBankSector.Item2)
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");

                currBankSector = current;
                index++;
            } while (currBankSector != null);

            return packetList;
        }

    }
    //end of class PRSOutputTimeZoneTableFormatter



    [DataContract]
    public class PRSOutputTimeZoneTable : IValidatableObject
    {
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            return new List<ValidationResult>();
        }

        public int CustomerId { get; set; }
        public int PanelId { get; set; }
        public int DayOfWeek { get; set; }
        public int Hour { get; set; }

        public int Min { get; set; }
        public int TimeSpanState { get; set; }
        public int TimeZoneId { get; set; }
        /// <summary>
        /// Not taken from input; PopulateIndexValues overwrites it from TimeZoneId.
        /// </summary>
        public int Index { get; set; }
    }


    public class PRSOutputTimeZoneTableCollection : TableCollection<PRSOutputTimeZoneTable>
    {
        /// <summary>
        /// Walks Data in stored order, not sorted order, and starts a new Index each time
        /// TimeZoneId differs from the previous record. TimeZoneIds 7, 7, 9, 7 get Index 0, 0, 1,
        /// 2, so a TimeZoneId split across the list gets two indexes.
        /// </summary>
        private void PopulateIndexValues()
        {
            var index = 0;
            var last = -1;
            foreach (var item in Data)
            {
                if (last == -1)
                    last = item.TimeZoneId;
                else if (last != item.TimeZoneId)
                {
                    last = item.TimeZoneId;
                    index++;
                }
                item.Index = index;
            }
        }

        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var result = new List<ValidationResult>();

            //validate all PanelIds are the same
            result.Add(ValidateColumnShouldbeConsistent(nameof(PRSOutputTimeZoneTable.PanelId), a => a.PanelId, (Count > 0) ? this[0].PanelId : 0));

            // ensure we don't send any time zones that exceed max capacity
            foreach (var tz in this.GroupBy(a => new { a.Index, DOW = a.DayOfWeek }))
            {
                // Eleven spans per Index and day is the limit; one more is reported, naming the
                // index, the day, the count found and the limit.
                if (tz.Count() > 11)
                {
                    result.Add(new ValidationResult(string.Format(
                        ByteTables.TimeZone_ExceededSpans,
                        tz.Key.Index,
                        (DayOfWeek)tz.Key.DOW,
                        tz.Count(),
                        11)));
                }
            }

            // Per-record results are appended after the group checks.
            result.AddRange(ValidateChildObjects());

            return result;
        }

        public override IOrderedEnumerable<PRSOutputTimeZoneTable> AsOrdered()
        {
            // Sorting by TimeZoneId matches how Index was assigned when input is already grouped
            // by TimeZoneId.
            return this.OrderBy(a => a.TimeZoneId).ThenBy(a => a.DayOfWeek).ThenBy(a => a.Hour).ThenBy(a => a.Min);
        }

        /// <summary>
        /// No data is given here, so no Index values are assigned.
        /// </summary>
        public PRSOutputTimeZoneTableCollection()
        {
        }

        public PRSOutputTimeZoneTableCollection(IEnumerable<PRSOutputTimeZoneTable> data)
            : base(data)
        {
            PopulateIndexValues();
        }

        /// <summary>
        /// Index assignment is the same as in the data-only constructor.
        /// </summary>
        public PRSOutputTimeZoneTableCollection(UInt32 panelId, IEnumerable<PRSOutputTimeZoneTable> data)
            : base(data)
        {
            PopulateIndexValues();
        }
    }
}
