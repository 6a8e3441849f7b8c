/*
 * Turns a door configuration collection into the byte image of the door table and then into upload
 * packets. PopulateDataArray may first add a door 0 to the caller's collection, then writes each
 * door as a 32-byte record into TableRawByte, with the Calculate helpers packing boolean settings
 * into flag bytes. It ends by refreshing the bank and sector counts. GetTablePackets reads those
 * counts and TableRawByte, so it gives meaningful packets only after PopulateDataArray has run on
 * the same instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.ByteTools;

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// Writes one fixed-size record per door into TableRawByte and splits the result into bank and
    /// sector packets.
    /// </summary>
    public class ODMDoorConfigTableFormatter : OneBankTableFormatter<ODMDoorConfigTable, ODMDoorConfigTableCollection>
    {
        /// <summary>
        /// The panel id goes to the base class. It becomes PanelId, which is used in the stream
        /// label and in every packet built by GetTablePackets.
        /// </summary>
        public ODMDoorConfigTableFormatter(uint panelId) : base(panelId)
        {

        }

        /// <summary>
        /// The first bank used by GetTablePackets.
        /// </summary>
        public override int StartBank => 110;

        /// <summary>
        /// The tenant, customer and site time zone arguments are not used here; only the collection
        /// drives the table. The collection itself can change, because a missing door 0 is added to
        /// it and stays there after the call.
        /// </summary>
        public override void PopulateDataArray(Guid tenantId, Db.Customer customer, TimeZoneInfo siteTimeZone, ODMDoorConfigTableCollection data)
        {
            // When no door 0 exists, one is cloned from the lowest-numbered door, with readers set
            // to 8 and time zone 0. An empty collection gets no door 0.
            if (!data.Where(a => a.DoorNum == 0).Any())
            {
                // Despite its name, doorZero is the lowest-numbered existing door and is only the
                // template for the new door 0. Settings not listed in the initializer, such as
                // REXUnlockTime, RexTimeout, DefaultSecurityLevel and ResetAPBOnHour, are not
                // copied and keep a new ODMDoorConfigTable's starting values.
                var doorZero = data.OrderBy(a => a.DoorNum).FirstOrDefault();

                // A null template means the collection was empty, so nothing is added and the
                // write below produces no door records.
                if (doorZero != null)
                    data.Add(new ODMDoorConfigTable()
                    {
                        AllowedHeldOpenTime = doorZero.AllowedHeldOpenTime,
                        APBExcludeSecurity = doorZero.APBExcludeSecurity,
                        APBExcludeSupervisor = doorZero.APBExcludeSupervisor,
                        APBIgnoreDoorContact = doorZero.APBIgnoreDoorContact,
                        APBReportUserLocation = doorZero.APBReportUserLocation,
                        APBSoft = doorZero.APBSoft,
                        APBTimeOut = doorZero.APBTimeOut,
                        AperioAddress = doorZero.AperioAddress,
                        AutoOpenerNotOpenedWithCard = doorZero.AutoOpenerNotOpenedWithCard,
                        AutoOpenerOpenWithMotion = doorZero.AutoOpenerOpenWithMotion,
                        AutoOpenerOpenWithRex = doorZero.AutoOpenerOpenWithRex,
                        CustomerId = doorZero.CustomerId,
                        DeviceId = doorZero.DeviceId,
                        DisableForcedOpen = doorZero.DisableForcedOpen,
                        DisableForcedOpenBuzzer = doorZero.DisableForcedOpenBuzzer,
                        DisableForcedOpenBuzzerStoppedByDoorClose = doorZero.DisableForcedOpenBuzzerStoppedByDoorClose,
                        DisableHeldOpen = doorZero.DisableHeldOpen,
                        DisableHeldOpenBuzzer = doorZero.DisableHeldOpenBuzzer,
                        DisableHeldOpenBuzzerStoppedByDoorClose = doorZero.DisableHeldOpenBuzzerStoppedByDoorClose,
                        DisableLockAfterDoorOpen = doorZero.DisableLockAfterDoorOpen,
                        DisableUnlockByMotion = doorZero.DisableUnlockByMotion,
                        DoNotUnlockIfPairedDoorOpen = doorZero.DoNotUnlockIfPairedDoorOpen,
                        DoNotUnlockOnEmergencyAlarm = doorZero.DoNotUnlockOnEmergencyAlarm,
                        DoorNum = 0,
                        DualCredentialFirstCardMustBeSupervisor = doorZero.DualCredentialFirstCardMustBeSupervisor,
                        EnableAPB = doorZero.EnableAPB,
                        HandicapOpenerExists = doorZero.HandicapOpenerExists,
                        HandicapUnlockDelay = doorZero.HandicapUnlockDelay,
                        HandicapUnlockTime = doorZero.HandicapUnlockTime,
                        HolidayGroupIndex = doorZero.HolidayGroupIndex,
                        InsideAreaNumber = doorZero.InsideAreaNumber,
                        InsideReaderNum = 8,
                        OutsideAreaNumber = doorZero.OutsideAreaNumber,
                        OutsideReaderNum = 8,
                        PanelId = doorZero.PanelId,
                        PlaySoundOnDoorOpen = doorZero.PlaySoundOnDoorOpen,
                        TimeZoneIndex = 0,
                        UnlockDelay = doorZero.UnlockDelay,
                        UnlockTime = doorZero.UnlockTime
                    });
            }

            // The array order is the order the door records are written.
            var ordered = data.AsOrdered().ToArray();
            using MemoryStream stream = new(TableRawByte);

            // The stream wraps the existing TableRawByte array, so the writes go straight into the
            // table and a MemoryStream over a fixed array cannot grow past its length. The string
            // argument labels this write with the panel id.
            stream.WriteTo(
                true,
                writer =>
                {
                    // Several bytes are derived rather than copied. UnlockTime is raised to at
                    // least HandicapUnlockDelay + HandicapUnlockTime + 1, so delay 3, time 5 and
                    // unlock 4 write 9. REXUnlockTime is divided by 500, so 1500 becomes 3. A null
                    // reader becomes 8. A KeepDoorUnlockedWhileInputActive value of 2 becomes 65,
                    // and null becomes 255. An enabled, positive APBTimeOut of 120 becomes 12. A
                    // ResetAPBOnHour above 23 becomes 0. Area numbers are written only when APB or
                    // user-location reporting is on.
                    writer.PartitionBy(ordered, 32, (door, index) =>
                    {
                        // Field order is the binary layout, read by position. Counting the int as
                        // 4 bytes and each short as 2, the record, including the trailing padding
                        // byte, totals 32 bytes, the size passed to PartitionBy.
                        writer.WriteInt(door.DeviceId)
                        .WriteByte(door.TimeZoneIndex)
                        .WriteByte(door.HolidayGroupIndex)
                        .WriteShort(door.UnlockDelay)
                        .WriteShort(door.UnlockTime < door.HandicapUnlockDelay + door.HandicapUnlockTime + 1 ? door.HandicapUnlockDelay + door.HandicapUnlockTime + 1 : door.UnlockTime)
                        .WriteShort(door.AllowedHeldOpenTime)
                        .WriteByte(door.HandicapUnlockDelay)
                        .WriteByte(door.REXUnlockTime / 500, "REX Unlock Time")
                        .WriteByte(door.HandicapUnlockTime)
                        .WriteByte(0, "Reserved")
                        .WriteByte(door.OutsideReaderNum == null ? (byte)8 : door.OutsideReaderNum.Value)
                        .WriteByte(door.InsideReaderNum == null ? (byte)8 : door.InsideReaderNum.Value)
                        .WriteByte(CalculateDisableBitValue(door))
                        .WriteByte(CalculateBitFieldValue(door))
                        .WriteByte(door.DefaultSecurityLevel ?? 0)
                        .WriteByte(door.AperioAddress == null ? (byte)0 : door.AperioAddress.Value)
                        .WriteByte(CalculateBitField2Value(door))
                        .WriteByte((byte)((door.EnableAPB || door.APBReportUserLocation) && door.OutsideAreaNumber != null ? door.OutsideAreaNumber : 0))
                        .WriteByte((byte)((door.EnableAPB || door.APBReportUserLocation) && door.InsideAreaNumber != null ? door.InsideAreaNumber : 0))
                        .WriteByte((byte)(door.EnableAPBTimeOut && (door.APBTimeOut != null && door.APBTimeOut > 0) && door.APBTimeOut != null ? door.APBTimeOut / 10 : 0))
                        .WriteByte(CalculateBitField3Value(door))
                        .WriteByte((byte)(door.KeepDoorUnlockedWhileInputActive == null ? 255 : (byte)(door.KeepDoorUnlockedWhileInputActive + 63)))
                        .WriteByte(door.RexTimeout)
                        .WriteByte((byte)(door.ResetAPBOnHour > 23 ? 0 : door.ResetAPBOnHour))
                        .WriteByte(CalculateBitField4Value(door))
                        .WritePadding(1, 0);
                    }, 0);
                },
                $"ODM_DoorConfig_{PanelId}"
            );

            // Runs after the write, so the sector and word counts that GetTablePackets reads come
            // from the finished table.
            UpdateBanksAndSectors();
        }


        /// <summary>
        /// Flag bits for the record byte that CalculateBitFieldValue builds, one boolean setting
        /// per bit.
        /// </summary>
        public enum BitFieldValues : byte
        {
            /// <summary>
            /// Set from HandicapOpenerExists.
            /// </summary>
            AUTO_OPNER_EXIST = 0b00000001,
            AUTO_OPNER_NOT_OPEN_BY_CARD = 0b00000010,
            AUTO_OPNER_OPEN_BY_REX = 0b00000100,
            AUTO_OPNER_OPEN_BY_MOTION = 0b00001000,
            DO_NOT_UNLOCK_ON_EMERGENCY_ALARM = 0b00010000,
            DUAL_CARD_FIRST_CARD_SUPERVISOR = 0b00100000,
            PLAY_SOUND_WHEN_DOOR_OPEN = 0b01000000,
            /// <summary>
            /// Set from ComplyWithAlarmControl, the top bit of the byte.
            /// </summary>
            COMPLY_WITH_ALARM_CONTROL = 0b10000000
        }

        /// <summary>
        /// Flag bits for the anti-passback byte built by CalculateBitField2Value. Bit 7 has no
        /// member and is never set.
        /// </summary>
        public enum BitField2Values : byte
        {
            ENABLED = 0b1,
            REPORT_USER_LOCATION = 0b10,
            IGNORE_DOOR_CONTACT = 0b100,
            APB_SOFT = 0b1000,
            ExcludeSupervisor = 0b10000,
            ExcludeSecurity = 0b100000,
            /// <summary>
            /// Set from ResetAPBDaily, and only when EnableAPB is true.
            /// </summary>
            APB_DAILY_RESET = 0b1000000
        }

        /// <summary>
        /// Bit 3 (0b1000) and bits 5 to 7 are never set.
        /// </summary>
        public enum BitField3Values : byte
        {
            /// <summary>
            /// Set from the door's DoNotUnlockIfPairedDoorOpen setting.
            /// </summary>
            DoNotUnlockIfPairedDoorOpen = 0b1,
            /// <summary>
            /// Set whenever KeepDoorUnlockedWhileInputActive has a value, the same condition under
            /// which its record byte is value + 63 instead of 255.
            /// </summary>
            UseKeepDoorUnlockedInput = 0b10,
            MemberOfGlobalBuzzer = 0b100,
            SuppressMotionOnDoorOpen = 0b10000
        }

        /// <summary>
        /// Bit 3 (0b1000) and bit 7 are never set.
        /// </summary>
        public enum BitField4Values : byte
        {
            DisableHeldOpenPreWarning = 0b1,
            HeldOpenBuzzerTimeBit0 = 0b10,
            HeldOpenBuzzerTimeBit1 = 0b100,
            EnableHeldOpenInPublicMode = 0b10000,
            HeldOpenPublicBuzzerTimerBit0 = 0b100000,
            HeldOpenPublicBuzzerTimerBit1 = 0b1000000
        }

        /// <summary>
        /// Each true setting ORs in its own bit, so a door with HandicapOpenerExists and
        /// PlaySoundOnDoorOpen gives 0b01000001, which is 0x41.
        /// </summary>
        private byte CalculateBitFieldValue(ODMDoorConfigTable doorConfigTable)
        {
            BitFieldValues result = 0x0;
            if (doorConfigTable.HandicapOpenerExists)
                result |= BitFieldValues.AUTO_OPNER_EXIST;
            if (doorConfigTable.AutoOpenerNotOpenedWithCard)
                result |= BitFieldValues.AUTO_OPNER_NOT_OPEN_BY_CARD;
            if (doorConfigTable.AutoOpenerOpenWithMotion)
                result |= BitFieldValues.AUTO_OPNER_OPEN_BY_MOTION;
            if (doorConfigTable.AutoOpenerOpenWithRex)
                result |= BitFieldValues.AUTO_OPNER_OPEN_BY_REX;
            if (doorConfigTable.DoNotUnlockOnEmergencyAlarm)
                result |= BitFieldValues.DO_NOT_UNLOCK_ON_EMERGENCY_ALARM;
            if (doorConfigTable.DualCredentialFirstCardMustBeSupervisor)
                result |= BitFieldValues.DUAL_CARD_FIRST_CARD_SUPERVISOR;
            if (doorConfigTable.PlaySoundOnDoorOpen)
                result |= BitFieldValues.PLAY_SOUND_WHEN_DOOR_OPEN;
            if (doorConfigTable.ComplyWithAlarmControl)
                result |= BitFieldValues.COMPLY_WITH_ALARM_CONTROL;
            return (byte)result;
        }

        /// <summary>
        /// Example: EnableAPB with APBSoft and nothing else sets ENABLED, REPORT_USER_LOCATION and
        /// APB_SOFT, which gives 1 + 2 + 8 = 0x0B.
        /// </summary>
        private byte CalculateBitField2Value(ODMDoorConfigTable doorConfigTable)
        {
            BitField2Values result = 0x0;
            // The soft, exclude and daily-reset flags count only while APB is enabled.
            // Ignore-door-contact is sent regardless.
            if (doorConfigTable.EnableAPB)
            {
                result |= BitField2Values.ENABLED;

                if (doorConfigTable.APBSoft)
                    result |= BitField2Values.APB_SOFT;
                if (doorConfigTable.APBExcludeSecurity)
                    result |= BitField2Values.ExcludeSecurity;
                if (doorConfigTable.APBExcludeSupervisor)
                    result |= BitField2Values.ExcludeSupervisor;
                if (doorConfigTable.ResetAPBDaily)
                    result |= BitField2Values.APB_DAILY_RESET;
            }

            if (doorConfigTable.APBIgnoreDoorContact)
                result |= BitField2Values.IGNORE_DOOR_CONTACT;
            // Enabling APB also sets user-location reporting, matching the area-number bytes
            // written for either flag.
            if (doorConfigTable.APBReportUserLocation || doorConfigTable.EnableAPB)
                result |= BitField2Values.REPORT_USER_LOCATION;

            return (byte)result;
        }

        /// <summary>
        /// Builds the third flag byte. For example, a door that uses the global buzzer and has a
        /// keep-unlocked input value gives 0b110, which is 0x06.
        /// </summary>
        private byte CalculateBitField3Value(ODMDoorConfigTable doorConfigTable)
        {
            BitField3Values result = 0x0;
            if (doorConfigTable.UseGlobalBuzzer)
                result |= BitField3Values.MemberOfGlobalBuzzer;
            if (doorConfigTable.DoNotUnlockIfPairedDoorOpen)
                result |= BitField3Values.DoNotUnlockIfPairedDoorOpen;
            if (doorConfigTable.KeepDoorUnlockedWhileInputActive != null)
                result |= BitField3Values.UseKeepDoorUnlockedInput;
            if (doorConfigTable.SuppressMotionOnDoorOpen)
                result |= BitField3Values.SuppressMotionOnDoorOpen;
            return (byte)result;
        }

        /// <summary>
        /// Example: held-open buzzer at fifteen seconds, public mode enabled and the public buzzer
        /// at ten seconds gives 0b110 + 0b10000 + 0b1000000, which is 0x56. The public buzzer bits
        /// are set from HeldOpenPublicBuzzerTime even when EnableHeldOpenInPublicMode is false.
        /// </summary>
        private byte CalculateBitField4Value(ODMDoorConfigTable doorConfigTable)
        {
            BitField4Values result = 0x0;

            if (doorConfigTable.DisableHeldOpenPreWarning)
                result |= BitField4Values.DisableHeldOpenPreWarning;

            // The buzzer time is a two-bit code in bits 1 and 2: five seconds is 01, ten is 10,
            // fifteen is 11, and any other value leaves 00.
            if (doorConfigTable.HeldOpenBuzzerTime == HeldOpenDuration.FiveSeconds)
                result |= BitField4Values.HeldOpenBuzzerTimeBit0;
            if (doorConfigTable.HeldOpenBuzzerTime == HeldOpenDuration.TenSeconds)
                result |= BitField4Values.HeldOpenBuzzerTimeBit1;
            if (doorConfigTable.HeldOpenBuzzerTime == HeldOpenDuration.FifteenSeconds)
            {
                result |= BitField4Values.HeldOpenBuzzerTimeBit0;
                result |= BitField4Values.HeldOpenBuzzerTimeBit1;
            }

            if (doorConfigTable.EnableHeldOpenInPublicMode)
                result |= BitField4Values.EnableHeldOpenInPublicMode;

            // Same two-bit code as the held-open buzzer time, here in bits 5 and 6.
            if (doorConfigTable.HeldOpenPublicBuzzerTime == HeldOpenDuration.FiveSeconds)
                result |= BitField4Values.HeldOpenPublicBuzzerTimerBit0;
            if (doorConfigTable.HeldOpenPublicBuzzerTime == HeldOpenDuration.TenSeconds)
                result |= BitField4Values.HeldOpenPublicBuzzerTimerBit1;
            if (doorConfigTable.HeldOpenPublicBuzzerTime == HeldOpenDuration.FifteenSeconds)
            {
                result |= BitField4Values.HeldOpenPublicBuzzerTimerBit0;
                result |= BitField4Values.HeldOpenPublicBuzzerTimerBit1;
            }

            return (byte)result;
        }

        /// <summary>
        /// Flag bits for the disable byte that CalculateDisableBitValue builds, one setting per bit
        /// with all eight bits used.
        /// </summary>
        public enum DisableFieldValues : byte
        {
            FORCED_OPEN = 0b00000001,
            HELD_OPEN = 0b00000010,
            FORCED_OPEN_BUZZER = 0b00000100,
            HELD_OPEN_BUZZER = 0b00001000,
            UNLOCK_BY_MOTION = 0b00010000,
            LOCK_AFTER_DOOR_OPEN = 0b00100000,
            FORCED_OPEN_BUZZER_STOP_BY_DOOR_CLOSE = 0b01000000,
            HELD_OPEN_BUZZER_STOP_BY_DOOR_CLOSE = 0b10000000
        }
        /// <summary>
        /// Example: a door with only DisableHeldOpen set gives HELD_OPEN plus HELD_OPEN_BUZZER,
        /// which is 0b1010, or 0x0A.
        /// </summary>
        private byte CalculateDisableBitValue(ODMDoorConfigTable doorConfigTable)
        {
            DisableFieldValues result = 0x0;

            if (doorConfigTable.DisableForcedOpen)
                result |= DisableFieldValues.FORCED_OPEN;
            if (doorConfigTable.DisableHeldOpen)
                result |= DisableFieldValues.HELD_OPEN;
            if (doorConfigTable.DisableForcedOpenBuzzer)
                result |= DisableFieldValues.FORCED_OPEN_BUZZER;
            // Disabling held-open also disables its buzzer, even when DisableHeldOpenBuzzer is
            // false.
            if (doorConfigTable.DisableHeldOpenBuzzer || doorConfigTable.DisableHeldOpen)
                result |= DisableFieldValues.HELD_OPEN_BUZZER;
            if (doorConfigTable.DisableUnlockByMotion)
                result |= DisableFieldValues.UNLOCK_BY_MOTION;
            if (doorConfigTable.DisableLockAfterDoorOpen)
                result |= DisableFieldValues.LOCK_AFTER_DOOR_OPEN;
            if (doorConfigTable.DisableForcedOpenBuzzerStoppedByDoorClose)
                result |= DisableFieldValues.FORCED_OPEN_BUZZER_STOP_BY_DOOR_CLOSE;
            if (doorConfigTable.DisableHeldOpenBuzzerStoppedByDoorClose)
                result |= DisableFieldValues.HELD_OPEN_BUZZER_STOP_BY_DOOR_CLOSE;

            return (byte)result;
        }

        /// <summary>
        /// Reads NumOfValidWordsInSector, NumOfValidSectorsInBank and TableRawByte as they were
        /// left by the last PopulateDataArray. The same instance must therefore be populated first,
        /// or the packets reflect stale or empty counts.
        /// </summary>
        public override IEnumerable<ProtectorNet.Controllers.TablePacket> GetTablePackets()
        {
            var bank = (byte)StartBank;
            byte sector = 0;
            List<ProtectorNet.Controllers.TablePacket> packets = new List<ProtectorNet.Controllers.TablePacket>();
            // Despite its name, this holds the bank and sector for the next pass. It is null only
            // before the first pass and after the walk ends.
            Tuple<byte, byte>? lastSector = null;
            // Packet numbers start at 1 and rise by one for every sector visited.
            uint packetNum = 1;

            // The first pass uses StartBank and sector 0. Later passes take the bank and sector
            // from GetTheNextBankSector, and the loop ends when it returns null.
            do
            {
                if (lastSector != null)
                {
                    bank = lastSector.Item1;
                    sector = lastSector.Item2;
                }

                // Sectors with no valid words send no packet, but packetNum still advances, so
                // packet numbers can have gaps.
                if (NumOfValidWordsInSector[sector] > 0)
                {
                    // Each packet is an ODM_COMMAND, and the two ODM configuration acknowledgement
                    // types are the responses this packet is paired with.
                    ProtectorNet.Controllers.TablePacket packet = new ProtectorNet.Controllers.TablePacket(PanelId, ServerPacketType.ODM_COMMAND, PanelPacketType.ODM_CFG_SEC_ACK, PanelPacketType.ODM_CFG_BANK_ACK, packetNum);

                    // Four-byte header: bank, sector, valid sectors in the bank, and valid words
                    // in this sector.
                    byte[] prefix = new byte[] { bank, sector, NumOfValidSectorsInBank, NumOfValidWordsInSector[sector] };

                    // Payload size is in bytes, two per word, so 100 words give 200 bytes.
                    packet.InitPayloadBuffer(prefix.Length, NumOfValidWordsInSector[sector] * 2);

                    // Word counts are at most 255 because they come from a byte array, so a
                    // payload is at most 510 bytes.
                    byte[] data = new byte[NumOfValidWordsInSector[sector] * 2];

                    // Each sector occupies 256 bytes of TableRawByte, so its data starts at sector
                    // << 8. For sector 1 with 100 valid words, bytes 256 to 455 are copied.
                    for (int i = 0; i < data.Length; i++)
                        data[i] = TableRawByte[(sector << 8) + i];

                    packet.SetPayloadHeader(prefix);
                    packet.SetPayload(data);
                    // The identifiers repeat the packet number, bank and sector so each packet can
                    // be matched to its place in the walk.
                    packet.SetPacketIdentifiers(packetNum, bank, sector);

                    packets.Add(packet);
                }

                // The next pair is computed from the current bank and sector, and a null result
                // marks the end of the table.
                var nextSector = GetTheNextBankSector(bank, sector);
                // Throws if the next bank and sector repeat the current ones, which would
                // otherwise loop forever.
                if (nextSector != null && lastSector != null && nextSector.Item1 == lastSector.Item1 && nextSector.Item2 == lastSector.Item2)
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");

                lastSector = nextSector;
                // Advances even for skipped sectors, which keeps numbering tied to walk position.
                packetNum++;
            } while (lastSector != null);

            // If no visited sector has valid words, the list is empty.
            return packets;
        }
    }
}
