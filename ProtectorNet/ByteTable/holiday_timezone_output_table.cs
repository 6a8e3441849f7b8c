/*
 * Builds the byte image of the holiday output time-zone table for one flash bank and splits it
 * into panel update packets. PopulateDataArray takes the records sorted by Index, Hour and Min and
 * writes each as three bytes (hour, minute, mode) into the 16-byte row picked by its Index, then
 * works out per-sector word counts. GetTablePackets must run after it, because it reads
 * TableRawByte, NumOfValidWordsInSector and NumOfValidSectorsInBank. The record class declares
 * per-field limits, and the collection checks capacity, panel-id consistency and duplicate times.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using ProtectorNet.ByteTools;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.Db;

namespace ProtectorNet.ByteTable
{
    public class PRSOutputHolidayTimeZoneTableFormatter : PRSOneBankTableFormatter<PRSOutputHolidayTimeZoneTable, PRSOutputHolidayTimeZoneTableCollection>
    {
        public override int StartBank
        {
            get { return 422; }
        }
        public PRSOutputHolidayTimeZoneTableFormatter(UInt32 panelId) : base(panelId) { }

        public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, PRSOutputHolidayTimeZoneTableCollection data)
        {
            // Loop bound; dataArray below holds the same records, only reordered.
            var capacity = data.Count;

            uint outputIndex = 0;
            var dataArray = data.AsOrdered().ToArray();

            // This keeps track of how many records have been added to the data 
            // array for each 16-byte section, so records can be properly located 
            // and indexed at send time
            var count = new uint[16];
            Array.Clear(count, 0, 16);

            for (int i = 0; i < capacity; i++)
            {
                // Writing into a specific byte of the sector array to protect
                // the integrity of the table. Each index holds at most 5 records.
                if (dataArray[i].Index >= 16)
                    continue; // skip this row now

                // At most five records fit in a row: 5 × 3 = 15 bytes, inside the 16-byte row.
                // Because records arrive sorted by Hour and Min, the five earliest times at an
                // Index are kept and later ones are dropped.
                if (count[dataArray[i].Index] >= 5)
                    continue; // skip this row now

                // Start index of this record (each NRO is exactly one 0x10 row)
                outputIndex = (uint)(dataArray[i].Index * 16);

                // Offset of this record in the 0x10 row
                // count[Index] stores how many records have been written at this Index
                outputIndex += count[dataArray[i].Index] * 3;

                // Worked example: the third record at Index 2 has count 2, so its bytes go to 2 ×
                // 16 + 2 × 3 = 38, 39 and 40. Hour (0–23) and Min (0–59) fit a byte unchanged.
                TableRawByte[outputIndex++] = (byte)dataArray[i].Hour;
                TableRawByte[outputIndex++] = (byte)dataArray[i].Min;
                TableRawByte[outputIndex++] = (byte)dataArray[i].Mode;

                // Bumped only after writing, so the next record at this Index lands three bytes
                // further along.
                count[dataArray[i].Index]++;
            }

            // Both base helpers are passed the per-sector word array that GetTablePackets later
            // reads to decide which sectors to send and how many bytes to copy.
            NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);
            NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);

            //defining  the Last Bank number and LastSectorNumberOfTheLastBank
            LastBankNumber = (ushort)(StartBank);
            // With no valid sectors the last sector stays 0; otherwise it is the count minus one,
            // e.g. 3 valid sectors gives sector 2.
            LastSectorNumberOfTheLastBank = 0;
            if (NumOfValidSectorsInBank != 0)
                LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);
        }


        /// <summary>
        /// Walks bank and sector positions from StartBank sector 0, using GetTheNextBankSector,
        /// until that returns null. It emits one packet per sector that has valid words.
        /// </summary>
        public override IEnumerable<TablePacket> GetTablePackets()
        {
            var nextBankNo = (ushort)(StartBank);
            byte nextSectorNo = 0;
            var packetList = new List<TablePacket>();
            Tuple<ushort, byte> currBankSector = null;
            // Packet index grows once per visited position, including skipped empty sectors, so
            // packet numbers can have gaps.
            uint index = 1;
            do
            {
                if (currBankSector != null)
                {
                    // Item1/2 are the current bank and sector.
                    nextBankNo = currBankSector.Item1;
                    nextSectorNo = currBankSector.Item2;
                }

                // Sectors with no valid words produce no packet, but the walk still moves past
                // them.
                if (NumOfValidWordsInSector[nextSectorNo] != 0)
                {
                    var packet = new TablePacket(PanelId,
                        ServerPacketType.UpdateFlashOutputHtzTable,
                        PanelPacketType.UpdateFlashOutputHtzTable_Ack,
                        PanelPacketType.UpdateFlashOutputHtzTable_Nack,
                        index);

                    // Five-byte header: bank number low byte then high byte (422 is 0x01A6, giving
                    // 0xA6, 0x01), sector, valid sectors in the bank, and word count for this
                    // sector.
                    var payloadHeaderBytes = new byte[] { (byte)nextBankNo,
                        (byte)(nextBankNo >> 8),
                        nextSectorNo,
                        NumOfValidSectorsInBank,
                        NumOfValidWordsInSector[nextSectorNo]
                    };

                    packet.InitPayloadBuffer(payloadHeaderBytes.Length,
                        NumOfValidWordsInSector[nextSectorNo] * 2);


                    // Payload is word count × 2 bytes from the sector's 256-byte slice of
                    // TableRawByte. For example, sector 1 with 10 words copies bytes 256–275.
                    var bytesToCopy = new byte[NumOfValidWordsInSector[nextSectorNo] * 2];
                    for (var i = 0; i < bytesToCopy.Length; i++)
                    {
                        bytesToCopy[i] = TableRawByte[(nextSectorNo * 256) + i];
                    }

                    packet.SetPayloadHeader(payloadHeaderBytes);
                    packet.SetPayload(bytesToCopy);
                    packet.SetPacketIdentifiers(index, nextBankNo, nextSectorNo);
                    packetList.Add(packet);
                }

                var current = GetTheNextBankSector(nextBankNo, nextSectorNo);

                // Stops the loop with an exception if the next position repeats the previous one,
                // which would otherwise never reach null.
                if (current != null && currBankSector != null && current.Item1 == currBankSector.Item1 && current.Item2 == currBankSector.Item2)
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");

                currBankSector = current;
                index++;
            } while (currBankSector != null);

            return packetList;
        }

    }

    /// <summary>
    /// One holiday time-zone entry. Validate adds no object-level results, so checks come only from
    /// the attributes.
    /// </summary>
    [DataContract]
    public class PRSOutputHolidayTimeZoneTable : IValidatableObject
    {
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            return new List<ValidationResult>();
        }

        [Key]
        [Range(1, Int32.MaxValue)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int CustomerId { get; set; }

        [Range(1, Int32.MaxValue)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int PanelId { get; set; }


        /// <summary>
        /// Validation accepts 0–49, but PopulateDataArray only writes rows 0–15 and skips higher
        /// Index values.
        /// </summary>
        [Key]
        [Column(Order = 2)]
        [Range(0d, 49d)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public long Index { get; set; }

        [Key]
        [Column(Order = 3)]
        [Range(0, 23, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int Hour { get; set; }

        [Key]
        [Column(Order = 4)]
        [Range(0, 59, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int Min { get; set; }

        /// <summary>
        /// Must be a value of OutputTimeZoneMode. It is written to the table as a single byte.
        /// </summary>
        [EnumDataType(typeof(OutputTimeZoneMode))]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int Mode { get; set; }
    }


    public class PRSOutputHolidayTimeZoneTableCollection : TableCollection<PRSOutputHolidayTimeZoneTable>
    {
        /// <summary>
        /// Checks that there are at most 250 records and that every PanelId equals the first
        /// record's; an empty collection compares against 0. It flags duplicate Index, Hour and Min
        /// combinations by joining the three, each padded to four digits: (1, 12, 5) becomes
        /// "000100120005". Mode is not part of that key.
        /// </summary>
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var result = new List<ValidationResult>();

            result.Add(ValidateMaxCapacity(250));

            //validate all PanelIds are the same
            result.Add(ValidateColumnShouldbeConsistent(nameof(PRSOutputHolidayTimeZoneTable.PanelId), a => a.PanelId, (Count > 0) ? this[0].PanelId : 0));

            // check for duplicates
            if (this.Select(a => a.Index.ToString("D4") + a.Hour.ToString("D4") + a.Min.ToString("D4")).GroupBy(i => i).Where(g => g.Count() > 1).Any())
                result.Add(new ValidationResult(ByteTables.TimeZone_DuplicateEntry, new List<string>() { nameof(PRSOutputHolidayTimeZoneTable.Index), nameof(PRSOutputHolidayTimeZoneTable.Hour), nameof(PRSOutputHolidayTimeZoneTable.Min) }));
            else
                result.Add(ValidationResult.Success);

            // Per-record attribute results are appended after the collection-level checks.
            result.AddRange(ValidateChildObjects());

            return result;
        }

        public override IOrderedEnumerable<PRSOutputHolidayTimeZoneTable> AsOrdered()
        {
            // The formatter depends on this order to write each row's entries by time.
            return this.OrderBy(a => a.Index).ThenBy(a => a.Hour).ThenBy(a => a.Min);
        }

        public PRSOutputHolidayTimeZoneTableCollection()
        {
        }

        /// <summary>
        /// Unlike the panel-id constructor, this one adds no default record when data is empty.
        /// </summary>
        public PRSOutputHolidayTimeZoneTableCollection(IEnumerable<PRSOutputHolidayTimeZoneTable> data)
            : base(data)
        {
        }

        public PRSOutputHolidayTimeZoneTableCollection(uint panelId, IEnumerable<PRSOutputHolidayTimeZoneTable> data)
            : base(data)
        {
            // Insert a default record if data is empty
            if (this.Data.Count == 0)
            {
                // Guarantees at least one record, written as zeros in the first three bytes of row
                // 0.
                this.Data.Add(new PRSOutputHolidayTimeZoneTable()
                {
                    PanelId = (int)panelId,
                    Index = 0,
                    Hour = 0,
                    Min = 0,
                    Mode = 0
                });
            }
        }

    }

}
