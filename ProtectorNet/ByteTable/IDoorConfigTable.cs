/*
 * Defines door configuration rows and their collection with validation rules, and formats door
 * holiday time-zone rows into a raw byte table split into panel flash packets. Configuration rows
 * check themselves through data-annotation ranges plus a reader-number check, while the collection
 * adds checks across rows such as door capacity, unique door numbers and a shared panel id. For
 * holiday time zones, PopulateDataArray must run before GetTablePackets, because it fills
 * TableRawByte and the per-sector word counts that the packet walk reads. The two formatter
 * methods share the TableRawByte buffer and the sector bookkeeping fields.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.ByteTools;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace ProtectorNet.ByteTable
{
    #region PRSD Door Miscellaneous

    // Config
    
    [DataContract]
    public class PRSDDoorConfigTable : IValidatableObject
    {        
        /// <summary>
        /// Adds the cross-field rule that the annotations cannot express. It reports a single
        /// result, attached to both reader members, when the inside and outside readers share a
        /// number.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();

            // The null check on InsideReaderNum lets a door have no readers at all: two nulls
            // pass. For example, Inside = 3 and Outside = 3 fails, while Inside = 3 and Outside =
            // null passes, because the lifted comparison of 3 with null is false.
            if (InsideReaderNum != null && InsideReaderNum == OutsideReaderNum)
                results.Add(new ValidationResult(Lang.ByteTables.Door_DuplicateReaderNum, new[] { "InsideReaderNum", "OutsideReaderNum" }));           

            return results;
        }

        [Range(1, Int32.MaxValue)]
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public int CustomerId { get; set; }

        /// <summary>
        /// DoorNum stays within 0 to 7, which matches the collection's capacity of 8 and its
        /// uniqueness check on this column. Together they allow at most one row per door slot.
        /// </summary>
        [Range(0d, 7d)]
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public int DoorNum { get; set; }

        /// <summary>
        /// DeviceId is the entity key for this row, while CustomerId and PanelId are only
        /// range-checked.
        /// </summary>
        [Key]
        [Range(1, Int32.MaxValue)]
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public int DeviceId { get; set; }

        [Range(1, Int32.MaxValue)]
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public int PanelId { get; set; }

        [Range(0d, 7d)]
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public int TimeZoneIndex { get; set; }

        [Range(0d, 7d)]
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public int HolidayGroupIndex { get; set; }

        /// <summary>
        /// UnlockDelay and UnlockTime share the 10 to 600 range. The handicap and held-open values
        /// below each have their own bounds, so a new limit must be changed on the attribute of
        /// each property.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [Range(10, 600, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        public int UnlockDelay { get; set; }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [Range(10, 600, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        public int UnlockTime { get; set; }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [Range(1, 10, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        public int HandicapUnlockDelay { get; set; }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [Range(1, 2000, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        public int HandicapUnlockTime { get; set; }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [Range(10, 3000, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        public int AllowedHeldOpenTime { get; set; }

        /// <summary>
        /// Both reader numbers are nullable and limited to 0 to 15. A null value passes
        /// RangeAttribute, so a missing reader is not flagged by the range check.
        /// </summary>
        [Range(0d, 15d)]
        [DataMember]
        public byte? OutsideReaderNum { get; set; }

        [Range(0d, 15d)]
        [DataMember]
        public byte? InsideReaderNum { get; set; }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public bool DisableForcedOpen { get; set; }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public bool DisableHeldOpen { get; set; }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public bool DisableForcedOpenBuzzer { get; set; }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public bool DisableHeldOpenBuzzer { get; set; }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public bool DisableUnlockByMotion { get; set; }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public bool DisableForcedOpenBuzzerStoppedByDoorClose { get; set; }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public bool DisableHeldOpenBuzzerStoppedByDoorClose { get; set; }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public bool DisableLockAfterDoorOpen { get; set; }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public bool HandicapOpenerExists { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        public bool DualCredentialFirstCardMustBeSupervisor { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        public bool PlaySoundOnDoorOpen { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        public bool AutoOpenerNotOpenedWithCard { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        public bool AutoOpenerOpenWithRex { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        public bool AutoOpenerOpenWithMotion { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        public bool DoNotUnlockOnEmergencyAlarm { get; set; }

        [DataMember]
        public byte? AperioAddress { get; set; }

        /// <summary>
        /// APBTimeOut is limited to 0 to 255 when set, and null is accepted by the range check.
        /// EnableAPBTimeOut is a separate flag and is not tied to this value by any shown
        /// validation.
        /// </summary>
        [Range(0, 255, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        public int? APBTimeOut { get; set; }       

        [DataMember]
        public bool EnableAPBTimeOut { get; set; }

        [DataMember]
        public bool ResetAPBDaily { get; set; }

        [DataMember]
        public Int32 ResetAPBOnHour { get; set; }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public bool EnableAPB { get; set; }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public bool APBReportUserLocation { get; set; }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public bool APBIgnoreDoorContact { get; set; }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public bool APBSoft { get; set; }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public bool APBExcludeSecurity { get; set; }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public bool APBExcludeSupervisor { get; set; }

        [DataMember]
        public int? InsideAreaNumber { get; set; }    

        [DataMember]
        public int? OutsideAreaNumber { get; set; }

        [DataMember]
        public bool DoNotUnlockIfPairedDoorOpen { get; set; }

        [DataMember]
        public int RexTimeout { get; set; }

        [DataMember]
        public int? KeepDoorUnlockedWhileInputActive { get; set; }

        [DataMember]
        public bool SmartPowerControl { get; set; }

        [DataMember]
        public bool UseGlobalBuzzer { get; set; }

        [DataMember]
        public bool ComplyWithAlarmControl { get; set; }

        [DataMember]
        public int? DefaultSecurityLevel { get; set; }

        [DataMember]
        public int REXUnlockTime { get; set; }

        [DataMember]
        public bool SuppressMotionOnDoorOpen { get; set; }

        [DataMember]
        public bool EnableHeldOpenInPublicMode { get; set; }

        [DataMember]
        public bool DisableHeldOpenPreWarning { get; set; }

        /// <summary>
        /// Both held-open buzzer durations use the HeldOpenDuration type and carry no annotations
        /// of their own, so no range is enforced on them here.
        /// </summary>
        [DataMember]
        public HeldOpenDuration HeldOpenBuzzerTime { get; set; }

        [DataMember]
        public HeldOpenDuration HeldOpenPublicBuzzerTime { get; set; }
    }

    /// <summary>
    /// Holds the door configuration rows for one panel and adds validation that depends on the
    /// whole set rather than a single row.
    /// </summary>
    public class PRSDDoorConfigTableCollection : TableCollection<PRSDDoorConfigTable>
    {
        /// <summary>
        /// Collects the results of each collection-level check, then appends the per-row results
        /// from ValidateChildObjects, which include the reader-number rule above.
        /// </summary>
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();

            // Caps the collection at 8 rows, one for each DoorNum value from 0 to 7.
            results.Add(ValidateMaxCapacity(8));
            results.Add(ValidateUniqueColumn("DoorNum", a => a.DoorNum));
            // Uses the first row's PanelId as the expected value for every row. An empty
            // collection passes 0 instead of indexing, which avoids reading this[0] when there are
            // no rows.
            results.Add(ValidateColumnShouldbeConsistent("PanelId", a => a.PanelId, Count > 0 ? this[0].PanelId : 0));
            results.AddRange(ValidateChildObjects());

            return results;
        }

        /// <summary>
        /// Sorts the rows by door number, so door 0 comes first no matter what order the rows were
        /// added in.
        /// </summary>
        public override IOrderedEnumerable<PRSDDoorConfigTable> AsOrdered()
        {
            return this.OrderBy(a => a.DoorNum);
        }

        public PRSDDoorConfigTableCollection() { }

        public PRSDDoorConfigTableCollection(IEnumerable<PRSDDoorConfigTable> data) : base(data) { }

        /// <summary>
        /// When the supplied data is empty, adds one placeholder row for door 0 on the given panel.
        /// The collection therefore always holds at least one row after this constructor runs.
        /// </summary>
        public PRSDDoorConfigTableCollection(uint panelId, IEnumerable<PRSDDoorConfigTable> data) : base(data)
        {
            if (Data.Count == 0)
                Data.Add(new PRSDDoorConfigTable
                {
                    DeviceId = 0,
                    DoorNum = 0,
                    HolidayGroupIndex = -1,
                    TimeZoneIndex = -1,
                    PanelId = (int)panelId,                    
                });
        }
    }
    #endregion

    #region PRSD Holiday Time Zones

    /// <summary>
    /// Writes holiday time-zone rows into a single bank starting at StartBank, then splits the
    /// filled buffer into one TablePacket for each sector that holds data.
    /// </summary>
    public class PRSDDoorHolidayTimeZoneTableFormatter : PRSOneBankTableFormatter<PRSDDoorHolidayTimeZoneTable, PRSDDoorHolidayTimeZoneTableCollection>
    {
        public override int StartBank => 414;

        public PRSDDoorHolidayTimeZoneTableFormatter(UInt32 panelId) : base(panelId)
        {            
        }

        /// <summary>
        /// Fills TableRawByte from the ordered rows, then records how many sectors hold data and
        /// which bank and sector come last. GetTablePackets depends on those recorded values.
        /// </summary>
        public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, PRSDDoorHolidayTimeZoneTableCollection data)
        {
            PRSDDoorHolidayTimeZoneTable[] tableData = data.AsOrdered().ToArray();
            // The MemoryStream wraps the existing TableRawByte array, so the writer's output goes
            // straight into that buffer.
            using (MemoryStream ms = new MemoryStream(TableRawByte))
            {
                ByteWriter.WriteTo(ms, true, writer =>
                {                    
                    // Starts writing at offset 0 so that each call overwrites the buffer from the
                    // beginning.
                    writer.MoveToPos(0);
                    // Groups rows by Index and hands each group to PartitionBy with the value 16
                    // and the label "Day". Inside each group, the rows keep the order produced by
                    // AsOrdered.
                    writer.PartitionBy(tableData.GroupBy(a => a.Index), 16, (items, index) =>
                    {
                        // Each row takes three bytes, written in the order Hour, Min, Mode. A
                        // group of 4 rows therefore writes 12 bytes.
                        foreach (var item in items)
                        {
                            writer.WriteByte(item.Hour, "Hour");
                            writer.WriteByte(item.Min, "Min");
                            writer.WriteByte(item.Mode, "Mode");
                        }
                    }, 0, "Day");
                }, $"PRS_DoorHTZ_{PanelId}");
            }            

            // The valid-sector count is computed first and then passed to
            // MakeBridgeBetweenSectors, whose return value replaces it. The order matters because
            // the second call builds on the first call's result.
            NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);
            NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);

            LastBankNumber = (Byte)StartBank;
            LastSectorNumberOfTheLastBank = 0;
            // Without this guard, a count of zero would wrap to 255 when 1 is subtracted and the
            // result is cast to Byte. With 3 valid sectors, for example, the last sector number
            // becomes 2.
            if (NumOfValidSectorsInBank != 0) LastSectorNumberOfTheLastBank = (Byte)(NumOfValidSectorsInBank - 1);
        }

        /// <summary>
        /// Walks bank and sector positions from StartBank and sector 0, using GetTheNextBankSector
        /// to find each following position until it returns null. It builds one packet for each
        /// visited sector that has at least one valid word.
        /// </summary>
        public override IEnumerable<ProtectorNet.Controllers.TablePacket> GetTablePackets()
        {
            ushort bank = (ushort)StartBank;
            byte sector = 0;
            var res = new List<ProtectorNet.Controllers.TablePacket>();

            Tuple<ushort, byte> theNextBankSector = null;
            uint packetSeq = 1;
            do
            {
                // The first pass uses the starting bank and sector 0. Every later pass moves to
                // the position computed at the end of the previous pass.
                if (theNextBankSector != null)
                {
                    bank = theNextBankSector.Item1;
                    sector = theNextBankSector.Item2;
                }

                #region Send Data             
                // Sectors whose word count is zero produce no packet. The word count is looked up
                // by sector number only, not by bank.
                if (NumOfValidWordsInSector[(int)sector] != 0)
                {
                    var packet = new ProtectorNet.Controllers.TablePacket((uint)PanelId, ProtectorNet.Controllers.ServerPacketType.UpdateFlashDoorHtzTable, PanelPacketType.UpdateFlashDoorHtzTable_Ack, PanelPacketType.UpdateFlashDoorHtzTable_Nack, packetSeq);

                    // The header is five bytes: the bank as two bytes with the low byte first,
                    // then the sector, the total valid-sector count, and the word count for this
                    // sector. For bank 414 (0x019E), the first two bytes are 0x9E and 0x01.
                    byte[] header = new byte[] { (byte)bank, (byte)(bank >> 8), sector, NumOfValidSectorsInBank, NumOfValidWordsInSector[(int)sector] };

                    packet.InitPayloadBuffer(header.Length, NumOfValidWordsInSector[(int)sector] * 2);

                    // Each word is two bytes, so the payload is twice the word count. For example,
                    // 10 words give a 20-byte payload.
                    byte[] payload = new byte[NumOfValidWordsInSector[(int)sector] * 2];
                    // Each sector occupies 256 bytes of TableRawByte, and the payload is read from
                    // the start of its sector. Sector 2 with 10 words, for example, copies bytes
                    // 512 to 531.
                    for (int i = 0; i < payload.Length; i++)
                        payload[i] = this.TableRawByte[(sector << 8) + i];

                    packet.SetPayloadHeader(header);
                    packet.SetPayload(payload);
                    packet.SetPacketIdentifiers(packetSeq, bank, sector);
                    res.Add(packet);                    
                }
                #endregion

                // If the newly computed position equals the current one, the walk would repeat
                // forever, so the method throws instead. The check is skipped on the first pass,
                // when no previous position exists yet.
                var node = GetTheNextBankSector(bank, sector);
                if (node != null && theNextBankSector != null && node.Item1 == theNextBankSector.Item1 && node.Item2 == theNextBankSector.Item2)
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");
                theNextBankSector = node;
                // The sequence number goes up on every pass, including sectors that were skipped.
                // The packets sent can therefore have gaps in their sequence numbers.
                packetSeq++;
            } while (theNextBankSector != null);

            return res;
        }
    }

    [DataContract]
    public class PRSDDoorHolidayTimeZoneTable : IValidatableObject
    {        
        /// <summary>
        /// Adds no cross-field checks, so only the data-annotation attributes on these properties
        /// are applied.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();

            return results;
        }

        [Key]
        [Range(1, Int32.MaxValue)]
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public int CustomerId { get; set; }

        [Range(1, Int32.MaxValue)]
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public int PanelId { get; set; }

        /// <summary>
        /// Index, Hour and Min form an ordered composite key, in positions 2 to 4, together with
        /// CustomerId. This allows several entries with the same Index, as long as their times
        /// differ.
        /// </summary>
        [Key]
        [System.ComponentModel.DataAnnotations.Schema.Column(Order = 2)]
        [Range(0d, 49d)]
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public long Index { get; set; }

        [Key]
        [System.ComponentModel.DataAnnotations.Schema.Column(Order = 3)]
        [Range(0, 23, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation))]
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public int Hour { get; set; }

        [Key]
        [System.ComponentModel.DataAnnotations.Schema.Column(Order = 4)]
        [Range(0, 59, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation))]
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public int Min { get; set; }

        /// <summary>
        /// Mode is stored as an int but must hold a defined DoorTimeZoneMode value to pass
        /// validation. It is written to the table as a single byte.
        /// </summary>
        [EnumDataType(typeof(DoorTimeZoneMode))]
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public int Mode { get; set; }        
    }
    #endregion
}
