/*
 * Packs one combined configuration into the raw bytes of NVRAM bank 110 and splits the result into
 * download packets. PopulateDataArray writes three sections at fixed offsets: eight 3-byte device
 * records from offset 0, 64 twelve-byte input records from 0x260 and 64 seven-byte output records
 * from 0x6E0. Helper methods encode the flag, action flag and action parameter bytes. It then
 * fills the sector and word counts through the base-class helpers. GetTablePackets must run after
 * it, because it reads those counts to turn each 256-byte sector into one packet.
 */
using ProtectorNet.Db;
using ProtectorNet.Controllers;

namespace ProtectorNet.ByteTable
{
    public class IO64DeviceConfigTableFormatter : OneBankTableFormatter<IO64CombinedConfigTable, IO64CombinedConfigTableCollection>
    {
        public IO64DeviceConfigTableFormatter(uint panelId) : base(panelId)
        {
        }

        #region NVRAM_LAYOUT - bank constant to be defined here:

        // Range of NVRAM banks can be adjusted for the target panel type by simple modification of StartBank.
        public override int StartBank
        {
            get
            {
                return 110;
            }
        }
        // Find address constants in the above defined banks:
        public const int DEVICE_CFG_START_ADDR = 0x00;
        public const int NUM_OF_BYTES_PER_DEVICE_CFG_RECORD = 3;
        public const int NUM_OF_DEVICE_CFGS = 8;
        public const int READER_CFG_START_ADDR = 0x20;
        public const int NUM_OF_BYTES_PER_READER_CFG_RECORD = 20;
        public const int NUM_OF_READERS = 8;
        public const int BYTE_TOTAL_WITH_OFFSET_READER_CFG_RECORD = 32;
        public const int ELEVATOR_CFG_START_ADDR = 0x120;
        public const int NUM_OF_BYTES_PER_ELEVATOR_CFG_RECORD = 12;
        public const int NUM_OF_ELEVATORS = 4;
        public const int BYTE_TOTAL_WITH_OFFSET_ELEVATOR_CFG_RECORD = 16;
        public const int DOOR_CFG_START_ADDR = 0x160;
        public const int NUM_OF_BYTES_PER_DOOR_CFG_RECORD = 24;
        public const int NUM_OF_DOORS = 8;
        public const int BYTE_TOTAL_WITH_OFFSET_DOOR_CFG_RECORD = 32;
        /// <summary>
        /// Input records run from 0x260 for 64 × 12 = 768 bytes, ending exactly at 0x560, where
        /// DOOR_INPUT_CFG_START_ADDR begins.
        /// </summary>
        public const int IOBOARD_INPUT_CFG_START_ADDR = 0x260;
        public const int NUM_OF_BYTES_PER_IOBOARD_INPUT_CFG_RECORD = 12;
        public const int NUM_OF_IOBOARD_INPUT_CFG_RECORD = 64;
        public const int BYTE_TOTAL_WITH_OFFSET_IOBOARD_INPUT_CFG_RECORD = 12;
        public const int DOOR_INPUT_CFG_START_ADDR = 0x560;
        public const int NUM_OF_BYTES_PER_DOOR_INPUT_CFG_RECORD = 12;
        public const int NUM_OF_DOOR_INPUT_CFG_RECORD = 32;
        public const int BYTE_TOTAL_WITH_OFFSET_DOOR_INPUT_CFG_RECORD = 12;
        public const int IOBOARD_OUTPUT_CFG_START_ADDR = 0x6E0;
        public const int NUM_OF_BYTES_PER_IOBOARD_OUTPUT_CFG_RECORD = 7;
        public const int NUM_OF_IOBOARD_OUTPUT_CFG_RECORD = 64;
        public const int BYTE_TOTAL_WITH_OFFSET_IOBOARD_OUTPUT_CFG_RECORD = 7;
        public const int DOOR_OUTPUT_CFG_START_ADDR = 0x860;
        public const int NUM_OF_BYTES_PER_DOOR_OUTPUT_CFG_RECORD = 6;
        public const int NUM_OF_DOOR_OUTPUT_CFG_RECORD = 32;
        public const int BYTE_TOTAL_WITH_OFFSET_DOOR_OUTPUT_CFG_RECORD = 6;
        #endregion

        public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, IO64CombinedConfigTableCollection dataCollection)
        {
            // Only the first combined table is encoded; any further entries in the collection are
            // ignored.
            IO64CombinedConfigTable combinedConfig = dataCollection.FirstOrDefault();

            // Prepare Byte Buffer for Databank
            uint byteNoInSector = 0;

            // Device Cfg Section..
            // IO Boards, only first 8 in
            uint deviceCfgIndex = 0;
            uint byteNoInBank;
            // Records go in DeviceAddress order, each at position × 3, so the board with the
            // lowest address is record 0 whatever order the boards were added in;
            // DEVICE_CFG_START_ADDR is 0, so it is not added. Byte 0 is the device type, byte 1
            // the address or 0 when disabled, and byte 2 the config index.
            foreach (IO64DeviceConfigTable deviceCfg in combinedConfig.DeviceConfigTables.AsOrdered())
            {
                byteNoInBank = deviceCfgIndex * NUM_OF_BYTES_PER_DEVICE_CFG_RECORD;

                // combine device type on byte0
                TableRawByte[byteNoInBank++] = (byte)(deviceCfg.DeviceType);
                // combine address and enabled on byte1
                TableRawByte[byteNoInBank++] = (byte)(deviceCfg.Enabled ? deviceCfg.DeviceAddress : 0);
                // combine index and enabled on byte2
                TableRawByte[byteNoInBank++] = deviceCfg.DeviceConfigIndex;

                deviceCfgIndex++;
            }

            // IO Board Inputs config section ..
            // 64 IO Board inputs, 12 bytes for each
            byteNoInSector = 0;
            foreach (IO64InputConfigTable input in combinedConfig.InputConfigTables)
            {
                // Each input record starts at 0x260 plus its list position × 12; for the third
                // input (position 2) that is 0x260 + 24 = 0x278. Position comes from the
                // collection's enumeration order, not from IndexOnPanel; FromIOPanel adds inputs
                // in IndexOnPanel order, which keeps the two the same.
                byteNoInBank = (uint)(IOBOARD_INPUT_CFG_START_ADDR + (byteNoInSector * NUM_OF_BYTES_PER_IOBOARD_INPUT_CFG_RECORD));
                // input usage
                TableRawByte[byteNoInBank++] = (byte)input.InputUsage;
                // bit flags
                TableRawByte[byteNoInBank++] = CalculateInputBitFieldValues(input);
                // optional time zone assignment
                TableRawByte[byteNoInBank++] = (byte)input.TimeZoneIndex.GetValueOrDefault();
                // Holiday group selection, 255 = no group / not used
                TableRawByte[byteNoInBank++] = (byte)input.GroupIndex.GetValueOrDefault(255);
                // first target from the target list
                int firstTarget = 255;
                // Only the first target fits in this byte, and 255 stands for no target; for
                // output-control actions, further targets are carried in the action parameters.
                if (input.TargetsFormatted != null && input.TargetsFormatted.Count > 0) // if there's at least one target, send it.
                    firstTarget = input.TargetsFormatted[0];
                TableRawByte[byteNoInBank++] = (byte)firstTarget;
                // detection time
                TableRawByte[byteNoInBank++] = (byte)input.DetectionTime.GetValueOrDefault();
                // action code
                TableRawByte[byteNoInBank++] = (byte)input.InputActionCode;
                // action flags
                TableRawByte[byteNoInBank++] = CalculateActionFlags(input);
                // action params + action options: upper limit = 65535, BYTE1<0>, 1/10 sec
                Tuple<int, int> actionParams = CalculateActionParams(input);
                // Each parameter is written as two bytes, low byte first, keeping only its lower
                // 16 bits; a value of 300 becomes 0x2C then 0x01, and 65535 becomes 0xFF, 0xFF.
                TableRawByte[byteNoInBank++] = (byte)actionParams.Item1;
                TableRawByte[byteNoInBank++] = (byte)(actionParams.Item1 >> 8);
                TableRawByte[byteNoInBank++] = (byte)actionParams.Item2;
                TableRawByte[byteNoInBank++] = (byte)(actionParams.Item2 >> 8);

                byteNoInSector++;
            }

            // IO Board Outputs config section ..
            // 64 IO Board outputs, 7 bytes for each
            byteNoInSector = 0;
            foreach (IO64OutputConfigTable output in combinedConfig.OutputConfigTables)
            {
                // Output records start at 0x6E0 plus position × 7, so position 3 lands at 1760 +
                // 21 = 1781. The last three bytes are always 0, 0 and 1, whatever the output's
                // settings.
                byteNoInBank = (uint)(IOBOARD_OUTPUT_CFG_START_ADDR + (byteNoInSector * NUM_OF_BYTES_PER_IOBOARD_OUTPUT_CFG_RECORD));
                // output usage reset value and normal state
                TableRawByte[byteNoInBank++] = (byte)output.RelayUsage;
                // bit flags
                TableRawByte[byteNoInBank++] = CalculateOutputBitFieldValues(output);
                // optional time zone assignment
                TableRawByte[byteNoInBank++] = (byte)output.TimeZoneIndex.GetValueOrDefault();
                // Holiday group selection, 255 = no group / not used
                TableRawByte[byteNoInBank++] = (byte)output.GroupIndex.GetValueOrDefault(255);
                // Always use panel reduction
                TableRawByte[byteNoInBank++] = 0;
                // Target Port configuration
                TableRawByte[byteNoInBank++] = 0;
                // Target Port Value
                TableRawByte[byteNoInBank++] = 1;
                byteNoInSector++;
            }

            // amend config to target array of byte:
            NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector); // number of populated Sectors
            // GetTablePackets places this sector count in every packet header.
            // LastSectorNumberOfTheLastBank is the count minus one, or 0 when no sector holds
            // data, and all data stays in StartBank.
            NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);
            LastBankNumber = (byte)StartBank;
            LastSectorNumberOfTheLastBank = 0;
            if (NumOfValidSectorsInBank != 0) LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);
        }

        public enum InputBitFieldSettings : short
        {
            Supervised = 0x1,
            Inverted = 0x2,
            DoNotReport = 0x4,
            UseTimezone = 0x8,
        }

        /// <summary>
        /// Bit values of the output flag byte, and likewise of the input enum above; both are
        /// short, but every value fits in the low byte, which is all that is written. ReportEvent
        /// is set when reporting is wanted, the opposite polarity of the input DoNotReport bit.
        /// </summary>
        public enum OutputBitFieldSettings : short
        {
            ResetValue = 0x1,
            NormallyClosed = 0x2,
            ReportEvent = 0x04,
            UseTimeZone = 0x8,
            Protected = 0x10
        }

        /// <summary>
        /// Bit 0 is ReportStart, bit 1 is ReportEnd and bit 2 is an UnconditionalPulse that is
        /// true, with null counting as false; with both reports on and no pulse, the byte is 3.
        /// </summary>
        private byte CalculateActionFlags(IO64InputConfigTable input)
        {
            byte result = 0;

            if (input.ReportStart) result += 1;
            if (input.ReportEnd) result += 2;
            if (input.UnconditionalPulse.GetValueOrDefault()) result += 4;

            return result;
        }

        /// <summary>
        /// Returns the two 16-bit parameters written at the end of an input record. Both stay 0
        /// unless the input is used for alarm acknowledge and has an action code. Momentary pulse
        /// sequences carry Delay / 100, and conditional ones also carry Duration / 100. Integer
        /// division applies, so a Delay of 2550 gives 25 and anything under 100 gives 0. Other
        /// action codes leave both parameters at 0.
        /// </summary>
        private Tuple<int, int> CalculateActionParams(IO64InputConfigTable input)
        {
            int param1 = 0;
            int param2 = 0;

            if (input.InputUsage != (byte)IO64IOSettingInput.INPUT_USAGE_NODE_CONTROL_ALARM_ACK) return new Tuple<int, int>(param1, param2);
            if (input.InputActionCode == (byte)ActionCodes.None) return new Tuple<int, int>(param1, param2);
            if (input.InputActionCode == (byte)ActionCodes.MOMENTARY_PULSE_SEQUENCE_1
                 || input.InputActionCode == (byte)ActionCodes.MOMENTARY_PULSE_SEQUENCE_2
                 || input.InputActionCode == (byte)ActionCodes.MOMENTARY_PULSE_SEQUENCE_3)
            {
                param1 = input.Delay.HasValue ? input.Delay.Value / 100 : 0;
            }
            else if (input.InputActionCode == (byte)ActionCodes.CONDITIONAL_PULSE_SEQUENCE_1
                 || input.InputActionCode == (byte)ActionCodes.CONDITIONAL_PULSE_SEQUENCE_2
                 || input.InputActionCode == (byte)ActionCodes.CONDITIONAL_PULSE_SEQUENCE_3)
            {
                param1 = input.Delay.HasValue ? input.Delay.Value / 100 : 0;
                param2 = input.Duration.HasValue ? input.Duration.Value / 100 : 0;
            }
            else if (input.InputActionCode == (byte)ActionCodes.MOMENTARY_OUTPUT_CONTROL
                 || input.InputActionCode == (byte)ActionCodes.MAINTAIN_OUTPUT_CONTROL
                 || input.InputActionCode == (byte)ActionCodes.UNMAINTAIN_OUTPUT_CONTROL)
            {
                // Output-control actions use 65535 for an empty parameter. With more than one
                // target, targets 1 to 4 are packed low byte first: targets a, b, c, d, e give
                // param1 = b | c << 8 and param2 = d | e << 8. With exactly two targets, param1
                // becomes b alone and param2 stays 65535. Target 0 is already in the first-target
                // byte, and targets past index 4 are dropped.
                param1 = 65535;
                param2 = 65535;
                if (input.TargetsFormatted != null && input.TargetsFormatted.Count > 1)
                {
                    byte[] formattedArray = input.TargetsFormatted.ToArray();
                    for (int i = 0; i < formattedArray.Length; i++)
                    {
                        if (i == 1) param1 = formattedArray[i];
                        if (i == 2) param1 |= (formattedArray[i] << 8);
                        if (i == 3) param2 = formattedArray[i];
                        if (i == 4) param2 |= (formattedArray[i] << 8);
                    }
                }
                else
                {
                    param1 = 65535;
                    param2 = 65535;
                }
            }

            return new Tuple<int, int>(param1, param2);
        }

        /// <summary>
        /// Walks the bank sector by sector from StartBank, sector 0, building one packet for each
        /// sector that has data. Each packet carries a 4-byte header (bank, sector, valid sector
        /// count and that sector's word count), followed by the sector's words as 2 × count bytes
        /// copied from offset sector × 256. The sequence number also rises for skipped empty
        /// sectors, so the numbers can have gaps.
        /// </summary>
        public override IEnumerable<TablePacket> GetTablePackets()
        {
            byte newBank = (byte)StartBank;
            byte newSector = 0;
            List<TablePacket> packets = new List<TablePacket>();
            Tuple<byte, byte> nextBankSector = null;
            uint count = 1;
            do
            {
                if (nextBankSector != null)
                {
                    newBank = nextBankSector.Item1;
                    newSector = nextBankSector.Item2;
                }
                if (NumOfValidWordsInSector[newSector] != 0)
                {
                    TablePacket packet = new TablePacket(PanelId, ServerPacketType.UpdateFlashDeviceCfgBundleTable, PanelPacketType.UpdateFlashDeviceCfgBundleTable_Ack, PanelPacketType.UpdateFlashDeviceCfgBundleTable_Nack, count);


                    byte[] header = new byte[] { newBank, newSector, NumOfValidSectorsInBank, NumOfValidWordsInSector[newSector] };
                    packet.InitPayloadBuffer(header.Length, NumOfValidWordsInSector[newSector] * 2);
                    byte[] payload = new byte[NumOfValidWordsInSector[newSector] * 2];
                    for (int i = 0; i < payload.Length; i++)
                        payload[i] = TableRawByte[(newSector << 8) + i];

                    // set the initial id..
                    packet.SetPayloadHeader(header);
                    packet.SetPayload(payload);
                    packet.SetPacketIdentifiers(count, newBank, newSector);

                    packets.Add(packet);
                }

                Tuple<byte, byte> followingBankSector = GetTheNextBankSector(newBank, newSector);
                // Throws if the next position equals the current one, which would otherwise repeat
                // the same sector forever; the loop ends when GetTheNextBankSector returns null.
                if (followingBankSector != null && nextBankSector != null && followingBankSector.Item1 == nextBankSector.Item1 && followingBankSector.Item2 == nextBankSector.Item2)
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");
                nextBankSector = followingBankSector;
                count++;
            } while (nextBankSector != null);
            return packets;
        }

        private byte CalculateInputBitFieldValues(IO64InputConfigTable config)
        {
            InputBitFieldSettings result = 0;
            if (config.IsInverted) result |= InputBitFieldSettings.Inverted;
            if (config.IsSupervised) result |= InputBitFieldSettings.Supervised;

            // DoNotReport is set when events are suppressed or when ReportEnd is off, so an input
            // with ReportStart only still carries this bit. UseTimezone follows whether a time
            // zone index was resolved. Example: a supervised input that reports ends and has a
            // time zone gives 0x1 | 0x8 = 0x9.
            if (config.DoNotReportEvents || !config.ReportEnd) result |= InputBitFieldSettings.DoNotReport;
            if (config.TimeZoneIndex.HasValue) result |= InputBitFieldSettings.UseTimezone;
            return (byte)(short)result;
        }

        private byte CalculateOutputBitFieldValues(IO64OutputConfigTable config)
        {
            OutputBitFieldSettings result = 0;

            if (config.IsNormallyClosed) result |= OutputBitFieldSettings.NormallyClosed;
            if (config.Protected.GetValueOrDefault()) result |= OutputBitFieldSettings.Protected;
            if (config.ResetValue.GetValueOrDefault()) result |= OutputBitFieldSettings.ResetValue;
            if (config.TimeZoneIndex.HasValue) result |= OutputBitFieldSettings.UseTimeZone;
            // ResetValue and Protected treat null as false. An output that reports events and has
            // a time zone, and nothing else, encodes as 0x4 | 0x8 = 0x0C.
            if (!config.DoNotReportEvents) result |= OutputBitFieldSettings.ReportEvent;
            return (byte)(short)result;
        }
    }
}
