/*
 * Turns a collection of door settings into the fixed-layout table that the panel's
 * door-configuration banks expect. PopulateDataArray first makes sure a door 0 entry exists, then
 * writes each door as one record into TableRawByte. The Calculate…Value helpers and the flag enums
 * at the end fold the boolean options into single bytes. UpdateBanksAndSectors runs after the
 * writes. GetTablePackets must be called only after that, since it reads the filled buffer and the
 * per-sector word counts, walking bank and sector positions from StartBank and emitting one
 * numbered packet for each sector that holds data.
 */
using ProtectorNet.ByteTools;
using System;
using System.IO;
using ProtectorNet.Db;

namespace ProtectorNet.ByteTable
{
    using System.Collections.Generic;
    using System.Linq;
    using ProtectorNet.Controllers;
    using ProtectorNet.Controllers.Gen1.Abstract;

    /// <summary>
    /// One-bank formatter for ODMDoorConfigTable rows; the base class owns TableRawByte, PanelId
    /// and the bank/sector bookkeeping used below.
    /// </summary>
    public class ODMDoorConfigTableFormatter : OneBankTableFormatter<ODMDoorConfigTable, ODMDoorConfigTableCollection>
    {
        #region Constructors
        /// <summary>
        /// Only hands the panel id to the base class, which keeps it for the buffer name and the
        /// packet headers.
        /// </summary>
        public ODMDoorConfigTableFormatter(uint panelId) : base(panelId)
        {

        }
        #endregion

        #region Properties
        /// <summary>
        /// First bank number written into packet headers; GetTablePackets starts its walk here at
        /// sector 0.
        /// </summary>
        public override int StartBank => 110;


        #endregion

        #region Methods

        /// <summary>
        /// tenantId, customer and siteTimeZone are not read here; only data drives the output, and
        /// data itself may gain a door 0 row as a side effect.
        /// </summary>
        public override void PopulateDataArray(Guid tenantId, Customer customer, 
            TimeZoneInfo siteTimeZone, ODMDoorConfigTableCollection data)
        {

            #region Lane Security
            // A door 0 row is synthesized only when none exists and the collection is not empty;
            // an empty collection stays empty and produces no records.
            if (!data.Where(a => a.DoorNum == 0).Any())
            {
                // The template is the lowest-numbered door, so with doors 3 and 5 present, door
                // 3's timings and options are copied. Both reader numbers are forced to 8 and the
                // time zone index to 0 rather than copied.
                var firstDoor = data.OrderBy(a => a.DoorNum).FirstOrDefault();
                if (firstDoor != null)
                    data.Add(new ODMDoorConfigTable()
                    {
                        AllowedHeldOpenTime = firstDoor.AllowedHeldOpenTime,
                        APBExcludeSecurity = firstDoor.APBExcludeSecurity,
                        APBExcludeSupervisor = firstDoor.APBExcludeSupervisor,
                        APBIgnoreDoorContact = firstDoor.APBIgnoreDoorContact,
                        APBReportUserLocation = firstDoor.APBReportUserLocation,
                        APBSoft = firstDoor.APBSoft,
                        APBTimeOut = firstDoor.APBTimeOut,
                        AperioAddress = firstDoor.AperioAddress,
                        AutoOpenerNotOpenedWithCard = firstDoor.AutoOpenerNotOpenedWithCard,
                        AutoOpenerOpenWithMotion = firstDoor.AutoOpenerOpenWithMotion,
                        AutoOpenerOpenWithRex = firstDoor.AutoOpenerOpenWithRex,
                        CustomerId = firstDoor.CustomerId,
                        DeviceId = firstDoor.DeviceId,
                        DisableForcedOpen = firstDoor.DisableForcedOpen,
                        DisableForcedOpenBuzzer = firstDoor.DisableForcedOpenBuzzer,
                        DisableForcedOpenBuzzerStoppedByDoorClose = firstDoor.DisableForcedOpenBuzzerStoppedByDoorClose,
                        DisableHeldOpen = firstDoor.DisableHeldOpen,
                        DisableHeldOpenBuzzer = firstDoor.DisableHeldOpenBuzzer,
                        DisableHeldOpenBuzzerStoppedByDoorClose = firstDoor.DisableHeldOpenBuzzerStoppedByDoorClose,
                        DisableLockAfterDoorOpen = firstDoor.DisableLockAfterDoorOpen,
                        DisableUnlockByMotion = firstDoor.DisableUnlockByMotion,
                        DoNotUnlockIfPairedDoorOpen = firstDoor.DoNotUnlockIfPairedDoorOpen,
                        DoNotUnlockOnEmergencyAlarm = firstDoor.DoNotUnlockOnEmergencyAlarm,
                        DoorNum = 0,
                        DualCredentialFirstCardMustBeSupervisor = firstDoor.DualCredentialFirstCardMustBeSupervisor,
                        EnableAPB = firstDoor.EnableAPB,
                        HandicapOpenerExists = firstDoor.HandicapOpenerExists,
                        HandicapUnlockDelay = firstDoor.HandicapUnlockDelay,
                        HandicapUnlockTime = firstDoor.HandicapUnlockTime,
                        HolidayGroupIndex = firstDoor.HolidayGroupIndex,
                        InsideAreaNumber = firstDoor.InsideAreaNumber,
                        InsideReaderNum = 8,
                        OutsideAreaNumber = firstDoor.OutsideAreaNumber,
                        OutsideReaderNum = 8,
                        PanelId = firstDoor.PanelId,
                        PlaySoundOnDoorOpen = firstDoor.PlaySoundOnDoorOpen,
                        TimeZoneIndex = 0,
                        UnlockDelay = firstDoor.UnlockDelay,
                        UnlockTime = firstDoor.UnlockTime,
                        FirstCardInHoldOff = firstDoor.FirstCardInHoldOff
                    });

            }
            #endregion


            // Materialized after the door 0 row is added, so that row is part of the array written
            // below.
            var ordered = data.AsOrdered().ToArray();

            // The stream wraps the base class's TableRawByte array, so the writes land directly in
            // the buffer that GetTablePackets later slices.
            using (var mem = new MemoryStream(this.TableRawByte))
            {
                // The final argument names the write with the panel id, so tables for different
                // panels get distinct labels.
                ByteWriter.WriteTo(mem, true, writer =>
                {
                    // Each door gets a 32-byte slot. Counting the fields below gives one int,
                    // three shorts, nineteen single bytes and one padding byte, which fills that
                    // slot exactly if the int is 4 bytes and each short is 2. Any added field must
                    // displace the padding or change the slot size. maxTime example: UnlockTime 5,
                    // HandicapUnlockDelay 2, HandicapUnlockTime 4 gives 2+4+1 = 7, which exceeds
                    // 5, so 7 is written as the unlock time.
                    writer.PartitionBy(ordered, 32, (door, index) =>
                    {
                        // Do not let the full lock open time be less than the aux lock time
                        var maxTime = door.UnlockTime < (door.HandicapUnlockDelay + door.HandicapUnlockTime + 1) ?
                            (door.HandicapUnlockDelay + door.HandicapUnlockTime + 1) :
                            door.UnlockTime;

                        // Packs DefaultSecurityLevel, taken as 0 when null, together with
                        // FirstCardInHoldOff, into the single byte later written from
                        // nibble.values.
                        Nibble nibble = new Nibble(door.DefaultSecurityLevel ?? 0, door.FirstCardInHoldOff);

                        // Field order here is the record layout and must not change. Optional
                        // inputs use 255 when null and value+63 otherwise, so input 2 becomes 65.
                        // REXUnlockTime is divided by 500, so 1500 becomes 3. Missing reader
                        // numbers become 8. Area numbers are written only when APB or location
                        // reporting is on, and 0 otherwise. APBTimeOut is divided by 10, so 120
                        // becomes 12, but only when the timeout is enabled and positive.
                        // ResetAPBOnHour values above 23 become 0.
                        writer
                            .WriteInt(door.DeviceId)
                            .WriteByte(door.TimeZoneIndex)
                            .WriteByte(door.HolidayGroupIndex)
                            .WriteShort(door.UnlockDelay)
                            .WriteShort(maxTime)
                            .WriteShort(door.AllowedHeldOpenTime)
                            .WriteByte(door.HandicapUnlockDelay)
                            .WriteByte(door.REXUnlockTime / 500, "REX Unlock Time")
                            .WriteByte(door.HandicapUnlockTime)
                            .WriteByte(door.DoNotUnlockInput != null ? door.DoNotUnlockInput.Value + 63 : 255, "Do Not Unlock Input" )
                            .WriteByte(door.OutsideReaderNum == null ? (byte)8 : door.OutsideReaderNum.Value)
                            .WriteByte(door.InsideReaderNum == null ? (byte)8 : door.InsideReaderNum.Value)
                            .WriteByte(this.CalculateDisableBitValue(door))
                            .WriteByte(this.CalculateBitFieldValue(door))
                            .WriteByte(nibble.values)
                            .WriteByte(door.AperioAddress != null ?
                                door.AperioAddress.Value : (byte)0)
                            .WriteByte(this.CalculateBitField2Value(door))
                            .WriteByte((byte)(door.EnableAPB || door.APBReportUserLocation ?
                                door.OutsideAreaNumber ?? 0 : 0))
                            .WriteByte((byte)(door.EnableAPB || door.APBReportUserLocation ?
                                door.InsideAreaNumber ?? 0 : 0))
                            .WriteByte((byte)(door.EnableAPBTimeOut && door.APBTimeOut != null && 
                                door.APBTimeOut > 0 ? door.APBTimeOut / 10 : 0))
                            .WriteByte(this.CalculateBitField3Value(door))
                            .WriteByte(door.KeepDoorUnlockedWhileInputActive != null ? 
                                door.KeepDoorUnlockedWhileInputActive.Value + 63 : 255)
                            .WriteByte(door.RexTimeout)
                            .WriteByte(door.ResetAPBOnHour > 23 ? 0 : door.ResetAPBOnHour)
                            .WriteByte(this.CalculateBitField4Value(door))
                            .WritePadding(1)
                            ;                                                    // 32 bytes per door
                    });
                },
                $"ODM_DoorConfig_{PanelId}");

                // Must last!
                this.UpdateBanksAndSectors();
            }
        }

        /// <summary>
        /// Every one of the eight bits is used; each flag maps straight to its bit with no
        /// interaction between options.
        /// </summary>
        private byte CalculateBitFieldValue(ODMDoorConfigTable doorConfigTable)
        {
            // Starts from zero so an option left false always leaves its bit clear.
            BitFieldValues result = (BitFieldValues)0x00;

            if (doorConfigTable.HandicapOpenerExists)
                result |= BitFieldValues.AUTO_OPNER_EXIST; // 0x01

            if (doorConfigTable.AutoOpenerNotOpenedWithCard)
                result |= BitFieldValues.AUTO_OPNER_NOT_OPEN_BY_CARD; // 0x02

            if (doorConfigTable.AutoOpenerOpenWithMotion)
                result |= BitFieldValues.AUTO_OPNER_OPEN_BY_MOTION; // 0x08

            if (doorConfigTable.AutoOpenerOpenWithRex)
                result |= BitFieldValues.AUTO_OPNER_OPEN_BY_REX; //0x04

            if (doorConfigTable.DoNotUnlockOnEmergencyAlarm)
                result |= BitFieldValues.DO_NOT_UNLOCK_ON_EMERGENCY_ALARM; // 0x10

            if (doorConfigTable.DualCredentialFirstCardMustBeSupervisor)
                result |= BitFieldValues.DUAL_CARD_FIRST_CARD_SUPERVISOR; // 0x20

            if (doorConfigTable.PlaySoundOnDoorOpen)
                result |= BitFieldValues.PLAY_SOUND_WHEN_DOOR_OPEN; //0x40

            if (doorConfigTable.ComplyWithAlarmControl)
                result |= BitFieldValues.COMPLY_WITH_ALARM_CONTROL; //0x80

            return (byte)result;
        }

        /// <summary>
        /// APB sub-options are honoured only while EnableAPB is set. Example: EnableAPB with
        /// APBSoft gives 0x01|0x08 plus 0x02 from the location rule below, 0x0B in total; APBSoft
        /// alone gives 0.
        /// </summary>
        private byte CalculateBitField2Value(ODMDoorConfigTable doorConfigTable)
        {
            BitField2Values result = (BitField2Values)0x00;

            if (doorConfigTable.EnableAPB)
            {
                result |= BitField2Values.ENABLED; // 0x01

                if (doorConfigTable.APBSoft)
                    result |= BitField2Values.APB_SOFT; // 0x08

                if (doorConfigTable.APBExcludeSecurity)
                    result |= BitField2Values.ExcludeSecurity; // 0x20

                if (doorConfigTable.APBExcludeSupervisor)
                    result |= BitField2Values.ExcludeSupervisor; // 0x10

                if (doorConfigTable.ResetAPBDaily)
                    result |= BitField2Values.APB_DAILY_RESET; //0x40
            }

            // Set independently of EnableAPB, so it can appear without the enable bit.
            if (doorConfigTable.APBIgnoreDoorContact)
                result |= BitField2Values.IGNORE_DOOR_CONTACT; // 0x04

            // Location reporting is implied by EnableAPB, matching the area-number bytes, which
            // are also written under this same condition.
            if (doorConfigTable.APBReportUserLocation || doorConfigTable.EnableAPB)
                result |= BitField2Values.REPORT_USER_LOCATION; // 0x02

            return (byte)result;
        }

        /// <summary>
        /// Bit 0x08 has no enum member and is never set, so this byte never exceeds 0x77.
        /// </summary>
        private byte CalculateBitField3Value(ODMDoorConfigTable doorConfigTable)
        {
            BitField3Values result = (BitField3Values)0x00;

            if (doorConfigTable.UseGlobalBuzzer)
                result |= BitField3Values.MemberOfGlobalBuzzer; // 0x04

            if (doorConfigTable.DoNotUnlockIfPairedDoorOpen)
                result |= BitField3Values.DoNotUnlockIfPairedDoorOpen; // 0x01

            if (doorConfigTable.DoNotUnlockInputOutsideRequestOnly)
                result |= BitField3Values.DoNotUnlockInputOutsideRequestOnly; // 0x02

            if (doorConfigTable.SuppressMotionOnDoorOpen)
                result |= BitField3Values.SuppressMotionOnDoorOpen; // 0x10

            if (doorConfigTable.DoNotUnlockInputWhenOff)
                result |= BitField3Values.DoNotUnlockInputWhenOff; // 0x20

            if (doorConfigTable.KeepUnlockedInputWhenOff)
                result |= BitField3Values.KeepUnlockedInputWhenOff; // 0x40

            return (byte)result;
        }

        /// <summary>
        /// Two two-bit fields carry the durations: Option1 gives 01, Option2 gives 10 and Option3
        /// gives 11. Any other HeldOpenDuration value leaves both bits clear. Example: pre-warning
        /// disabled, buzzer Option3 and public Option2 gives 0x01|0x06|0x40 = 0x47.
        /// </summary>
        private byte CalculateBitField4Value(ODMDoorConfigTable doorConfigTable)
        {
            BitField4Values result = (BitField4Values)0x00;

            if (doorConfigTable.DisableHeldOpenPreWarning)
                result |= BitField4Values.DisableHeldOpenPreWarning; // 0x01

            // The buzzer time occupies bits 0x02 and 0x04.
            switch (doorConfigTable.HeldOpenBuzzerTime)
            {
                case HeldOpenDuration.FiveSeconds :
                    result |= BitField4Values.HeldOpenBuzzerTimeBit0; // 0x02
                    break;
                case HeldOpenDuration.OneMinute:
                    result |= BitField4Values.HeldOpenBuzzerTimeBit1; // 0x04
                    break;
                case HeldOpenDuration.TenMinutes:
                    result |= BitField4Values.HeldOpenBuzzerTimeBit0; // 0x02
                    result |= BitField4Values.HeldOpenBuzzerTimeBit1; // 0x04
                    break;
            }

            if (doorConfigTable.EnableHeldOpenInPublicMode)
                result |= BitField4Values.EnableHeldOpenInPublicMode; // 0x10

            // The public-mode timer occupies bits 0x20 and 0x40, mirroring the layout of the
            // buzzer time two positions higher.
            switch (doorConfigTable.HeldOpenPublicBuzzerTime)
            {
                case HeldOpenDuration.FiveSeconds:
                    result |= BitField4Values.HeldOpenPublicBuzzerTimerBit0; // 0x20
                    break;
                case HeldOpenDuration.OneMinute:
                    result |= BitField4Values.HeldOpenPublicBuzzerTimerBit1; // 0x40
                    break;
                case HeldOpenDuration.TenMinutes:
                    result |= BitField4Values.HeldOpenPublicBuzzerTimerBit0; // 0x20
                    result |= BitField4Values.HeldOpenPublicBuzzerTimerBit1; // 0x40
                    break;
            }

            return (byte)result;
        }

        /// <summary>
        /// Each Disable… option sets one bit. Example: DisableHeldOpen alone yields 0x02|0x08 =
        /// 0x0A, because disabling held-open also sets the held-open buzzer bit.
        /// </summary>
        private byte CalculateDisableBitValue(ODMDoorConfigTable doorConfigTable)
        {
            DisableFieldValues result = (DisableFieldValues)0x00;

            if (doorConfigTable.DisableForcedOpen)
                result |= DisableFieldValues.FORCED_OPEN; // 0x01

            if (doorConfigTable.DisableHeldOpen)
                result |= DisableFieldValues.HELD_OPEN; // 0x02

            if (doorConfigTable.DisableForcedOpenBuzzer)
                result |= DisableFieldValues.FORCED_OPEN_BUZZER; // 0x04

            if (doorConfigTable.DisableHeldOpenBuzzer || doorConfigTable.DisableHeldOpen)
                result |= DisableFieldValues.HELD_OPEN_BUZZER; // 0x08

            if (doorConfigTable.DisableUnlockByMotion)
                result |= DisableFieldValues.UNLOCK_BY_MOTION; // 0x10

            if (doorConfigTable.DisableLockAfterDoorOpen)
                result |= DisableFieldValues.LOCK_AFTER_DOOR_OPEN; // 0x20

            if (doorConfigTable.DisableForcedOpenBuzzerStoppedByDoorClose)
                result |= DisableFieldValues.FORCED_OPEN_BUZZER_STOP_BY_DOOR_CLOSE; // 0x40

            if (doorConfigTable.DisableHeldOpenBuzzerStoppedByDoorClose)
                result |= DisableFieldValues.HELD_OPEN_BUZZER_STOP_BY_DOOR_CLOSE; // 0x80

            return (byte)result;
        }

        /// <summary>
        /// Emits one TABLE_CONFIG packet per sector that has valid words, in the bank/sector order
        /// that GetTheNextBankSector produces.
        /// </summary>
        public override IEnumerable<TablePacket> GetTablePackets()
        {
            byte bank, sector;
            bank = (byte)this.StartBank;
            sector = 0;

            var tableData = new List<TablePacket>();
            
            // Null on the first pass means the starting bank and sector from above are used;
            // afterwards it holds the position computed at the end of the previous pass.
            Tuple<byte,byte> tuple = null;
            // messageId has to start at 1 so the firmware will count the number of packets for this table
            uint messageId = 1;
            // do-while so the start position is always examined, even if no following position
            // exists.
            do
            {
                if (tuple != null)
                {
                    bank=tuple.Item1;
                    sector=tuple.Item2;
                }

                // Sectors with zero valid words are skipped, but messageId still advances for them
                // below.
                if (this.NumOfValidWordsInSector[sector] != 0)
                {

                    var record = new TablePacket((uint)this.PanelId, ServerPacketType.UpdateFlashDoorCfgTable, PanelPacketType.UpdateFlashDoorCfgTable_Ack,
                        PanelPacketType.UpdateFlashDoorCfgTable_Nack, messageId);


                    // The four-byte header is bank, sector, the bank's valid sector count and this
                    // sector's valid word count.
                    byte[] header = new byte[]
                    {
                        bank, sector, this.NumOfValidSectorsInBank, this.NumOfValidWordsInSector[sector]
                    };

                    record.InitPayloadBuffer(header.Length, ((ushort)this.NumOfValidWordsInSector[sector] * 2));
                    
                    // Words are two bytes each, so a sector with 10 valid words sends 20 bytes.
                    byte[] payloadData =
                        new byte[(ushort)this.NumOfValidWordsInSector[sector] * 2];

                    // Each sector's data begins at sector × 256 in TableRawByte; sector 2 with 10
                    // words copies bytes 512 through 531.
                    for (var byteIndex = 0; byteIndex < payloadData.Length; byteIndex++)
                        payloadData[byteIndex] = this.TableRawByte[sector * (1 << 8) + byteIndex];

                    record.SetPayloadHeader(header);
                    record.SetPayload(payloadData);
                    // The packet is tagged with the same messageId, bank and sector used to build
                    // it, which pairs the panel's acknowledgement with this sector.
                    record.SetPacketIdentifiers(messageId, bank, sector);
                    tableData.Add(record);
                }


                // A null result ends the loop after this pass.
                var nextMarker = this.GetTheNextBankSector(bank, sector);
                // Stops a non-advancing walk from looping forever. On the first pass tuple is
                // still null, so this check cannot fire.
                if(nextMarker != null && tuple != null && nextMarker.Item1 == tuple.Item1 && nextMarker.Item2 == tuple.Item2)
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");

                tuple = nextMarker;

                messageId++;

            } while (tuple != null);

            return tableData;
        }

        #endregion

        #region Structs

        // ReSharper disable once InconsistentNaming
        public enum BitField2Values : byte
        {
            /// <summary>
            /// Flag bits for the byte built by CalculateBitField2Value; bit 0x80 is unused.
            /// </summary>
            ENABLED = 0x01,
            REPORT_USER_LOCATION = 0x02,
            IGNORE_DOOR_CONTACT = 0x04,
            APB_SOFT = 0x08,
            ExcludeSupervisor = 0x10,
            ExcludeSecurity = 0x20,
            APB_DAILY_RESET = 0x40,
        }

        // ReSharper disable once InconsistentNaming
        public enum BitField3Values : byte
        {
            /// <summary>
            /// Flag bits for CalculateBitField3Value; values must stay in step with the panel's
            /// record layout.
            /// </summary>
            DoNotUnlockIfPairedDoorOpen = 0x01,
            DoNotUnlockInputOutsideRequestOnly = 0x02,
            MemberOfGlobalBuzzer = 0x04,
            SuppressMotionOnDoorOpen = 0x10,
            DoNotUnlockInputWhenOff = 0x20,
            KeepUnlockedInputWhenOff = 0x40,
        }

        // ReSharper disable once InconsistentNaming
        public enum BitField4Values : byte
        {
            /// <summary>
            /// Duration fields use the Bit0/Bit1 pairs together as two-bit numbers rather than as
            /// independent flags.
            /// </summary>
            DisableHeldOpenPreWarning = 0x01,
            HeldOpenBuzzerTimeBit0 = 0x02,
            HeldOpenBuzzerTimeBit1 = 0x04,
            EnableHeldOpenInPublicMode = 0x10,
            HeldOpenPublicBuzzerTimerBit0 = 0x20,
            HeldOpenPublicBuzzerTimerBit1 = 0x40,
        }

        // ReSharper disable once InconsistentNaming
        public enum BitFieldValues : byte
        {
            /// <summary>
            /// All eight bits of the BitFieldValues byte are assigned, so a new option cannot be
            /// added to this byte.
            /// </summary>
            AUTO_OPNER_EXIST = 0x01,
            AUTO_OPNER_NOT_OPEN_BY_CARD = 0x02,
            AUTO_OPNER_OPEN_BY_REX = 0x04,
            AUTO_OPNER_OPEN_BY_MOTION = 0x08,
            DO_NOT_UNLOCK_ON_EMERGENCY_ALARM = 0x10,
            DUAL_CARD_FIRST_CARD_SUPERVISOR = 0x20,
            PLAY_SOUND_WHEN_DOOR_OPEN = 0x40,
            COMPLY_WITH_ALARM_CONTROL = 0x80,
        }

        // ReSharper disable once InconsistentNaming
        public enum DisableFieldValues : byte
        {
            /// <summary>
            /// Bits for the disable byte; like BitFieldValues, every bit is taken.
            /// </summary>
            FORCED_OPEN = 0x01,
            HELD_OPEN = 0x02,
            FORCED_OPEN_BUZZER = 0x04,
            HELD_OPEN_BUZZER = 0x08,
            UNLOCK_BY_MOTION = 0x10,
            LOCK_AFTER_DOOR_OPEN = 0x20,
            FORCED_OPEN_BUZZER_STOP_BY_DOOR_CLOSE = 0x40,
            HELD_OPEN_BUZZER_STOP_BY_DOOR_CLOSE = 0x80,
        }

        #endregion

    }
}
