/*
 * Turns a panel's combined ELE8 configuration into the flat byte image of bank 110, then splits
 * that image into upload packets. PopulateDataArray must run first: it writes device, reader,
 * elevator, input and output records at fixed offsets in TableRawByte and records which sectors
 * hold how many words. GetTablePackets reads those counts back to decide which 256-byte sectors to
 * send. Small private helpers pack each record's booleans into a single flag byte using the nested
 * enums.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtectorNet.Controllers;

namespace ProtectorNet.ByteTable
{
    public class ELE8DeviceConfigTableFormatter : OneBankTableFormatter<ELE8CombinedConfigTable, ELE8CombinedConfigTableCollection>
    {
        /* Bank 110 */
        #region Bank 110 - Device and Reader Configurations
        public const int DEVICE_CFG_START_ADDR = 0x0000;
        /// <summary>
        /// Each block is described by its start offset in the bank, the bytes written per record,
        /// the record count and, where it differs, the slot stride. For example, a reader writes 20
        /// bytes into a 32-byte slot.
        /// </summary>
        public const int NUM_OF_BYTES_PER_DEVICE_CFG_RECORD = 3;
        public const int NUM_OF_DEVICE_CFGS = 8;

        /// <summary>
        /// Reader slots begin at 0x20, just past the 8 × 3 = 24 bytes of device records. Each later
        /// start up to 0x6E0 equals the previous start plus count × stride; for example, 0x120 + 4
        /// × 16 = 0x160.
        /// </summary>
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


        #endregion

        public ELE8DeviceConfigTableFormatter(uint panelId) : base(panelId)
        {

        }

        /// <summary>
        /// This bank number becomes the first header byte of every packet and the value of
        /// LastBankNumber.
        /// </summary>
        public override int StartBank => 110;

        /// <summary>
        /// Only the first combined table in the collection is read, so the collection must hold at
        /// least one. If it is empty, cells is null and the first loop throws. This method does not
        /// clear TableRawByte, so slots with no entry keep their earlier contents.
        /// </summary>
        public override void PopulateDataArray(Guid tenantId, ProtectorNet.Db.Customer customer, TimeZoneInfo siteTimeZone, ELE8CombinedConfigTableCollection dataCollection)
        {
            ELE8CombinedConfigTable cells = dataCollection.FirstOrDefault();
            uint currentAddress = 0;

            var devicePackets = new List<TablePacket>();
            uint i = 0;
            /* Device Configs */
            // Set TableRawByte with the appropriate fields

            foreach (ELE8DeviceConfigTable c in cells.DeviceConfigTables.AsOrdered())
            {
                // Device records are packed 3 bytes apart from offset 0 in device-address order,
                // so the third device starts at 2 × 3 = 6. A disabled device writes 0 as its
                // address byte.
                currentAddress = i * NUM_OF_BYTES_PER_DEVICE_CFG_RECORD;
                TableRawByte[currentAddress++] = (byte)(c.DeviceType);
                TableRawByte[currentAddress++] = (byte)(c.Enabled ? c.DeviceAddress : 0);
                TableRawByte[currentAddress++] = c.DeviceConfigIndex;
                i++;
            }

            /* Reader Configs */
            i = 0;
            foreach (ELE8ReaderConfigTable c in cells.ReaderConfigTables.AsOrdered())
            {
                // Reader i starts at 0x20 + i × 32, so reader 2 begins at 0x60. The record fills
                // 20 bytes and leaves the last 12 bytes of the slot untouched.
                currentAddress =
                    READER_CFG_START_ADDR + (i * (BYTE_TOTAL_WITH_OFFSET_DOOR_CFG_RECORD));

                // Combines the reader's four booleans into one flag byte; keypad enabled plus
                // disabled gives 0x01 | 0x80 = 0x81. Every flag value fits in the low byte, so the
                // byte cast at the write loses nothing.
                ReaderBitFieldSettings readerFlagFieldValue = 0;

                if (c.BackToBackFilterEnabled)
                    readerFlagFieldValue |= ReaderBitFieldSettings.EnableDigitalFilter;

                if (c.KeypadEnabled)
                    readerFlagFieldValue |= ReaderBitFieldSettings.EnableKeypad;

                if (c.TripleSwipeEnabled)
                    readerFlagFieldValue |= ReaderBitFieldSettings.EnableTripleSwipe;

                if (c.Disabled)
                    readerFlagFieldValue |= ReaderBitFieldSettings.DisableReader;

                // DeviceId is stored little-endian: 0x12345678 is written as 78 56 34 12.
                TableRawByte[currentAddress++] = (byte)(c.DeviceId >> 0);
                TableRawByte[currentAddress++] = (byte)(c.DeviceId >> 8);
                TableRawByte[currentAddress++] = (byte)(c.DeviceId >> 16);
                TableRawByte[currentAddress++] = (byte)(c.DeviceId >> 24);
                TableRawByte[currentAddress++] = (byte)(c.KeyPadInputInterval);
                TableRawByte[currentAddress++] = (byte)(c.ReaderInputInterval);
                TableRawByte[currentAddress++] = (byte)(c.BackToBackInterferenceFilterInterval);
                TableRawByte[currentAddress++] = (byte)(c.SameCardFilterInterval);
                TableRawByte[currentAddress++] = (byte)readerFlagFieldValue;

                TableRawByte[currentAddress++] = c.SpecialActionCode0;
                TableRawByte[currentAddress++] = c.SpecialActionCode1;
                TableRawByte[currentAddress++] = c.SpecialActionCode2;
                TableRawByte[currentAddress++] = c.SpecialActionCode3;
                TableRawByte[currentAddress++] = c.SpecialActionCode4;
                TableRawByte[currentAddress++] = c.SpecialActionCode5;
                TableRawByte[currentAddress++] = c.SpecialActionCode6;
                TableRawByte[currentAddress++] = (byte)(0x00);
                // Links the reader to the first elevator config whose ReaderNum matches it. When
                // one exists, 0x03 is written, followed by that config's position in the
                // ElevatorConfigTables list (list order, not ElevatorNum). Otherwise both bytes
                // are zero.
                ELE8ElevatorConfigTable elevatorConfig = dataCollection.FirstOrDefault().ElevatorConfigTables.Where(a =>
                    (int)a.ReaderNum == c.ReaderNum).FirstOrDefault();
                if (elevatorConfig != null)
                {
                    TableRawByte[currentAddress++] = 0x03;
                    TableRawByte[currentAddress++] = (byte)dataCollection.FirstOrDefault().ElevatorConfigTables.IndexOf(elevatorConfig);
                }
                else
                {
                    TableRawByte[currentAddress++] = 0x00;
                    TableRawByte[currentAddress++] = 0x00;
                }
                // A fixed final byte that completes the 20-byte reader record.
                TableRawByte[currentAddress++] = (byte)0x08;

                i++;
            }

            i = 0;
            /* Elevator Configs */
            foreach (ELE8ElevatorConfigTable c in cells.ElevatorConfigTables)
            {
                // Set TableRawByte with the appropriate fields
                if (c.ElevatorNum < NUM_OF_ELEVATORS)
                {
                    // Elevators are placed by ElevatorNum rather than loop position, at 0x120 + n
                    // × 16, so elevator 1 starts at 0x130. Numbers 4 and above are skipped. Twelve
                    // bytes are written into each 16-byte slot, and the counter i plays no part in
                    // the address.
                    currentAddress = (uint)(ELEVATOR_CFG_START_ADDR + (c.ElevatorNum) * (BYTE_TOTAL_WITH_OFFSET_ELEVATOR_CFG_RECORD));

                    TableRawByte[currentAddress++] = (byte)(c.DeviceId >> 0);
                    TableRawByte[currentAddress++] = (byte)(c.DeviceId >> 8);
                    TableRawByte[currentAddress++] = (byte)(c.DeviceId >> 16);
                    TableRawByte[currentAddress++] = (byte)(c.DeviceId >> 24);

                    var elevBitFieldValues = CalculateElevatorBitFieldValues(c);

                    TableRawByte[currentAddress++] = (elevBitFieldValues);

                    TableRawByte[currentAddress++] = c.SecurityLevel;
                    TableRawByte[currentAddress++] = c.InputWaitTime;
                    TableRawByte[currentAddress++] = c.RelayPulseTime;
                    TableRawByte[currentAddress++] = (byte)(c.ReaderNum);
                    TableRawByte[currentAddress++] = (byte)(c.StartRelayIndex);
                    TableRawByte[currentAddress++] = (byte)(c.EndRelayIndex);
                    TableRawByte[currentAddress++] = (byte)(c.LinkedExpanders);

                    i++;
                }
            }

            i = 0;
            /* Input Configs */
            foreach (ELE8InputConfigTable c in cells.InputConfigTables)
            {
                // Inputs are packed 12 bytes apart from 0x260 in list order, with no check on
                // their count; input 3 starts at 0x260 + 36 = 0x284.
                currentAddress = IOBOARD_INPUT_CFG_START_ADDR +
                    (i * NUM_OF_BYTES_PER_IOBOARD_INPUT_CFG_RECORD);

                TableRawByte[currentAddress++] = (byte)(c.Usage);
                TableRawByte[currentAddress++] = CalculateInputBitFieldValues(c);
                TableRawByte[currentAddress++] = c.TimeZone;
                TableRawByte[currentAddress++] = c.HolidayTimeZone;
                TableRawByte[currentAddress++] = c.Target;
                TableRawByte[currentAddress++] = c.DetectionTime;
                TableRawByte[currentAddress++] = c.ActionCode;
                TableRawByte[currentAddress++] = c.ActionFlags;
                // Only the low 16 bits of each action parameter are kept, low byte first, so
                // 0x10203 is written as 03 02.
                Int32 param = c.ActionParam1;
                TableRawByte[currentAddress++] = (byte)(param >> 0);
                TableRawByte[currentAddress++] = (byte)(param >> 8);
                param = c.ActionParam2;
                TableRawByte[currentAddress++] = (byte)(param >> 0);
                TableRawByte[currentAddress++] = (byte)(param >> 8);

                i++;
            }

            i = 0;
            /* Output Configs */
            foreach (ELE8OutputConfigTable c in cells.OutputConfigTables)
            {
                // Outputs are packed 7 bytes apart from 0x6E0 in list order, so output 2 starts at
                // 0x6EE.
                currentAddress = IOBOARD_OUTPUT_CFG_START_ADDR +
                    (i * NUM_OF_BYTES_PER_IOBOARD_OUTPUT_CFG_RECORD);

                TableRawByte[currentAddress++] = (byte)(c.Usage);
                TableRawByte[currentAddress++] = CalculateOutputBitFieldValues(c);
                TableRawByte[currentAddress++] = c.TimeZone;
                TableRawByte[currentAddress++] = c.HolidayTimeZone;
                TableRawByte[currentAddress++] = c.Target;
                // A fixed zero byte sits between Target and ElevatorIndex in every output record.
                TableRawByte[currentAddress++] = (byte)(0x0);
                TableRawByte[currentAddress++] = c.ElevatorIndex;

                i++;
            }

            // The base helpers derive NumOfValidWordsInSector and the number of sectors holding
            // data from the finished image. GetTablePackets depends on both, so these calls must
            // come after every write above.
            NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);
            NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);

            // Everything fits in bank 110, so the last bank is the start bank. The last sector is
            // the sector count minus one, or 0 when no sector holds data.
            LastBankNumber = (byte)StartBank;
            LastSectorNumberOfTheLastBank = 0;

            if (NumOfValidSectorsInBank != 0)
                LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);
        }

        /// <summary>
        /// Supervised, inverted and do-not-report map to bits 0, 1 and 2, so an inverted input that
        /// is not reported yields 0x06.
        /// </summary>
        private byte CalculateInputBitFieldValues(ELE8InputConfigTable config)
        {
            InputBitFieldSettings iBitfieldValues = 0;

            if (config.IsInverted)
                iBitfieldValues |= InputBitFieldSettings.Inverted;

            if (config.IsSupervised)
                iBitfieldValues |= InputBitFieldSettings.Supervised;

            if (config.DoNotReportEvents)
                iBitfieldValues |= InputBitFieldSettings.DoNotReport;

            return (byte)iBitfieldValues;
        }

        /// <summary>
        /// Only NormallyClosed is mapped, to bit 1; otherwise the byte is 0.
        /// </summary>
        private byte CalculateOutputBitFieldValues(ELE8OutputConfigTable config)
        {
            OutputBitFieldSettings oBitfieldValues = 0;

            if (config.NormallyClosed)
                oBitfieldValues |= OutputBitFieldSettings.NormallyClosed;

            return (byte)oBitfieldValues;
        }

        /// <summary>
        /// NON_SEQUENTIAL_EXPANDERS is set when SequentialExpanders is false. Button sensing with
        /// non-sequential expanders gives 0x03, and sequential expanders without sensing give 0x00.
        /// </summary>
        private byte CalculateElevatorBitFieldValues(ELE8ElevatorConfigTable config)
        {
            ElevatorBitFieldSettings eBitfieldValues = 0;

            if (config.ButtonSensing)
                eBitfieldValues |= ElevatorBitFieldSettings.BUTTON_SENSING;

            if (!config.SequentialExpanders)
                eBitfieldValues |= ElevatorBitFieldSettings.NON_SEQUENTIAL_EXPANDERS;

            return (byte)eBitfieldValues;
        }

        /// <summary>
        /// The reader, input and output enums are declared as Int16, but every value fits in a
        /// byte, and each is stored as a single byte.
        /// </summary>
        public enum ReaderBitFieldSettings : Int16
        {
            EnableKeypad = 0x0001,
            EnableDigitalFilter = 0x0002,
            EnableTripleSwipe = 0x0004,
            DisableReader = 0x0080
        }

        public enum InputBitFieldSettings : Int16
        {
            Supervised = 0x0001,
            Inverted = 0x0002,
            DoNotReport = 0x0004
        }

        public enum OutputBitFieldSettings : Int16
        {
            NormallyClosed = 0x0002
        }

        private enum ElevatorBitFieldSettings : byte
        {
            BUTTON_SENSING = 0x01,
            NON_SEQUENTIAL_EXPANDERS = 0x02
        }

        /// <summary>
        /// Walks bank 110 from sector 0 and emits one packet for each sector that has valid words.
        /// GetTheNextBankSector supplies the next position, and null ends the walk; getting the
        /// same position twice in a row throws rather than looping forever. numOfPackets advances
        /// for every visited sector, so packet numbers skip empty sectors.
        /// </summary>
        public override IEnumerable<TablePacket> GetTablePackets()
        {
            byte nextBank = (byte)StartBank;        // search starting with Bank 110
            byte nextSector = 0;                    // search starting with bank sector 0
            var packets = new List<TablePacket>();
            Tuple<byte, byte> lastBankSector = null;
            uint numOfPackets = 1;

            do
            {
                if (lastBankSector != null)
                {
                    nextBank = lastBankSector.Item1;
                    nextSector = lastBankSector.Item2;
                }

                if (NumOfValidWordsInSector[nextSector] != 0)
                {
                    var packet = new TablePacket(
                        PanelId,
                        ServerPacketType.UpdateFlashDeviceCfgBundleTable,
                        PanelPacketType.UpdateFlashDeviceCfgBundleTable_Ack,
                        PanelPacketType.UpdateFlashDeviceCfgBundleTable_Nack,
                        numOfPackets
                    );

                    // The 4-byte header is the bank, the sector, the number of sectors holding
                    // data, and this sector's word count.
                    var header = new byte[] {
                        nextBank,
                        nextSector,
                        NumOfValidSectorsInBank,
                        NumOfValidWordsInSector[nextSector]
                    };

                    packet.InitPayloadBuffer(header.Length, NumOfValidWordsInSector[nextSector] * 2);

                    // Sectors are 256 bytes long, so sector s starts at s << 8. Sector 1 with 10
                    // valid words sends bytes 256 through 275.
                    var bytes = new Byte[NumOfValidWordsInSector[nextSector] * 2];

                    for (int i = 0; i < bytes.Length; i++)
                        bytes[i] = TableRawByte[(nextSector << 8) + i];

                    packet.SetPayloadHeader(header);
                    packet.SetPayload(bytes);
                    packet.SetPacketIdentifiers(numOfPackets, nextBank, nextSector);

                    packets.Add(packet);
                }

                var bankSector = GetTheNextBankSector(nextBank, nextSector);

                if (bankSector != null && lastBankSector != null &&
                    bankSector.Item1 == lastBankSector.Item1 && bankSector.Item2 == lastBankSector.Item2)
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");

                lastBankSector = bankSector;
                numOfPackets++;

            } while (lastBankSector != null);

            return packets;
        }
    }
}
