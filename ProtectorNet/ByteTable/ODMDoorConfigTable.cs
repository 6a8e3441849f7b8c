/*
 * Defines the door settings rows and door holiday-group rows for a panel, their collections with
 * table-level checks, and a formatter that packs holiday groups into raw bytes and flash-update
 * packets. Each row checks its own ranges and required flags through data annotations, and each
 * collection adds rules across rows, such as unique door numbers and a single panel id.
 * PopulateDataArray must run before GetTablePackets. It fills TableRawByte and the per-sector
 * counts that GetTablePackets reads to build one packet per sector holding data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Xml.Serialization;

using System.Runtime.Serialization;
using ProtectorNet.Lang;

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// Settings for one door slot of a panel. Attribute ranges are checked by data annotation
    /// validation, and the pairing of the inside and outside readers is checked by Validate.
    /// </summary>
    [DataContract]
    public class ODMDoorConfigTable : IValidatableObject
    {
        /// <summary>
        /// One reader cannot serve both sides of a door. When InsideReaderNum is null nothing is
        /// reported. When only OutsideReaderNum is null, the lifted comparison is false. So both
        /// readers must be set and equal, for example 3 and 3, before one error is added against
        /// both members.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();

            if (InsideReaderNum != null && InsideReaderNum == OutsideReaderNum)
                results.Add(new ValidationResult(Lang.ByteTables.Door_DuplicateReaderNum, new string[] { "InsideReaderNum", "OutsideReaderNum" }));

            // An empty list means the row passed this check; no Success entries are added here.
            return results;
        }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [Range(1, int.MaxValue)]
        [DataMember]
        public int CustomerId { get; set; }

        /// <summary>
        /// Door slot on the panel; the range 0 to 7 matches the eight slots that the collection
        /// caps and pads.
        /// </summary>
        [Range(0, 7)]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public int DoorNum { get; set; }

        [Key]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [Range(1, int.MaxValue)]
        [DataMember]
        public int DeviceId { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [Range(1, int.MaxValue)]
        [DataMember]
        public int PanelId { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [Range(0, 7)]
        [DataMember]
        public int TimeZoneIndex { get; set; }

        /// <summary>
        /// Same 0 to 7 range as ODMDoorHolidayGroupTable.Index.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [Range(0, 7)]
        [DataMember]
        public int HolidayGroupIndex { get; set; }

        /// <summary>
        /// Out-of-range values report the localized AttributeRange message instead of the default
        /// Range text, as do the other timing members below.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [Range(10, 600, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRange")]
        [DataMember]
        public int UnlockDelay { get; set; }

        [Required(ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [Range(10, 600, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRange")]
        [DataMember]
        public int UnlockTime { get; set; }

        [Required(ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [Range(1, 10, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRange")]
        [DataMember]
        public int HandicapUnlockDelay { get; set; }

        [Required(ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [Range(1, 2000, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRange")]
        [DataMember]
        public int HandicapUnlockTime { get; set; }

        [Required(ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [Range(10, 3000, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRange")]
        [DataMember]
        public int AllowedHeldOpenTime { get; set; }

        /// <summary>
        /// Optional reader numbers from 0 to 15. If either side is null, Validate cannot report a
        /// duplicate.
        /// </summary>
        [Range(0, 15)]
        [DataMember]
        public Byte? OutsideReaderNum { get; set; }

        [Range(0, 15)]
        [DataMember]
        public Byte? InsideReaderNum { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public bool DisableForcedOpen { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public bool DisableHeldOpen { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public bool DisableForcedOpenBuzzer { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public bool DisableHeldOpenBuzzer { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public bool DisableUnlockByMotion { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public bool DisableForcedOpenBuzzerStoppedByDoorClose { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public bool DisableHeldOpenBuzzerStoppedByDoorClose { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public bool DisableLockAfterDoorOpen { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public bool HandicapOpenerExists { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public bool DualCredentialFirstCardMustBeSupervisor { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public bool PlaySoundOnDoorOpen { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public bool AutoOpenerNotOpenedWithCard { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public bool AutoOpenerOpenWithRex { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public bool AutoOpenerOpenWithMotion { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public bool DoNotUnlockOnEmergencyAlarm { get; set; }

        /// <summary>
        /// Has no range attribute, so null or any byte value passes validation.
        /// </summary>
        [DataMember]
        public Byte? AperioAddress { get; set; }

        /// <summary>
        /// Nullable and bounded 0 to 255, so a set value fits one byte; a null value passes the
        /// Range check.
        /// </summary>
        [DataMember]
        [Range(0, 255, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRange")]
        public int? APBTimeOut { get; set; }

        [DataMember]
        public bool EnableAPBTimeOut { get; set; }

        [DataMember]
        public bool ResetAPBDaily { get; set; }

        /// <summary>
        /// Has no range attribute, so any int is accepted by validation.
        /// </summary>
        [DataMember]
        public int ResetAPBOnHour { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public bool EnableAPB { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public bool APBReportUserLocation { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public bool APBIgnoreDoorContact { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public bool APBSoft { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public bool APBExcludeSecurity { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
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

        [DataMember]
        public Controllers.Gen1.Abstract.HeldOpenDuration HeldOpenBuzzerTime { get; set; }

        [DataMember]
        public Controllers.Gen1.Abstract.HeldOpenDuration HeldOpenPublicBuzzerTime { get; set; }

        /// <summary>The input that keeps the door locked while active; none when null.</summary>
        [DataMember]
        public int? DoNotUnlockInput { get; set; }

        [DataMember]
        public bool DoNotUnlockInputOutsideRequestOnly { get; set; }

        [DataMember]
        public bool DoNotUnlockInputWhenOff { get; set; }

        [DataMember]
        public bool KeepUnlockedInputWhenOff { get; set; }

        /// <summary>The first-card-in hold-off, the high nibble beside the default security level.</summary>
        [DataMember]
        public byte FirstCardInHoldOff { get; set; }
    }

    /// <summary>
    /// Door rows for one panel: at most eight, with DoorNum unique and a single PanelId shared by
    /// every row.
    /// </summary>
    public class ODMDoorConfigTableCollection : TableCollection<ODMDoorConfigTable>
    {
        /// <summary>
        /// Returns one result per table rule, followed by whatever the rows themselves report.
        /// PanelId consistency is measured against the first row's PanelId, or against 0 when the
        /// collection is empty, so the call also works with no rows.
        /// </summary>
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();

            results.Add(ValidateMaxCapacity(8));
            results.Add(ValidateUniqueColumn("DoorNum", x => x.DoorNum));
            results.Add(ValidateColumnShouldbeConsistent("PanelId", x => x.PanelId, this.Count > 0 ? this[0].PanelId : 0));
            results.AddRange(ValidateChildObjects());

            return results;
        }

        public override IOrderedEnumerable<ODMDoorConfigTable> AsOrdered()
        {
            // Sorts doors by DoorNum regardless of insertion order, which matters after the
            // padding constructor appends rows at the end.
            return this.OrderBy(a => a.DoorNum);
        }

        public ODMDoorConfigTableCollection() : base()
        {
        }

        public ODMDoorConfigTableCollection(IEnumerable<ODMDoorConfigTable> data) : base(data)
        {
        }

        /// <summary>
        /// Pads the given rows to a full set of eight doors. Each DoorNum from 0 to 7 that is
        /// missing from data gets a default row for panelId. For data holding doors 0 and 5, six
        /// rows are appended: 1 to 4, 6 and 7. Existing rows, duplicates included, are kept as
        /// given.
        /// </summary>
        public ODMDoorConfigTableCollection(uint panelId, IEnumerable<ODMDoorConfigTable> data) : base(data)
        {
            for (var i = 0; i < 8; i++)
            {
                if (this.Data.Any(e => e.DoorNum == i))
                    continue;

                this.Data.Add(new ODMDoorConfigTable()
                {
                    DeviceId = 0,
                    DoorNum = i,
                    HolidayGroupIndex = 0,
                    TimeZoneIndex = 0,
                    PanelId = (int)panelId,
                });
            }
        }
    }

    /// <summary>
    /// Lays holiday-group rows out as raw table bytes in bank 112 and turns them into
    /// UpdateFlashDoorHgTable packets.
    /// </summary>
    public class ODMDoorHolidayGroupTableFormatter : OneBankTableFormatter<ODMDoorHolidayGroupTable, ODMDoorHolidayGroupTableCollection>
    {
        public ODMDoorHolidayGroupTableFormatter(uint panelId) : base(panelId) { }

        public override int StartBank => 112;

        /// <summary>
        /// Fills TableRawByte from data and sets the bank and sector counters that GetTablePackets
        /// reads. Before writing, each Index from 0 to 7 with no row gets one placeholder dated
        /// 1/1/2001 with TimeZoneIndex 255. The placeholders are added to data itself, so every
        /// group has at least one entry.
        /// </summary>
        public override void PopulateDataArray(Guid tenantId, ProtectorNet.Db.Customer customer, TimeZoneInfo siteTimeZone, ODMDoorHolidayGroupTableCollection data)
        {
            // Init
            for (int i = 0; i < 8; i++)
                if (!data.Where(a => a.Index == i).Any())
                    data.Add(new ODMDoorHolidayGroupTable()
                    {
                        Index = i,
                        Date = 1,
                        Month = 1,
                        Year = 2001,
                        TimeZoneIndex = 255
                    });

            // Build bytes
            uint destAddress = 0;
            // lastValue and destAddress both start at 0. So Index 0 rows take the else branch and
            // are written from byte 0 without a reset.
            var lastValue = 0UL;
            var holidayCounter = 0;
            foreach (var holiday in data.AsOrdered().ToArray())
            {
                // A new Index starts a fresh 256-byte sector; for example, Index 2 writes from
                // byte 512. Rows come from AsOrdered, so the rows of one Index are adjacent and
                // this jump happens once per group.
                if (lastValue != (ulong)holiday.Index)
                {
                    lastValue = (ulong)holiday.Index;
                    destAddress = (uint)(holiday.Index * 256);
                    holidayCounter = 0;
                }
                else
                {
                    // Within a group, rows are written while holidayCounter runs from 0 to 50.
                    // That keeps at most 51 entries, or 204 bytes, per sector, and later rows of
                    // the same Index are dropped.
                    if (holidayCounter > 50)
                        continue;
                }

                // Each entry is four bytes: year, month, day, time zone index. The year cast keeps
                // only the low byte in the default unchecked context, so 2001 is written as 209. A
                // null TimeZoneIndex is written as 0.
                TableRawByte[destAddress++] = (byte)holiday.Year;
                TableRawByte[destAddress++] = (byte)holiday.Month;
                TableRawByte[destAddress++] = (byte)holiday.Date;
                TableRawByte[destAddress++] = (byte)(holiday.TimeZoneIndex ?? 0);
                holidayCounter++;
            }

            // The second call receives the count from the first. Its return value is the
            // NumOfValidSectorsInBank that every packet header carries.
            NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);
            NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);

            // All data sits in StartBank. The last sector is the valid sector count minus one, or
            // 0 when no sector holds data; for example, 3 valid sectors give last sector 2.
            LastBankNumber = (byte)StartBank;
            LastSectorNumberOfTheLastBank = 0;
            if (NumOfValidSectorsInBank != 0)
                LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);
        }

        /// <summary>
        /// Walks sectors from StartBank sector 0, following GetTheNextBankSector until it returns
        /// null. It emits one packet per sector whose valid word count is nonzero. It reads the
        /// buffer and counts set by PopulateDataArray, so that method must run first.
        /// </summary>
        public override IEnumerable<Controllers.TablePacket> GetTablePackets()
        {
            byte bank = (byte)StartBank, sector = 0;
            List<Controllers.TablePacket> packets = new List<Controllers.TablePacket>();

            Tuple<byte, byte> nextBankInfo = null;
            // seq rises once per visited sector, empty ones included, so the sequence numbers of
            // the returned packets can have gaps.
            uint seq = 1;

            do
            {
                if (nextBankInfo != null)
                {
                    bank = nextBankInfo.Item1;
                    sector = nextBankInfo.Item2;
                }

                // Counts and bytes are indexed by sector alone; the bank value travels only in the
                // header and the packet identifiers.
                if (NumOfValidWordsInSector[sector] != 0)
                {
                    Controllers.TablePacket packet = new Controllers.TablePacket(this.PanelId, Controllers.ServerPacketType.UpdateFlashDoorHgTable,
                        PanelPacketType.UpdateFlashDoorHgTable_Ack, PanelPacketType.UpdateFlashDoorHgTable_Nack, seq);

                    // The header holds bank, sector, the total valid sectors and this sector's
                    // word count. The payload is that many 2-byte words copied from the start of
                    // the sector; for example, 10 words copy bytes sector*256 through
                    // sector*256+19.
                    var payloadHeader = new byte[] { bank, sector, NumOfValidSectorsInBank, NumOfValidWordsInSector[sector] };
                    packet.InitPayloadBuffer(payloadHeader.Length, NumOfValidWordsInSector[sector] * 2);

                    var data = new byte[NumOfValidWordsInSector[sector] * 2];
                    for (int i = 0; i < data.Length; ++i)
                        data[i] = TableRawByte[sector * 256 + i];

                    packet.SetPayloadHeader(payloadHeader);
                    packet.SetPayload(data);
                    packet.SetPacketIdentifiers(seq, bank, sector);
                    packets.Add(packet);
                }

                var tuple = GetTheNextBankSector(bank, sector);

                // nextBankInfo still holds the position just processed, or null on the first pass.
                // If the next position equals it, the walk would repeat forever, so it throws
                // instead.
                if (tuple != null && nextBankInfo != null && tuple.Item1 == nextBankInfo.Item1 && tuple.Item2 == nextBankInfo.Item2)
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");

                nextBankInfo = tuple;

                seq++;
            } while (nextBankInfo != null);
            return packets;
        }
    }

    /// <summary>
    /// One holiday entry within a door holiday group. PanelId, Index and HolidayNum form its
    /// composite key, in that column order.
    /// </summary>
    [DataContract]
    public class ODMDoorHolidayGroupTable : IValidatableObject
    {
        /// <summary>
        /// There are no rules across fields. The list is always empty, so only the attribute checks
        /// can fail a row.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();

            return results;
        }

        [Range(1, int.MaxValue)]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public int CustomerId { get; set; }

        [Key]
        [Column(Order = 1)]
        [Range(1, int.MaxValue)]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public int PanelId { get; set; }

        [Key]
        [Column(Order = 2)]
        [Range(0, 7)]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public int Index { get; set; }

        /// <summary>
        /// Position of the entry within its group. The collection rejects two rows that share both
        /// Index and HolidayNum.
        /// </summary>
        [Key]
        [Column(Order = 3)]
        [Range(0, 49)]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public int HolidayNum { get; set; }

        /// <summary>
        /// Only the low byte of the year reaches the table bytes written by the formatter.
        /// </summary>
        [Range(2000, 2099, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRange")]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public int Year { get; set; }

        [Range(1, 12, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRange")]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public int Month { get; set; }

        [Range(1, 31, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRange")]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public int Date { get; set; }

        /// <summary>
        /// Optional. The formatter writes null as 0, and the range applies only when a value is
        /// set.
        /// </summary>
        [Range(0, 49)]
        public int? TimeZoneIndex { get; set; }

    }

    /// <summary>
    /// Holiday entries for one panel, spread across groups with Index 0 to 7.
    /// </summary>
    public class ODMDoorHolidayGroupTableCollection : TableCollection<ODMDoorHolidayGroupTable>
    {
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();

            // PanelId must match the first row's PanelId, or 0 when the collection is empty.
            results.Add(ValidateColumnShouldbeConsistent("PanelId", x => x.PanelId, this.Count > 0 ? this[0].PanelId : 0));

            // Folds each Index and HolidayNum pair into one number; for example, Index 2 with
            // HolidayNum 5 gives 2005. The result stays unique while HolidayNum is below 1000,
            // which its 0 to 49 range keeps. A duplicate adds one error naming both members;
            // otherwise Success is added.
            if (this.GroupBy(a => (a.Index * 1000) + a.HolidayNum).Where(a => a.Count() > 1).Any())
                results.Add(new ValidationResult(Lang.ByteTables.Holiday_DuplicateIndex, new List<string>() { "HolidayNum", "Index" }));
            else
                results.Add(ValidationResult.Success);

            results.AddRange(ValidateChildObjects());

            return results;
        }

        public override IOrderedEnumerable<ODMDoorHolidayGroupTable> AsOrdered()
        {
            // Keeps each group's rows together and in HolidayNum order. The formatter relies on
            // this to start a new sector once per Index and to choose which rows past the 51st are
            // dropped.
            return this.OrderBy(a => a.Index).ThenBy(a => a.HolidayNum).ThenBy(a => a.Year).ThenBy(a => a.Month).ThenBy(a => a.Date);
        }

        public ODMDoorHolidayGroupTableCollection() : base()
        {
        }

        public ODMDoorHolidayGroupTableCollection(IEnumerable<ODMDoorHolidayGroupTable> data) : base(data)
        {
        }

        /// <summary>
        /// When data is empty, adds a single default entry for panelId: group 0, holiday 0,
        /// 1/1/2009, time zone 0. Non-empty data is left as given. Missing groups are not padded
        /// here; the formatter pads them when building bytes.
        /// </summary>
        public ODMDoorHolidayGroupTableCollection(uint panelId, IEnumerable<ODMDoorHolidayGroupTable> data) : base(data)
        {
            if (this.Data.Count == 0)
                this.Data.Add(new ODMDoorHolidayGroupTable()
                {
                    PanelId = (int)panelId,
                    Index = 0,
                    HolidayNum = 0,
                    Date = 1,
                    Month = 1,
                    Year = 2009,
                    TimeZoneIndex = 0
                });
        }
    }
}
