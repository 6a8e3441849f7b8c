/*
 * Fills the inherited TableRawByte buffer in place with six regions of panel settings, each at a
 * fixed address, and then cuts that buffer into download packets. PopulateDataArray writes every
 * region in one ByteWriter pass. It then records how many words each sector holds and how many
 * sectors are valid, and sets the last bank and sector. GetTablePackets reads those same inherited
 * fields, so it must run after PopulateDataArray. The private Calculate methods each fold one
 * record's boolean and enum settings into a single byte, using the nested flag enums. Only the
 * first entry of the supplied collection is encoded.
 */
using ProtectorNet.ByteTools;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers;
using ProtectorNet.Db;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ProtectorNet.ByteTable
{
    public class PRSDeviceConfigTableFormatter : PRSOneBankTableFormatter<IPRSCombinedConfigTable, PRSCombinedConfigTableCollection>
    {
        /// <summary>
        /// Device records take 3 bytes each, so 16 of them fill 0x00–0x2F and stay below the reader
        /// region at 0x40.
        /// </summary>
        public const int DEVICE_CFG_START_ADDR = 0x00;
        public const int NUM_OF_BYTES_PER_DEVICE_CFG_RECORD = 3;
        public const int NUM_OF_DEVICE_CFGS = 16;

        /// <summary>
        /// Reader slots sit 32 bytes apart: 8 × 32 = 0x100, so the reader region runs from 0x40 up
        /// to exactly 0x140, where elevators begin.
        /// </summary>
        public const int READER_CFG_START_ADDR = 0x40;
        public const int NUM_OF_BYTES_PER_READER_CFG_RECORD = 20;
        public const int NUM_OF_READERS = 8;
        public const int BYTE_TOTAL_WITH_OFFSET_READER_CFG_RECORD = 32;
        

        /// <summary>
        /// 4 elevator slots × 16 bytes = 0x40, so this region ends at 0x180, the door start
        /// address.
        /// </summary>
        public const int ELEVATOR_CFG_START_ADDR = 0x140;
        public const int NUM_OF_BYTES_PER_ELEVATOR_CFG_RECORD = 12;
        public const int NUM_OF_ELEVATORS = 4;
        public const int BYTE_TOTAL_WITH_OFFSET_ELEVATOR_CFG_RECORD = 16;

        /// <summary>
        /// Door records use a 32-byte stride with no spare bytes. The span from 0x180 to the input
        /// region at 0xA80 is 0x900 bytes, which holds 72 such records.
        /// </summary>
        public const int DOOR_CFG_START_ADDR = 0x180;
        public const int NUM_OF_BYTES_PER_DOOR_CFG_RECORD = 32;
        public const int NUM_OF_DOORS = 72;
        public const int BYTE_TOTAL_WITH_OFFSET_DOOR_CFG_RECORD = 32;
        
        /// <summary>
        /// 96 input records × 18 bytes = 0x6C0, which ends exactly at 0x1140, where the output
        /// region starts.
        /// </summary>
        public const int IOBOARD_INPUT_CFG_START_ADDR = 0xA80;
        public const int NUM_OF_BYTES_PER_IOBOARD_INPUT_CFG_RECORD = 18;
        public const int NUM_OF_IOBOARD_INPUT_CFG_RECORD = 96;
        public const int BYTE_TOTAL_WITH_OFFSET_IOBOARD_INPUT_CFG_RECORD = 18;

        /// <summary>
        /// 96 output records × 10 bytes = 0x3C0, so the whole layout ends at 0x1500.
        /// </summary>
        public const int IOBOARD_OUTPUT_CFG_START_ADDR = 0x1140;
        public const int NUM_OF_BYTES_PER_IOBOARD_OUTPUT_CFG_RECORD = 10;
        public const int NUM_OF_IOBOARD_OUTPUT_CFG_RECORD = 96;
        public const int BYTE_TOTAL_WITH_OFFSET_IOBOARD_OUTPUT_CFG_RECORD = 10;

        public PRSDeviceConfigTableFormatter(uint panelId) : base(panelId) { }

        /// <summary>
        /// Bank 409 is 0x199; GetTablePackets sends it low byte first, as 0x99 then 0x01.
        /// </summary>
        public override int StartBank => 409;

        /// <summary>
        /// Overwrites TableRawByte region by region, then derives the sector bookkeeping that
        /// GetTablePackets depends on. The tenant, customer and time-zone arguments are not read
        /// here.
        /// </summary>
        public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, PRSCombinedConfigTableCollection dataCollection)
        {
            // Only the first configuration set in the collection is encoded.
            var data = dataCollection.FirstOrDefault();
            var packets = new List<TablePacket>();

            // A MemoryStream built over an existing array writes straight into TableRawByte and
            // cannot grow past that array's length.
            using (var stream = new MemoryStream(TableRawByte))
            {
                ByteWriter.WriteTo(stream, true, (writer)=> 
                {
                    // When the first device is a two-door two-reader board, I/O indexes are
                    // shifted by 0x40 (64) further down. For example, input index 3 is written as
                    // 67. This applies to Do Not Unlock Input, Linked IO Index, and reader
                    // LED/buzzer output targets.
                    bool offsetIOIndexes = data.DeviceConfigTables[0].DeviceType == DeviceType.Door_2Door2Reader;
                    // Every region is positioned by its constant start address, not by where the
                    // previous region stopped.
                    writer.MoveToPos(DEVICE_CFG_START_ADDR);

                    writer.PartitionBy(data.DeviceConfigTables.AsOrdered(), NUM_OF_BYTES_PER_DEVICE_CFG_RECORD, (item, index) =>
                    {
                        // A disabled device keeps its type byte but gets 0 for both address and
                        // config index.
                        writer.WriteByte((byte)item.DeviceType, "Device Type")
                            .WriteByte((byte)(item.Enabled ? item.DeviceAddress : 0), "Device Address")
                            .WriteByte(item.Enabled ? item.DeviceConfigIndex : 0, "Device Config Index");
                    }, 0, "Device Config");

                    writer.MoveToPos(READER_CFG_START_ADDR);
                    
                    writer.PartitionBy(data.ReaderConfigTables.AsOrdered(), BYTE_TOTAL_WITH_OFFSET_READER_CFG_RECORD, (item, index) =>
                    {
                        // Despite its name, this holds the other-side reader number, or 0 when
                        // there is none; it is written as "Other Side Reader".
                        var doorIndex = item.OtherSideReaderNum.HasValue ? item.OtherSideReaderNum.Value : 0;
                        // The linked config index is the ElevatorNum of the first elevator using
                        // this reader, or the DoorNum of the first door that has it as inside or
                        // outside reader. It stays 0 when nothing matches or the reader links to
                        // neither.
                        var targetIndex = 0;
                        if (item.LinkedDevice == ReaderLinkedDevice.Elevator)
                            targetIndex = data.ElevatorConfigTables.Where(e => e.ReaderNum == item.ReaderNum).Select(e => e.ElevatorNum).FirstOrDefault();
                        else if (item.LinkedDevice == ReaderLinkedDevice.Door)
                            targetIndex = data.DoorConfigTables.Where(a =>
                                (a.InsideReaderNum.GetValueOrDefault() == item.ReaderNum) ||
                                (a.OutsideReaderNum.GetValueOrDefault() == item.ReaderNum))
                            .Select(a => a.DoorNum).FirstOrDefault();

                        // 24 bytes are written into the 32-byte slot. Each missing action id
                        // becomes 0xFF, one 0xFF pad byte sits before the reader action index, and
                        // forwarding delay and security level are always 0.
                        writer.WriteInt(item.DeviceId, "Device Id")
                            .WriteByte(item.KeyPadInputInterval, "Keypad Interval")
                            .WriteByte(item.ReaderInputInterval, "Input Interval")
                            .WriteByte(item.BackToBackInterferenceFilterInterval, "Back to Back Filter Interval")
                            .WriteByte(item.SameCardFilterInterval, "Same Card Filter Interval")
                            .WriteByte(CalculateReaderBitField(item), "Reader Bit Field")
                            .WriteByte(item.ReaderTSAction0Id.HasValue ? (byte)item.ReaderTSAction0Id.Value : (byte)0xFF, "Action Index 0")
                            .WriteByte(item.ReaderTSAction1Id.HasValue ? (byte)item.ReaderTSAction1Id.Value : (byte)0xFF, "Action Index 1")
                            .WriteByte(item.ReaderTSAction2Id.HasValue ? (byte)item.ReaderTSAction2Id.Value : (byte)0xFF, "Action Index 2")
                            .WriteByte(item.ReaderTSAction3Id.HasValue ? (byte)item.ReaderTSAction3Id.Value : (byte)0xFF, "Action Index 3")
                            .WriteByte(item.ReaderTSAction4Id.HasValue ? (byte)item.ReaderTSAction4Id.Value : (byte)0xFF, "Action Index 4")
                            .WritePadding(1, 0xFF)
                            .WriteByte(item.ReaderActionId.HasValue ? (byte)item.ReaderActionId.Value : (byte)0xFF, "Reader Action Index")
                            .WriteByte(CalculateReaderBitField2(item), "Reader Bitfield 2")
                            .WriteByte((byte)item.LinkedDevice, "Linked Device")
                            .WriteByte((byte)targetIndex, "Linked Device Config Index")
                            .WriteByte((byte)doorIndex, "Other Side Reader")
                            .WriteByte(item.ReaderPinDigitMax, "Reader Pin Digit Max")
                            .WriteByte(item.OSDPEncryptionCode, "OSDP Enc Code")
                            .WriteByte(0, "Forwarding Delay")
                            .WriteByte(0, "Reader Security Level");
                    }, 0, "Reader Config");

                    writer.MoveToPos(ELEVATOR_CFG_START_ADDR);

                    writer.PartitionBy(data.ElevatorConfigTables.AsOrdered(), BYTE_TOTAL_WITH_OFFSET_ELEVATOR_CFG_RECORD, (item, index) =>
                    {
                        // 12 bytes go into each 16-byte slot; the elevator bit field is 1 when
                        // button sensing is on and 0 otherwise.
                        writer.WriteInt(item.DeviceId, "Device Id")
                            .WriteByte((item.ButtonSensing)?1:0, "Elevator Bit Field")
                            .WriteByte(item.SecurityLevel, "Security Level")
                            .WriteByte(item.InputWaitTime, "Input Wait Time")
                            .WriteByte(item.RelayPulseTime, "Relay Pulse Time")
                            .WriteByte((byte)item.ReaderNum, "Reader")
                            .WriteByte(item.StartRelayIndex, "Start Relay Index")
                            .WriteByte(item.EndRelayIndex, "End Relay Index")
                            .WriteByte((byte)item.LinkedExpanders, "Linked Expanders");
                    }, 0, "Elevator Config");

                    writer.MoveToPos(DOOR_CFG_START_ADDR);

                    writer.PartitionBy(data.DoorConfigTables.AsOrdered(), BYTE_TOTAL_WITH_OFFSET_DOOR_CFG_RECORD, (item, index) =>
                    {
                        // Unlock time is raised to at least the auto-opener delay plus the
                        // auto-opener time plus 1. For example, delay 2 and time 5 give a minimum
                        // of 8, so an UnlockTime of 5 is written as 8, while 10 stays 10.
                        var unlockTime = item.UnlockTime < item.HandicapUnlockDelay + item.HandicapUnlockTime + 1 ? (short)(item.HandicapUnlockDelay + item.HandicapUnlockTime + 1) : item.UnlockTime;

                        // Default security level, using 0 when null, and FirstCardInHoldOff share
                        // the single byte written at offset 20.
                        var nibble3 = new Nibble(item.DefaultSecurityLevel ?? 0, item.FirstCardInHoldOff);

                        // The record fills exactly 32 bytes, closing with one zero pad byte. REX
                        // unlock time is divided by 500, so 1500 is written as 3. APB timeout is
                        // divided by 10, so 120 is written as 12, but only when the timeout is
                        // enabled and positive. A missing reader number is written as 0x08, the
                        // value of NUM_OF_READERS. A reset hour above 23 becomes 0. Area numbers
                        // are sent only when APB or user-location reporting is on.
                        writer.WriteInt(item.DeviceId, "Device Id")  //0 - 3
                        .WriteByte(item.TimeZoneIndex, "Time Zone Index")  //4
                        .WriteByte(item.HolidayGroupIndex, "Holiday Group Index")  //5
                        .WriteShort(item.UnlockDelay, "Unlock Delay")  //6 - 7
                        .WriteShort(unlockTime, "Unlock Time")  //8 - 9
                        .WriteShort(item.AllowedHeldOpenTime, "Allowed Held Open Time")  //10 - 11
                        .WriteByte(item.HandicapUnlockDelay, "Auto Opener Unlock Delay")  //12
                        .WriteByte(item.REXUnlockTime/500, "REX Unlock Time")  //13
                        .WriteByte(item.HandicapUnlockTime, "Auto Opener Unlock Time")  //14
                        .WriteByte((item.DoNotUnlockInput.HasValue?item.DoNotUnlockInput.Value + (offsetIOIndexes ? READER_CFG_START_ADDR : 0) : 255), "Do Not Unlock Input")  //15
                        .WriteByte((!item.OutsideReaderNum.HasValue) ? (byte)0x08 : item.OutsideReaderNum.Value, "Outside Reader Num")  //16
                        .WriteByte((!item.InsideReaderNum.HasValue) ? (byte)0x08 : item.InsideReaderNum.Value, "Inside Reader Num")  //17
                        .WriteByte(CalculateDisableBitValue(item), "Disable Bit Field")  //18
                        .WriteByte(CalculateBitFieldValue(item), "Bit Field 1")	   //19
                        .WriteByte(nibble3.values, "Security Level/First Card In Hold Off")   //20
                        .WriteByte(item.AperioAddress.HasValue?item.AperioAddress.Value:(byte)0x00, "Aperio Address")	  //21
                        .WriteByte(CalculateBitField2Value(item), "Bit Field 2")	   //22
                        .WriteByte((item.EnableAPB || item.APBReportUserLocation) ? (byte)(item.OutsideAreaNumber ?? 0) : (byte)0, "Outside Area Num")	  //23
                        .WriteByte((item.EnableAPB || item.APBReportUserLocation) ? (byte)(item.InsideAreaNumber ?? 0) : (byte)0, "Inside Area Num")	  //24
                        .WriteByte((item.EnableAPBTimeOut && (item.APBTimeOut ?? 0) > 0 && (item.APBTimeOut.HasValue)) ? (byte)(item.APBTimeOut / 10) : 0, "APB Time Out")   //25
                        .WriteByte(CalculateBitField3Value(item), "Bit Field 3")	   //26
                        .WriteByte((item.KeepDoorUnlockedWhileInputActive == null) ? 0xFF : (byte)item.KeepDoorUnlockedWhileInputActive, "Keep Door Unlocked While Input Active")	   //27
                        .WriteByte((item.RexTimeout), "Rex Timeout")	   //28
                        .WriteByte((item.ResetAPBOnHour > 23) ? (byte)0 : (byte)item.ResetAPBOnHour, "Reset APB On Hour")	   //29
                        .WriteByte(CalculateBitField4Value(item), "Bit Field 4")	   //30
                        .WritePadding(1,0);	   //31
                    }, 0, "Door Config");

                    writer.MoveToPos(IOBOARD_INPUT_CFG_START_ADDR);

                    writer.PartitionBy(data.InputConfigTables.AsOrdered(), NUM_OF_BYTES_PER_IOBOARD_INPUT_CFG_RECORD, (item, index) =>
                    {
                        // The door index, or 0 when absent, fills the "Target" byte; the separate
                        // item.Target is written later as the action target.
                        var target = item.DoorIndex ?? 0;

                        // The offset is added to the item's own LinkedIOIndex property, and that
                        // changed value is what gets written at the end of the record.
                        if (offsetIOIndexes && item.LinkedIOIndex.HasValue)
                            item.LinkedIOIndex = item.LinkedIOIndex + PRSDeviceConfigTableFormatter.READER_CFG_START_ADDR;

                        // The 16 fields total 18 bytes, matching the stride. A missing time zone
                        // becomes 0 and a missing group, action or linked index becomes 0xFF.
                        writer.WriteByte(item.InputUsage, "Input Usage")
                        .WriteByte(CalculateInputBitFieldValues(item), "Bit Field")
                        .WriteByte(item.TimeZoneIndex ?? 0, "Time Zone Index")
                        .WriteByte(item.GroupIndex ?? 0xFF, "Holiday Group Index")
                        .WriteByte((byte)target, "Target")
                        .WriteByte(item.DetectionTime ?? 0, "Detection Time")
                        .WriteByte(item.ActionType, "Input Action Code")
                        .WriteByte(CalculateActionFlags(item), "Input Action Flags")
                        .WriteShort(item.Param1, "Param 1")
                        .WriteShort(item.Param2, "Param 2")
                        .WriteByte(item.Condition, "Input Action Condition")
                        .WriteByte(item.ConditionTarget, "Input Condition Target")
                        .WriteByte((byte)(item.OnActionId ?? 0xFF), "Input On Action Index")
                        .WriteByte(item.LinkedIOIndex ?? 0xFF, "Linked IO Index")
                        .WriteByte(item.Target, "Input Action Target")
                        .WriteByte(0, "RESERVED");
                    }, 0, "Input Config");

                    writer.MoveToPos(IOBOARD_OUTPUT_CFG_START_ADDR);

                    writer.PartitionBy(data.OutputConfigTables.AsOrdered(),  NUM_OF_BYTES_PER_IOBOARD_OUTPUT_CFG_RECORD, (item, index) =>
                    {
                        // The target is chosen by relay usage, checked in this order. Door-related
                        // usages with a door index use that index. Reader LED or buzzer uses the
                        // door index plus the optional 0x40 offset, so index 2 becomes 66.
                        // TimeZone1 always uses 0. Otherwise the explicit Target is used, or 0.
                        int target = 0;

                        // Relay usages whose target byte carries the door index.
                        int[] outputDoorIndexUsages = new int[] { (int)(OutputUsages.IDForcedOpen), (int)(OutputUsages.IDHeldOpen), (int)(OutputUsages.IDRexOpen), (int)(OutputUsages.IDUnlock), (int)(OutputUsages.IDDoorUnlockLPM), (int)(OutputUsages.UnlockInput), (int)(OutputUsages.IDDShutterOperation), (int)(OutputUsages.OutputTestOperation), (int)(OutputUsages.DenyMode), (int)(OutputUsages.APBFennoLin), (int)(OutputUsages.APBHold), (int)(OutputUsages.APBRelease), (int)(OutputUsages.AlarmOperation), (int)(OutputUsages.ActionInputAction)};

                        if (outputDoorIndexUsages.Contains(item.RelayUsage) && item.DoorIndex.HasValue)
                        {
                            target = item.DoorIndex.Value;
                        }
                        else if ((item.RelayUsage == (int)(OutputUsages.ReaderLed) || item.RelayUsage == (int)(OutputUsages.ReaderBuzzer)) && item.DoorIndex.HasValue)
                            target = item.DoorIndex.Value + (offsetIOIndexes ? (int)READER_CFG_START_ADDR : 0);
                        else if (item.RelayUsage == (int)(OutputUsages.TimeZone1))
                            target = 0;
                        else if (item.Target.HasValue)
                            target = item.Target.Value;

                        // The 10 fields match the 10-byte stride. A missing time zone or group
                        // becomes 0xFF, a missing elevator index becomes 4 (the value of
                        // NUM_OF_ELEVATORS), and both action indexes are always 0xFF.
                        writer.WriteByte(item.RelayUsage, "Output Usage")
                            .WriteByte(CalculateOutputBitFieldValues(item), "BitField")
                            .WriteByte(item.TimeZoneIndex ?? 0xFF, "Time Zone Index")
                            .WriteByte(item.GroupIndex ?? 0xFF, "Holiday Group Index")
                            .WriteByte((byte)target, "Target")
                            .WriteByte(item.SecurityLevel, "Security Level")
                            .WriteByte(item.ElevatorIndex ?? 4, "Elevator Index")
                            .WriteByte(0xFF, "Action On Index")
                            .WriteByte(0xFF, "Action Off Index")
                            .WriteByte(0, "RESERVED");
                    }, 0, "Output Config");
                }, $"PRSD_DevCfg_{PanelId}");
                                
            }
            
            // The valid-sector count is computed from the finished buffer and then passed through
            // MakeBridgeBetweenSectors, whose result replaces it. Both calls also work with
            // NumOfValidWordsInSector, which GetTablePackets later indexes by sector.
            NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);
            NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);

            // The table always occupies a single bank, so the last bank is the start bank.
            LastBankNumber = (ushort)StartBank;
            LastSectorNumberOfTheLastBank = 0;
            // The last sector is one less than the count, so 3 valid sectors give sector 2. With
            // no valid sectors it stays 0 instead of wrapping to 255.
            if (NumOfValidSectorsInBank != 0)
                LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);
        }

        /// <summary>
        /// Visits bank/sector positions from the start bank and sector 0, asking
        /// GetTheNextBankSector for each successor until it returns null. A packet is emitted only
        /// for sectors that hold words.
        /// </summary>
        public override IEnumerable<TablePacket> GetTablePackets()
        {
            ushort currentBank = (ushort)StartBank;
            byte currentSector = 0;

            var packets = new List<TablePacket>();
            Tuple<ushort, byte> bankSector = null;
            // The sequence number rises on every visited position, including empty sectors that
            // produce no packet, so the numbers of the returned packets can have gaps.
            uint seqNumber = 1;
            do
            {
                //Reset to last Bank Sector
                if (bankSector != null)
                {
                    // On every pass after the first, the position computed at the end of the
                    // previous pass becomes the current one.
                    currentBank = bankSector.Item1;
                    currentSector = bankSector.Item2;
                }

                // The word count is looked up by sector number alone; the bank does not change the
                // index.
                if (NumOfValidWordsInSector[currentSector] != 0)
                {
                    var packet = new TablePacket(PanelId, (ServerPacketType)(byte)0x5D, new Nullable<PanelPacketType>((ProtectorNet.Controllers.PanelPacketType)(byte)0x6A), new Nullable<PanelPacketType>((ProtectorNet.Controllers.PanelPacketType)(byte)0x6B), seqNumber);
                    // The 5-byte header holds the bank (low byte, then high byte), the sector, the
                    // valid-sector count and this sector's word count. For the start bank that is
                    // 0x99, 0x01, sector, count, words.
                    byte[] dataToSend = new byte[] { (byte)currentBank, ((byte)(currentBank >> 8)), currentSector, (byte)NumOfValidSectorsInBank, NumOfValidWordsInSector[currentSector] };
                    // The payload is two bytes per word, so a sector with 100 words carries 200
                    // bytes.
                    packet.InitPayloadBuffer(dataToSend.Length, NumOfValidWordsInSector[currentSector] * 2);

                    // Sectors are 256 bytes apart in the buffer (sector << 8). Sector 2 with 100
                    // words copies bytes 512 through 711.
                    var temp = new byte[NumOfValidWordsInSector[currentSector] * 2];
                    for (int i = 0; i < temp.Length; i++)
                        temp[i] = TableRawByte[(currentSector << 8) + i];

                    packet.SetPayloadHeader(dataToSend);
                    packet.SetPayload(temp);
                    packet.SetPacketIdentifiers(seqNumber, currentBank, currentSector);
                    packets.Add(packet);
                }

                // A null result ends the loop after this pass.
                var nextBankSector = GetTheNextBankSector(currentBank, currentSector);

                // If the next position equals the one just processed, the loop would never
                // advance, so it throws instead.
                if (nextBankSector != null && bankSector != null && nextBankSector.Item1 == bankSector.Item1 && nextBankSector.Item2 == bankSector.Item2)
                    throw new System.Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");

                bankSector = nextBankSector;

                seqNumber++;

            } while (bankSector != null);
            return packets;
        }

        /// <summary>
        /// Packs output flags into one byte. Report Event is set when events are NOT suppressed,
        /// and Use Time Zone only when a time zone is given for TimeZone1 usage. For example,
        /// normally closed with reporting gives 0x02 | 0x04 = 0x06.
        /// </summary>
        private byte CalculateOutputBitFieldValues(PRSOutputConfigTable config)
        {
            OutputBitFieldSettings settings = (OutputBitFieldSettings)0;

            if (config.IsNormallyClosed)
                settings |= OutputBitFieldSettings.NormallyClosed;

            if (config.Protected ?? false)
                settings |= OutputBitFieldSettings.Protected;

            if (config.ResetValue ?? false)
                settings |= OutputBitFieldSettings.ResetValue;

            if (config.TimeZoneIndex.HasValue && config.RelayUsage == (int)OutputUsages.TimeZone1)
                settings |= OutputBitFieldSettings.UseTimeZone;

            if (!config.DoNotReportEvents)
                settings |= OutputBitFieldSettings.ReportEvent;

            return (byte)((short)settings);
        }
        
        /// <summary>
        /// Report start adds 1 and report end adds 2, so both together give 3.
        /// </summary>
        private byte CalculateActionFlags(PRSInputConfigTable input)
        {
            byte result = 0;
            if (input.ReportStart)
                result += 0x01;
            if (input.ReportEnd)
                result += 0x02;

            return result;
        }
        /// <summary>
        /// Each buzzer duration is a two-bit code: 15 s → 01, 30 s → 10, 60 s → 11, and any other
        /// duration leaves 00. The held-open code sits at 0x02/0x04 and the public-mode code at
        /// 0x20/0x40. For example, held-open 60 s with public 30 s gives 0x06 | 0x40 = 0x46.
        /// </summary>
        private byte CalculateBitField4Value(PRSDDoorConfigTable doorConfigTable)
        {
            BitField4Values value = (BitField4Values)0;

            if (doorConfigTable.DisableHeldOpenPreWarning)
            {
                value |= BitField4Values.DisableHeldOpenPreWarning;
            }

            if (doorConfigTable.HeldOpenBuzzerTime == HeldOpenDuration.Second15)
            {
                //bit 1 on
                value |= BitField4Values.HeldOpenBuzzerTimeBit0;
            }
            else if (doorConfigTable.HeldOpenBuzzerTime == HeldOpenDuration.Second30)
            {
                //bit 2 on
                value |= BitField4Values.HeldOpenBuzzerTimeBit1;
            }
            else if (doorConfigTable.HeldOpenBuzzerTime == HeldOpenDuration.Second60)
            {
                //bit 1 and 2 on
                value |= BitField4Values.HeldOpenBuzzerTimeBit0;
                value |= BitField4Values.HeldOpenBuzzerTimeBit1;
            }

            if (doorConfigTable.EnableHeldOpenInPublicMode)
            {
                value |= BitField4Values.EnableHeldOpenInPublicMode;
            }

            if (doorConfigTable.HeldOpenPublicBuzzerTime == HeldOpenDuration.Second15)
            {
                value |= BitField4Values.HeldOpenPublicBuzzerTimerBit0;
            }
            else if (doorConfigTable.HeldOpenPublicBuzzerTime == HeldOpenDuration.Second30)
            {
                value |= BitField4Values.HeldOpenPublicBuzzerTimerBit1;
            }
            else if (doorConfigTable.HeldOpenPublicBuzzerTime == HeldOpenDuration.Second60)
            {
                value |= BitField4Values.HeldOpenPublicBuzzerTimerBit0;
                value |= BitField4Values.HeldOpenPublicBuzzerTimerBit1;
            }

            return (byte)value;
        }

        /// <summary>
        /// Each true setting sets its own bit in the door's Bit Field 3 byte (offset 26); 0x80 is
        /// never set.
        /// </summary>
        private byte CalculateBitField3Value(PRSDDoorConfigTable doorConfigTable)
        {
            BitField3Values value = (BitField3Values)0;

            if (doorConfigTable.SmartPowerControl)
                value |= BitField3Values.SmartPowerControl;
            if (doorConfigTable.UseGlobalBuzzer)
                value |= BitField3Values.MemberOfGlobalBuzzer;
            if (doorConfigTable.DoNotUnlockIfPairedDoorOpen)
                value |= BitField3Values.DoNotUnlockIfPairedDoorOpen;
            if (doorConfigTable.DoNotUnlockInputOutsideRequestOnly)
                value |= BitField3Values.DoNotUnlockInputOutsideRequestOnly;
            if (doorConfigTable.SuppressMotionOnDoorOpen)
                value |= BitField3Values.SuppressMotionOnDoorOpen;
            if (doorConfigTable.DoNotUnlockInputWhenOff)
                value |= BitField3Values.DoNotUnlockInputWhenOff;
            if (doorConfigTable.KeepUnlockedInputWhenOff)
                value |= BitField3Values.KeepUnlockedInputWhenOff;

            return (byte)value;
        }

        /// <summary>
        /// The soft, exclusion and daily-reset flags count only when APB is enabled. Enabling APB
        /// also forces Report User Location. For example, APB enabled with soft mode gives 0x01 |
        /// 0x02 | 0x08 = 0x0B.
        /// </summary>
        private byte CalculateBitField2Value(PRSDDoorConfigTable doorConfigTable) 
        {
            BitField2Values value = (BitField2Values)0;

            if (doorConfigTable.EnableAPB == true)
            {
                value |= BitField2Values.ENABLED;

                if (doorConfigTable.APBSoft == true)
                    value |= BitField2Values.APB_SOFT;
                if (doorConfigTable.APBExcludeSecurity == true)
                    value |= BitField2Values.ExcludeSecurity;
                if (doorConfigTable.APBExcludeSupervisor == true)
                    value |= BitField2Values.ExcludeSupervisor;
                if (doorConfigTable.ResetAPBDaily == true)
                    value |= BitField2Values.APB_DAILY_RESET;
            }

            // Ignore Door Contact is applied whether or not APB is enabled.
            if (doorConfigTable.APBIgnoreDoorContact)
                value |= BitField2Values.IGNORE_DOOR_CONTACT;

            if (doorConfigTable.APBReportUserLocation || doorConfigTable.EnableAPB)
                value |= BitField2Values.REPORT_USER_LOCATION;

            return (byte)value;
        }

        /// <summary>
        /// Maps the eight auto-opener, alarm and sound settings onto all eight bits of door Bit
        /// Field 1 (offset 19).
        /// </summary>
        private byte CalculateBitFieldValue(PRSDDoorConfigTable doorConfigTable)
        {
            BitFieldValues value = (BitFieldValues)0;

            if (doorConfigTable.HandicapOpenerExists)
                value |= BitFieldValues.AUTO_OPNER_EXIST;
            if (doorConfigTable.AutoOpenerNotOpenedWithCard)
                value |= BitFieldValues.AUTO_OPNER_NOT_OPEN_BY_CARD;
            if (doorConfigTable.AutoOpenerOpenWithMotion)
                value |= BitFieldValues.AUTO_OPNER_OPEN_BY_MOTION;
            if (doorConfigTable.AutoOpenerOpenWithRex)
                value |= BitFieldValues.AUTO_OPNER_OPEN_BY_REX;
            if (doorConfigTable.DoNotUnlockOnEmergencyAlarm)
                value |= BitFieldValues.DO_NOT_UNLOCK_ON_EMERGENCY_ALARM;
            if (doorConfigTable.DualCredentialFirstCardMustBeSupervisor)
                value |= BitFieldValues.DUAL_CARD_FIRST_CARD_SUPERVISOR;
            if (doorConfigTable.PlaySoundOnDoorOpen)
                value |= BitFieldValues.PLAY_SOUND_WHEN_DOOR_OPEN;
            if (doorConfigTable.ComplyWithAlarmControl)
                value |= BitFieldValues.COMPLY_WITH_ALARM_CONTROL;

            return (byte)value;
        }

        /// <summary>
        /// Disabling held-open also sets the held-open buzzer bit, so DisableHeldOpen alone gives
        /// 0x02 | 0x08 = 0x0A.
        /// </summary>
        private byte CalculateDisableBitValue(PRSDDoorConfigTable doorConfigTable)
        {
            DisableFieldValues value = (DisableFieldValues)0;

            if (doorConfigTable.DisableForcedOpen)
                value |= DisableFieldValues.FORCED_OPEN;
            if (doorConfigTable.DisableHeldOpen)
                value |= DisableFieldValues.HELD_OPEN;
            if (doorConfigTable.DisableForcedOpenBuzzer)
                value |= DisableFieldValues.FORCED_OPEN_BUZZER;
            if (doorConfigTable.DisableHeldOpenBuzzer || doorConfigTable.DisableHeldOpen)
                value |= DisableFieldValues.HELD_OPEN_BUZZER;
            if (doorConfigTable.DisableUnlockByMotion)
                value |= DisableFieldValues.UNLOCK_BY_MOTION;
            if (doorConfigTable.DisableLockAfterDoorOpen)
                value |= DisableFieldValues.LOCK_AFTER_DOOR_OPEN;
            if (doorConfigTable.DisableForcedOpenBuzzerStoppedByDoorClose)
                value |= DisableFieldValues.FORCED_OPEN_BUZZER_STOP_BY_DOOR_CLOSE;
            if (doorConfigTable.DisableHeldOpenBuzzerStoppedByDoorClose)
                value |= DisableFieldValues.HELD_OPEN_BUZZER_STOP_BY_DOOR_CLOSE;

            return (byte)value;
        }

        /// <summary>
        /// Bit layout of door Bit Field 2 (offset 22); bit 0x80 is unused.
        /// </summary>
        [Flags]
        public enum BitField2Values : byte
        {
            ENABLED = 0x01,
            REPORT_USER_LOCATION = 0x02,
            IGNORE_DOOR_CONTACT = 0x04,
            APB_SOFT = 0x08,
            ExcludeSupervisor = 0x10,
            ExcludeSecurity = 0x20,
            APB_DAILY_RESET = 0x40,
        }

        /// <summary>
        /// Bit layout of door Bit Field 3 (offset 26).
        /// </summary>
        [Flags]
        public enum BitField3Values : byte
        {
            DoNotUnlockIfPairedDoorOpen = 0x01,
            DoNotUnlockInputOutsideRequestOnly = 0x02,
            MemberOfGlobalBuzzer = 0x04,
            SmartPowerControl = 0x08,
            SuppressMotionOnDoorOpen = 0x10,
            DoNotUnlockInputWhenOff = 0x20,
            KeepUnlockedInputWhenOff = 0x40,
        }

        /// <summary>
        /// Bit layout of door Bit Field 4 (offset 30). 0x08 and 0x80 are unused; bits 0x02/0x04 and
        /// 0x20/0x40 each form a two-bit duration code rather than independent flags.
        /// </summary>
        [Flags]
        public enum BitField4Values : byte
        {
            DisableHeldOpenPreWarning = 0x1,
            HeldOpenBuzzerTimeBit0 = 0x2,
            HeldOpenBuzzerTimeBit1 = 0x4,
            EnableHeldOpenInPublicMode = 0x10,
            HeldOpenPublicBuzzerTimerBit0 = 0x20,
            HeldOpenPublicBuzzerTimerBit1 = 0x40,
        }

        /// <summary>
        /// Bit layout of door Bit Field 1 (offset 19); all eight bits are used.
        /// </summary>
        [Flags]
        public enum BitFieldValues : byte
        {
            AUTO_OPNER_EXIST = 0x01,
            AUTO_OPNER_NOT_OPEN_BY_CARD = 0x02,
            AUTO_OPNER_OPEN_BY_REX = 0x04,
            AUTO_OPNER_OPEN_BY_MOTION = 0x08,
            DO_NOT_UNLOCK_ON_EMERGENCY_ALARM = 0x10,
            DUAL_CARD_FIRST_CARD_SUPERVISOR = 0x20,
            PLAY_SOUND_WHEN_DOOR_OPEN = 0x40,
            COMPLY_WITH_ALARM_CONTROL = 0x80,
        }

        /// <summary>
        /// Bit layout of the door Disable Bit Field (offset 18); all eight bits are used.
        /// </summary>
        [Flags]
        public enum DisableFieldValues : byte
        {
            FORCED_OPEN = 0x01,
            HELD_OPEN = 0x02,
            FORCED_OPEN_BUZZER = 0x04,
            HELD_OPEN_BUZZER = 0x08,
            UNLOCK_BY_MOTION = 0x10,
            LOCK_AFTER_DOOR_OPEN = 0x20,
            FORCED_OPEN_BUZZER_STOP_BY_DOOR_CLOSE = 0x40,
            HELD_OPEN_BUZZER_STOP_BY_DOOR_CLOSE = 0x80,
        }

        /// <summary>
        /// The Use Timezone bit follows whether a time zone index exists, which matches the record
        /// writing 0 in that byte when it is absent.
        /// </summary>
        private byte CalculateInputBitFieldValues(PRSInputConfigTable config)
        {
            InputBitFieldSettings settings = (InputBitFieldSettings)0;

            if (config.IsInverted)
                settings |= InputBitFieldSettings.Inverted;

            if (config.IsSupervised)
                settings |= InputBitFieldSettings.Supervised;

            if (config.DoNotReportEvents)
                settings |= InputBitFieldSettings.DoNotReport;

            if (config.TimeZoneIndex.HasValue)
                settings |= InputBitFieldSettings.UseTimezone;

            if (config.SoftwareInput)
                settings |= InputBitFieldSettings.SoftwareInput;

            if (config.SoftwareInputInitValue)
                settings |= InputBitFieldSettings.SoftwareInputInitValue;

            if (config.UseLinkedInput)
                settings |= InputBitFieldSettings.UseLinkedInput;

            if (config.UseLinkedRelay)
                settings |= InputBitFieldSettings.UseLinkedRelay;

            return (byte)((short)settings);
        }

        /// <summary>
        /// Every bit fits in the low byte, so the cast from short to byte loses nothing; 0x08 is
        /// never set.
        /// </summary>
        private byte CalculateReaderBitField(PRSDReaderConfigTable table)
        {
            ReaderBitFieldSettings settings = (ReaderBitFieldSettings)0;

            if (table.BackToBackFilterEnabled)
                settings |= ReaderBitFieldSettings.EnableDigitalFilter;

            if(table.KeypadEnabled)
                settings |= ReaderBitFieldSettings.EnableKeypad;

            if(table.TripleSwipeEnabled)
                settings |= ReaderBitFieldSettings.EnableTripleSwipe;
            
            if (table.Disabled)
                settings |= ReaderBitFieldSettings.DisableReader;

            if (table.ReaderActionValidUserOnly)
                settings |= ReaderBitFieldSettings.ReaderActionValidUserOnly;

            if (table.BlockKeypadAfter5Attempts)
                settings |= ReaderBitFieldSettings.KeypadWrongPinLimitDisable;

            if(table.UserActionDisable)
                settings |= ReaderBitFieldSettings.UserActionDisable;

            return (byte)((short)settings);
        }

        /// <summary>
        /// Sampling mode is a two-bit field at 0x30: Rate1 → 0x10, Rate2 → 0x20, Rate3 → 0x30. Any
        /// other mode leaves 0, and this method never sets the sound or encryption bits.
        /// </summary>
        private byte CalculateReaderBitField2(PRSDReaderConfigTable table)
        {
            ReaderBitField2Settings settings = (ReaderBitField2Settings)0;

            if (table.SamplingMode == ReaderSamplingMode.Rate1)
                settings |= ReaderBitField2Settings.SamplingMode1;
            else if(table.SamplingMode == ReaderSamplingMode.Rate2)
                settings |= ReaderBitField2Settings.SamplingMode2;
            else if (table.SamplingMode == ReaderSamplingMode.Rate3)
                settings |= ReaderBitField2Settings.SamplingMode3;

            return (byte)((short)settings);
        }

        /// <summary>
        /// Bit layout for an elevator bit field.
        /// </summary>
        [Flags]
        private enum ElevatorBitFieldSettings : byte
        {
            BUTTON_SENSING = 0x1,
            NON_SEQUENTIAL_EXPANDERS = 0x2,
        }

        /// <summary>
        /// Bit layout of the reader "Reader Bit Field" byte; values are short-typed but all fit in
        /// one byte.
        /// </summary>
        [Flags]
        public enum ReaderBitFieldSettings : short
        {
            EnableKeypad = 0x1,
            EnableDigitalFilter = 0x2,
            EnableTripleSwipe = 0x4,
            UserActionDisable = 0x10,
            ReaderActionValidUserOnly = 0x20,
            KeypadWrongPinLimitDisable = 0x40,
            DisableReader = 0x80,
        }

        /// <summary>
        /// SamplingMode3 equals SamplingMode1 | SamplingMode2, since it is the value 3 of a two-bit
        /// field rather than a separate flag.
        /// </summary>
        [Flags]
        public enum ReaderBitField2Settings : short
        {
            Reader_Action_With_Sound = 0x1,
            User_Action_With_Sound = 0x2,
            Encrypted_Data_Only = 0x4,
            SamplingMode1 = 0x10,
            SamplingMode2 = 0x20,
            SamplingMode3 = 0x30,
        }

        /// <summary>
        /// Bit layout of the input record's "Bit Field" byte; all eight bits are used.
        /// </summary>
        [Flags]
        public enum InputBitFieldSettings : short
        {
            Supervised = 0x1,
            Inverted = 0x2,
            DoNotReport = 0x4,
            UseTimezone = 0x8,
            SoftwareInput = 0x10,
            SoftwareInputInitValue = 0x20,
            UseLinkedInput = 0x40,
            UseLinkedRelay = 0x80,
        }

        /// <summary>
        /// Bit layout of the output record's "BitField" byte; bits above 0x10 are unused.
        /// </summary>
        [Flags]
        public enum OutputBitFieldSettings : short
        {
            ResetValue = 0x1,
            NormallyClosed = 0x2,
            ReportEvent = 0x4,
            UseTimeZone = 0x8,
            Protected = 0x10,
        }
    }
}
