/*
 * Lays out one panel's combined device, I/O-board input and I/O-board output configuration as
 * fixed-size records in a raw byte table at bank 0x6E, then cuts that table into sector packets
 * for transfer. PopulateDataArray must run first. It fills TableRawByte and records the valid word
 * count per sector and the number of valid sectors, which is the state GetTablePackets reads.
 * Helper methods pack each input's and output's boolean settings into flag bytes. Another helper
 * derives an input's two 16-bit action parameters from its action code, delay, duration and
 * targets.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ProtectorNet.Controllers;
using ProtectorNet.Db;

namespace ProtectorNet.ByteTable
{
    public class IO64DeviceConfigTableFormatter : OneBankTableFormatter<IO64CombinedConfigTable, IO64CombinedConfigTableCollection>
    {
        public IO64DeviceConfigTableFormatter(uint panelId)
            : base(panelId) { }

        public override int StartBank { get => 0x6E; }

        /// <summary>
        /// Byte offsets and record sizes of each region of the table; e.g. 8 device records of 3
        /// bytes take 24 bytes, below the reader region at 0x20.
        /// </summary>
        public const int DEVICE_CFG_START_ADDR = 0x0000;
        public const int NUM_OF_BYTES_PER_DEVICE_CFG_RECORD = 3;
        public const int NUM_OF_DEVICE_CFGS = 8;

        public const int READER_CFG_START_ADDR = 0x0020;
        public const int NUM_OF_BYTES_PER_READER_CFG_RECORD = 20;
        public const int NUM_OF_READERS = 8;
        public const int BYTE_TOTAL_WITH_OFFSET_READER_CFG_RECORD = 32;

        public const int ELEVATOR_CFG_START_ADDR = 0x0120;
        public const int NUM_OF_BYTES_PER_ELEVATOR_CFG_RECORD = 12;
        public const int NUM_OF_ELEVATORS = 4;
        public const int BYTE_TOTAL_WITH_OFFSET_ELEVATOR_CFG_RECORD = 16;

        public const int DOOR_CFG_START_ADDR = 0x0160;
        public const int NUM_OF_BYTES_PER_DOOR_CFG_RECORD = 24;
        public const int NUM_OF_DOORS = 8;
        public const int BYTE_TOTAL_WITH_OFFSET_DOOR_CFG_RECORD = 32;

        /// <summary>
        /// 64 input records of 12 bytes take 0x300 bytes, so 0x260 + 0x300 = 0x560, where door
        /// inputs begin.
        /// </summary>
        public const int IOBOARD_INPUT_CFG_START_ADDR = 0x0260;
        public const int NUM_OF_BYTES_PER_IOBOARD_INPUT_CFG_RECORD = 12;
        public const int NUM_OF_IOBOARD_INPUT_CFG_RECORD = 64;
        public const int BYTE_TOTAL_WITH_OFFSET_IOBOARD_INPUT_CFG_RECORD = 12;

        public const int DOOR_INPUT_CFG_START_ADDR = 0x0560;
        public const int NUM_OF_BYTES_PER_DOOR_INPUT_CFG_RECORD = 12;
        public const int NUM_OF_DOOR_INPUT_CFG_RECORD = 32;
        public const int BYTE_TOTAL_WITH_OFFSET_DOOR_INPUT_CFG_RECORD = 12;

        public const int IOBOARD_OUTPUT_CFG_START_ADDR = 0x06E0;
        public const int NUM_OF_BYTES_PER_IOBOARD_OUTPUT_CFG_RECORD = 7;
        public const int NUM_OF_IOBOARD_OUTPUT_CFG_RECORD = 64;
        public const int BYTE_TOTAL_WITH_OFFSET_IOBOARD_OUTPUT_CFG_RECORD = 7;

        public const int DOOR_OUTPUT_CFG_START_ADDR = 0x0860;
        public const int NUM_OF_BYTES_PER_DOOR_OUTPUT_CFG_RECORD = 6;
        public const int NUM_OF_DOOR_OUTPUT_CFG_RECORD = 32;
        public const int BYTE_TOTAL_WITH_OFFSET_DOOR_OUTPUT_CFG_RECORD = 6;


        /// <summary>
        /// Reads only the first combined table in the collection and writes only the device,
        /// I/O-board input and I/O-board output regions.
        /// </summary>
        public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, IO64CombinedConfigTableCollection dataCollection)
        {
            var config = dataCollection.FirstOrDefault();

            uint configStartAddr = 0;

            uint i = 0;

            // Device record i sits at i*3: type, address (0 when disabled) and config index, so
            // the eighth device ends at offset 23.
            foreach (var deviceConfig in config.DeviceConfigTables.AsOrdered())
            {
                configStartAddr = i * NUM_OF_BYTES_PER_DEVICE_CFG_RECORD + DEVICE_CFG_START_ADDR;

                TableRawByte[configStartAddr++] = (byte)deviceConfig.DeviceType;
                TableRawByte[configStartAddr++] = (byte)(deviceConfig.Enabled ? deviceConfig.DeviceAddress : 0);
                TableRawByte[configStartAddr++] = deviceConfig.DeviceConfigIndex;

                i++;
            }

            i = 0;

            // Input records are placed in collection order, not by IndexOnPanel; record i sits at
            // 0x260 + i*12, e.g. i=2 at 0x278.
            foreach (var inputConfig in config.InputConfigTables)
            {
                configStartAddr = (uint)i * NUM_OF_BYTES_PER_IOBOARD_INPUT_CFG_RECORD + IOBOARD_INPUT_CFG_START_ADDR;

                TableRawByte[configStartAddr++] = (byte)inputConfig.InputUsage;
                TableRawByte[configStartAddr++] = CalculateInputBitFieldValues(inputConfig);
                // A missing time zone index is written as 0 and a missing group index as 0xFF. The
                // UseTimezone flag in the preceding flag byte tells a real index 0 from none.
                TableRawByte[configStartAddr++] = (byte)(inputConfig.TimeZoneIndex ?? 0);
                TableRawByte[configStartAddr++] = (byte)(inputConfig.GroupIndex ?? 0xFF);

                // Only the first target goes in this byte, or 0xFF when there are none; later
                // targets may be packed into the action parameters instead.
                int target = 0xFF;
                if (inputConfig.TargetsFormatted != null && inputConfig.TargetsFormatted.Count > 0)
                    target = inputConfig.TargetsFormatted[0];

                TableRawByte[configStartAddr++] = (byte)target;
                TableRawByte[configStartAddr++] = (byte)(inputConfig.DetectionTime ?? 0);
                TableRawByte[configStartAddr++] = (byte)inputConfig.InputActionCode;
                TableRawByte[configStartAddr++] = this.CalculateActionFlags(inputConfig);
                
                // Each 16-bit parameter is written low byte first.
                var ap = this.CalculateActionParams(inputConfig);
                TableRawByte[configStartAddr++] = (byte)ap.Item1;
                TableRawByte[configStartAddr++] = (byte)(ap.Item1 >> 8);
                TableRawByte[configStartAddr++] = (byte)ap.Item2;
                TableRawByte[configStartAddr++] = (byte)(ap.Item2 >> 8);

                i++;
            }

            i = 0;

            foreach (var outputConfig in config.OutputConfigTables)
            {
                // Output record i sits at 0x6E0 + i*7: usage, flags, time zone index, group index
                // and three fixed bytes.
                configStartAddr = (uint)i * NUM_OF_BYTES_PER_IOBOARD_OUTPUT_CFG_RECORD + IOBOARD_OUTPUT_CFG_START_ADDR;

                TableRawByte[configStartAddr++] = (byte)outputConfig.RelayUsage;
                TableRawByte[configStartAddr++] = this.CalculateOutputBitFieldValues(outputConfig);

                TableRawByte[configStartAddr++] = (byte)(outputConfig.TimeZoneIndex ?? 0);
                TableRawByte[configStartAddr++] = (byte)(outputConfig.GroupIndex ?? 0xFF);

                TableRawByte[configStartAddr++] = 0;
                TableRawByte[configStartAddr++] = 0;
                TableRawByte[configStartAddr++] = 1;

                i++;
            }

            // The base class derives the sector bookkeeping from the filled bytes, and
            // GetTablePackets later relies on NumOfValidSectorsInBank and NumOfValidWordsInSector.
            this.NumOfValidSectorsInBank = this.CountValidWordsInSector(this.TableRawByte, this.NumOfValidWordsInSector);
            this.NumOfValidSectorsInBank = this.MakeBridgeBetweenSectors(this.TableRawByte, this.NumOfValidWordsInSector, this.NumOfValidSectorsInBank);

            this.LastBankNumber = (byte)this.StartBank;
            this.LastSectorNumberOfTheLastBank = 0;

            // With 3 valid sectors, for instance, the last sector number becomes 2; with none it
            // stays 0.
            if (this.NumOfValidSectorsInBank != 0)
                this.LastSectorNumberOfTheLastBank = (byte)(this.NumOfValidSectorsInBank - 1);
        }

        /// <summary>
        /// Bit 0 is report start, bit 1 report end and bit 2 unconditional pulse; e.g. start plus
        /// pulse gives 5.
        /// </summary>
        private byte CalculateActionFlags(IO64InputConfigTable input)
        {
            byte result = 0;

            if (input.ReportStart) result += 1;
            if (input.ReportEnd) result += 2;
            if (input.UnconditionalPulse == true) result += 4;

            return result;
        }

        /// <summary>
        /// Returns zeros unless usage is 0x10. Codes 1 to 3 set param1 to Delay/100, and codes 4 to
        /// 6 also set param2 to Duration/100, using integer division (a Delay of 1550 gives 15).
        /// Codes 7 to 9 pack targets 1 to 4, two per parameter with the low byte first, starting
        /// from 65535 each. Any other code yields zeros.
        /// </summary>
        private Tuple<int, int> CalculateActionParams(IO64InputConfigTable input)
        {
            int param1 = 0;
            int param2 = 0;

            if (input.InputUsage != 0x10)
                return new Tuple<int, int>(param1, param2);

            if ((byte)input.InputActionCode == 0)
                // none - always return zeros
                return new Tuple<int, int>(param1, param2);

            else if ((byte)input.InputActionCode == 1 || (byte)input.InputActionCode == 2 || (byte)input.InputActionCode == 3)
                param1 = input.Delay.HasValue ? input.Delay.Value / 100 : 0;

            else if ((byte)input.InputActionCode == 4 || (byte)input.InputActionCode == 5 || (byte)input.InputActionCode == 6)
            {
                param1 = input.Delay.HasValue ? input.Delay.Value / 100 : 0;
                param2 = input.Duration.HasValue ? input.Duration.Value / 100 : 0;
            }
            else if ((byte)input.InputActionCode == 7 || (byte)input.InputActionCode == 8 || (byte)input.InputActionCode == 9)
            {
                param1 = 65535;
                param2 = 65535;

                // Example: targets [10, 3, 1] give param1 = 3 | 1*256 = 259, while param2 keeps
                // 65535 because there is no fourth target. Target 0 is skipped here since it has
                // its own byte, and entries past index 4 are ignored.
                if (input.TargetsFormatted != null && input.TargetsFormatted.Count > 1)
                {
                    var targets = input.TargetsFormatted.ToArray();
                    for (var i = 0; i < targets.Length; i++)
                    {
                        if (i == 1) param1 = targets[i];
                        else if (i == 2) param1 |= (256 * targets[i]);
                        else if (i == 3) param2 = targets[i];
                        else if (i == 4) param2 |= (256 * targets[i]);
                    }
                }
                else
                {
                    param1 = 65535; param2 = 65535;
                }
            }

            return new Tuple<int, int>(param1, param2);
        }

        /// <summary>
        /// Walks bank and sector positions from StartBank, sector 0, through GetTheNextBankSector
        /// until it returns null, and emits one packet for each sector with a non-zero valid word
        /// count. txnId increases on every step, including skipped sectors, so packet IDs can have
        /// gaps.
        /// </summary>
        public override IEnumerable<TablePacket> GetTablePackets()
        {
            byte lastBank = (byte)this.StartBank, lastSector = 0;
            List<TablePacket> packetList = new List<TablePacket>();
            Tuple<byte, byte> nextBankSector = null;

            uint txnId = 1;

            do
            {
                if (nextBankSector != null)
                {
                    lastBank = nextBankSector.Item1;
                    lastSector = nextBankSector.Item2;
                }

                if (this.NumOfValidWordsInSector[lastSector] != 0)
                {
                    TablePacket packet = new TablePacket(this.PanelId,
                        ServerPacketType.UpdateFlashDeviceCfgBundleTable,
                        PanelPacketType.UpdateFlashDeviceCfgBundleTable_Ack,
                        PanelPacketType.UpdateFlashDeviceCfgBundleTable_Nack,
                        txnId);

                    // The header holds bank, sector, the total of valid sectors and this sector's
                    // valid word count.
                    byte[] packetHeader = new byte[4]
                    {
                        lastBank,
                        lastSector,
                        this.NumOfValidSectorsInBank,
                        this.NumOfValidWordsInSector[lastSector]
                    };

                    packet.InitPayloadBuffer(packetHeader.Length, this.NumOfValidWordsInSector[lastSector] * 2 /* to covert word to bytes */);

                    byte[] payload = new byte[this.NumOfValidWordsInSector[lastSector] * 2];

                    // Each sector spans 256 bytes of TableRawByte (sector << 8), and only its
                    // valid words are copied, two bytes each; e.g. sector 2 with 40 words copies
                    // bytes 512 to 591. The bank number plays no part in the offset.
                    for (int i = 0; i < payload.Length; i++)
                        payload[i] = this.TableRawByte[(lastSector << 8) + i];

                    packet.SetPayloadHeader(packetHeader);
                    packet.SetPayload(payload);
                    packet.SetPacketIdentifiers(txnId, lastBank, lastSector);

                    packetList.Add(packet);
                }

                var tempNextBankSector = this.GetTheNextBankSector(lastBank, lastSector);

                // Throws if GetTheNextBankSector returns the current position again, which would
                // otherwise loop forever.
                if (tempNextBankSector != null && nextBankSector != null &&
                    tempNextBankSector.Item1 == nextBankSector.Item1 && tempNextBankSector.Item2 == nextBankSector.Item2)
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");

                nextBankSector = tempNextBankSector;

                txnId++;
            }
            while (nextBankSector != null);

            return packetList;
        }

        /// <summary>
        /// DoNotReport is set when DoNotReportEvents is true or ReportEnd is false, and UseTimezone
        /// whenever a time zone index exists. E.g. inverted, supervised, with a time zone,
        /// DoNotReportEvents false and ReportEnd true: 0x02 | 0x01 | 0x08 = 0x0B.
        /// </summary>
        private byte CalculateInputBitFieldValues(IO64InputConfigTable config)
        {
            InputBitFieldSettings result = (InputBitFieldSettings)0;

            if (config.IsInverted)
                result |= InputBitFieldSettings.Inverted;
            if (config.IsSupervised)
                result |= InputBitFieldSettings.Supervised;
            if (config.DoNotReportEvents || !config.ReportEnd)
                result |= InputBitFieldSettings.DoNotReport;
            if (config.TimeZoneIndex.HasValue)
                result |= InputBitFieldSettings.UseTimezone;

            return (byte)(short)result;
        }

        /// <summary>
        /// ReportEvent is the inverse of DoNotReportEvents, so a normally closed output that
        /// reports events gives 0x02 | 0x04 = 0x06. Protected and ResetValue count only when
        /// exactly true.
        /// </summary>
        private byte CalculateOutputBitFieldValues(IO64OutputConfigTable config)
        {
            OutputBitFieldSettings result = (OutputBitFieldSettings)0;

            if (config.IsNormallyClosed)
                result |= OutputBitFieldSettings.NormallyClosed;
            if (config.Protected == true)
                result |= OutputBitFieldSettings.Protected;
            if (config.ResetValue == true)
                result |= OutputBitFieldSettings.ResetValue;
            if (config.TimeZoneIndex.HasValue)
                result |= OutputBitFieldSettings.UseTimeZone;
            if (!config.DoNotReportEvents)
                result |= OutputBitFieldSettings.ReportEvent;

            return (byte)(short)result;
        }

        /// <summary>
        /// Bit values of the input flag byte; all fit in the low 8 bits kept by the byte cast.
        /// </summary>
        public enum InputBitFieldSettings : short
        {
            Supervised = 0x01,
            Inverted = 0x02,
            DoNotReport = 0x04,
            UseTimezone = 0x08,
        }

        /// <summary>
        /// Bit values of the output flag byte, also within the low 8 bits.
        /// </summary>
        public enum OutputBitFieldSettings : short
        {
            ResetValue = 0x01,
            NormallyClosed = 0x02,
            ReportEvent = 0x04,
            UseTimeZone = 0x08,
            Protected = 0x10
        }
    }
}
