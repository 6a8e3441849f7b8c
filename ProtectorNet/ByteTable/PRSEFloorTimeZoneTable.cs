/*
 * Builds a weekly schedule table for elevator floor relays and packs it into packets for the
 * panel. The collection's panelId constructor fills every expander and relay pair from 1 to 8.
 * Pairs with no entries get a No Access entry at midnight on all seven days, and Validate limits
 * each relay-day to 8 spans. PopulateDataArray must run before GetTablePackets. It writes the
 * entries into TableRawByte in AsOrdered order and sets the sector counts that GetTablePackets
 * then walks sector by sector.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;

namespace ProtectorNet.ByteTable
{
    public class PRSEFloorTimeZoneTableFormatter : PRSOneBankTableFormatter<PRSEFloorTimeZoneTable, PRSEFloorTimeZoneTableCollection>
    {
        #region Constructors

        public PRSEFloorTimeZoneTableFormatter(uint panelId)
            : base(panelId)
        {
        }
        #endregion
        public override int StartBank
        {
            // The fixed bank for this table: GetTablePackets starts here and PopulateDataArray
            // records it as LastBankNumber.
            get { return 408; }
        }
        
        
        /// <summary>
        /// Each relay index owns 7 * 32 = 224 bytes, one 32-byte block per day starting with Sunday
        /// (0), and each entry takes 3 bytes: hour, minute and span state. Example: index 2 on
        /// Tuesday starts at 2 * 224 + 2 * 32 = 512, so its first span fills bytes 512 to 514 and
        /// its second fills 515 to 517. Eight spans use 24 of a day's 32 bytes.
        /// </summary>
        public override void PopulateDataArray(System.Guid tenantId,Customer customer, TimeZoneInfo siteTimeZone,PRSEFloorTimeZoneTableCollection data)
        {
            uint inByteLocation = 0;
            // d[0] is read below, so data must hold at least one entry; the panelId constructor
            // always adds entries for 64 relays.
            var d = data.AsOrdered().ToArray();
            int count = d.Length;
            // Preset to the first relay's Sunday block, because lastDayOfWeek starts at 0 and a
            // leading Sunday entry does not enter the reset branch below.
            inByteLocation = (uint)(d[0].Index * 7 * 32);

            uint lastDayOfWeek = 0;
            for (int i = 0; i < count; i++)
            {
                // The int day goes through its string form into DayOfWeek and back to a number, so
                // 3 becomes "3", then Wednesday, then 3.
                uint currentDayOfWeek = Convert.ToUInt32(Enum.Parse(typeof(DayOfWeek),d[i].DayOfWeek.ToString()));

                // The write position only jumps when the day or relay changes, so entries must
                // arrive sorted by index, day, hour and minute, as AsOrdered gives them.
                if (currentDayOfWeek != lastDayOfWeek || (i > 0 && d[i].Index != d[i - 1].Index))
                {
                    // Relay indexes of 64 and above have no block in the table and are skipped.
                    if (d[i].Index >= 64)
                    {
                        continue;
                    }

                    lastDayOfWeek = currentDayOfWeek;

                    inByteLocation = (uint)(d[i].Index * 7 * 32);
                    inByteLocation += (lastDayOfWeek*32);
                }
 
                // Each write advances inByteLocation, so the next span on the same day lands in
                // the following 3 bytes.
                TableRawByte[inByteLocation++] = (byte)(d[i].Hour);
                TableRawByte[inByteLocation++] = (byte)d[i].Min;
                TableRawByte[inByteLocation++] = (byte)d[i].TimeSpanState;
            }

            // Per-sector word counts and the valid sector count are derived from the filled buffer
            // and kept for GetTablePackets; the bridging call's result replaces the sector count.
            NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);
            NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector,
                NumOfValidSectorsInBank);

            // The table always ends in this bank; the last sector is one below the valid sector
            // count, or 0 when there are none.
            LastBankNumber = (ushort)StartBank;
            LastSectorNumberOfTheLastBank = 0;
            if (NumOfValidSectorsInBank > 0)
                LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);
        }


        /// <summary>
        /// Starts at sector 0 of StartBank and asks GetTheNextBankSector for each next position
        /// until it returns null. Each sector with valid words yields one SendTableData packet.
        /// commandSeqNo rises on every step, including empty sectors that are skipped, so sequence
        /// numbers in the list can have gaps.
        /// </summary>
        public override IEnumerable<TablePacket> GetTablePackets()
        {
            ushort startingBank = (ushort)StartBank;
            byte startingSectorNumber = (byte)0;

            List<TablePacket> tablePackets = new List<TablePacket>();
            Tuple<ushort, byte> lastBankAndSector = null;
            uint commandSeqNo = 1;
            do
            {
                if (lastBankAndSector != null)
                {
                    startingBank = lastBankAndSector.Item1;
                    startingSectorNumber = lastBankAndSector.Item2;
                }
                if (NumOfValidWordsInSector[startingSectorNumber] != 0)
                {
                    TablePacket tablePacket = new TablePacket(PanelId,
                        ServerPacketType.UpdateFlashFloorTzTable,
                        PanelPacketType.UpdateFlashFloorTzTable_Ack,
                        PanelPacketType.UpdateFlashFloorTzTable_Nack,
                        commandSeqNo);
                    // Five-byte header: bank low byte, bank high byte, sector number, valid sector
                    // count and this sector's word count; bank 408 gives 0x98 then 0x01.
                    byte[] lcPayloadInfo = new[]
                    {
                        (byte)startingBank, (byte)(startingBank >> 8), startingSectorNumber,
                        NumOfValidSectorsInBank, NumOfValidWordsInSector[startingSectorNumber]
                    };
                    tablePacket.InitPayloadBuffer(lcPayloadInfo.Length, (NumOfValidWordsInSector[startingSectorNumber] * 2));
                    // Words are two bytes and each sector starts 256 bytes further into
                    // TableRawByte, so sector 1 with 100 valid words copies bytes 256 to 455.
                    byte[] payload = new byte[NumOfValidWordsInSector[startingSectorNumber] * 2];
                    for (int j = 0; j < payload.Length; j++)
                    {
                        payload[j] = TableRawByte[(startingSectorNumber * 256) + j];
                    }

                    tablePacket.SetPayloadHeader(lcPayloadInfo);
                    tablePacket.SetPayload(payload);
                    tablePacket.SetPacketIdentifiers(commandSeqNo, startingBank, startingSectorNumber);

                    tablePackets.Add(tablePacket);
                }
                var bankSector = GetTheNextBankSector(startingBank, startingSectorNumber);
                // lastBankAndSector still holds the position just sent, so a match means the walk
                // would repeat forever; it stops with an exception instead.
                if (bankSector != null && lastBankAndSector != null && bankSector.Item1 == lastBankAndSector.Item1 &&
                    bankSector.Item2 == lastBankAndSector.Item2)
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");

                lastBankAndSector = bankSector;
                commandSeqNo += 1;
            } while (lastBankAndSector != null);

            return tablePackets;
        }
    }

    /// <summary>
    /// One schedule entry: from Hour:Min on DayOfWeek, the relay named by ExpanderIndex and
    /// RelayIndex takes TimeSpanState, a FloorTimeZoneMode value.
    /// </summary>
    [DataContract]
    public class PRSEFloorTimeZoneTable : IValidatableObject
    {
        #region IValidatableObject Members

        /// <summary>
        /// Validates the property values of this class
        /// </summary>
        /// <param name="validationContext"></param>
        /// <returns></returns>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Validate data here
            List<ValidationResult> result = new List<ValidationResult>();

            // Adds no checks of its own; the rules that span several entries are in the
            // collection's Validate.
            return result;
        }
        #endregion

        /// <summary>
        /// Table Index
        /// </summary>
        [Key]
        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof (Validation))]
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// Customer Id
        /// </summary>
        [Range(1, int.MaxValue)]
        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int CustomerId { get; set; }

        /// <summary>
        /// The Panel's Id
        /// </summary>
        [Range(1, int.MaxValue)]
        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int PanelId { get; set; }

        /// <summary>
        /// The Expander index is the 1 based index of the expander module that the elevator floor is attached
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int ExpanderIndex { get; set; }

        /// <summary>
        /// 1 based relay index
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int RelayIndex { get; set; }

        /// <summary>
        /// Day of week of a <see cref="PRSEFloorTimeZoneTable"/>
        /// </summary>
        [EnumDataType(typeof(DayOfWeek))]
        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int DayOfWeek { get; set; }

        /// <summary>
        /// Time Hour of a <see cref="PRSEFloorTimeZoneTable"/>
        /// </summary>
        [Range(0, 23, ErrorMessageResourceName = "AttributeRange",
            ErrorMessageResourceType = typeof(Validation))]
        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int Hour { get; set; }

        /// <summary>
        /// Time Of a <see cref="PRSEFloorTimeZoneTable"/>
        /// </summary>
        [Range(0, 59, ErrorMessageResourceName = "AttributeRange",
            ErrorMessageResourceType = typeof(Validation))]
        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int Min { get; set; }

        /// <summary>
        /// Time Span State of a <see cref="PRSEFloorTimeZoneTable"/>
        /// </summary>
        [EnumDataType(typeof(FloorTimeZoneMode))]
        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int TimeSpanState { get; set; }

        /// <summary>
        /// Computed from ExpanderIndex and RelayIndex with no setter; it picks the relay's block in
        /// the byte table and is part of the key for the per-day span count.
        /// </summary>
        [DataMember]
        public int Index { get
            {
                return ElevatorHelpers.ConvertLocalRelayIndexToGlobalIndex( ExpanderIndex,  RelayIndex);
            }
        }
    }

    public class PRSEFloorTimeZoneTableCollection : TableCollection<PRSEFloorTimeZoneTable>
    {
        #region Private Member Methods
        /// <summary>
        /// Makes seven entries, for days 0 to 6, each at 00:00 with the given mode, so a relay with
        /// no entries still has a full week in the table.
        /// </summary>
        private List<PRSEFloorTimeZoneTable> CreateGenericFloorTimeZone(
                                                                     uint panelId, 
                                                                     int expanderIndex, 
                                                                     int relayIndex
                                                                    ,FloorTimeZoneMode mode)
        {
            List<PRSEFloorTimeZoneTable> temp = new List<PRSEFloorTimeZoneTable>();
            for (int d = 0; d < 7; d++)
            {
                temp.Add(new PRSEFloorTimeZoneTable()
                {
                    PanelId = (int)panelId
                    ,ExpanderIndex = expanderIndex
                    ,RelayIndex = relayIndex
                    , Hour = 0
                    , Min = 0
                    , TimeSpanState = (byte)mode
                    , DayOfWeek = d
                });
            }
            return temp;
        }

        #endregion
        
        /// <summary>
        /// PanelId must match the first entry's value, or 0 for an empty collection. Entries are
        /// then grouped by relay index and day, and any group with more than 8 spans adds an error
        /// naming the index, day, count and limit.
        /// </summary>
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> results = new List<ValidationResult>();

            results.Add(ValidateColumnShouldbeConsistent(nameof(PRSEFloorTimeZoneTable.PanelId), a=>a.PanelId, Count> 0? this[0].PanelId :0));


            foreach (var a in this.GroupBy(a => new { a.Index, DOW = a.DayOfWeek }))
            {
                if (a.Count() > 8)   results.Add(new ValidationResult(string.Format(ByteTables.TimeZone_ExceededSpans,a.Key.Index, (DayOfWeek)a.Key.DOW,a.Count(),8)  )); //More than 8 timespans found for this day of the week


            }

            results.AddRange(ValidateChildObjects());
            return results;
        }
        public override IOrderedEnumerable<PRSEFloorTimeZoneTable> AsOrdered()
        {
            // This order keeps each relay's days together and ascending, which PopulateDataArray
            // needs to move between day blocks.
            return this.OrderBy(a => a.Index).ThenBy(a=>a.DayOfWeek).ThenBy(a=>a.Hour).ThenBy(a=>a.Min);
        }

        #region Constructors

        public PRSEFloorTimeZoneTableCollection()
        {
        }

        public PRSEFloorTimeZoneTableCollection(IEnumerable<PRSEFloorTimeZoneTable> data)
            : base(data)
        {
        }
        /// <summary>
        /// Visits expanders 1 to 8 and relays 1 to 8, which is 64 pairs. Each pair adds its own
        /// entries, or a No Access week if it has none. Entries whose expander or relay falls
        /// outside 1 to 8 are left out. Unlike the other constructors, data is not passed to the
        /// base, so only these entries are kept.
        /// </summary>
        public PRSEFloorTimeZoneTableCollection(uint panelId,IEnumerable<PRSEFloorTimeZoneTable> data)
        {
            for (int i = 1; i <= 8; i++)
            {
                for (int j = 1; j <= 8; j++)
                {
                    // Within one pair the expander and relay keys are constant, so only day, hour
                    // and minute set the order.
                    var items = data.Where(a => a.ExpanderIndex == i && a.RelayIndex == j)
                        .OrderBy(a => a.ExpanderIndex)
                        .ThenBy(a => a.RelayIndex)
                        .ThenBy(a => a.DayOfWeek)
                        .ThenBy(a => a.Hour)
                        .ThenBy(a => a.Min).ToList();
                    if (items.Count > 0)
                        Data.AddRange(items);
                    else
                        Data.AddRange(CreateGenericFloorTimeZone(panelId,i, j,FloorTimeZoneMode.Lockdown));
                }
            }
        }

        #endregion
    }
}
