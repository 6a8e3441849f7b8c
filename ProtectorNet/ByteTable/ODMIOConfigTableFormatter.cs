/*
 * Packs up to eight relay-and-input rows of a panel's I/O configuration into a single memory bank
 * and splits that bank into download packets. PopulateDataArray must run first: it writes each row
 * into TableRawByte at offsets fixed by its Index, lowers some link and target indexes by one, and
 * records how many words and sectors are valid. GetTablePackets then reads that shared state,
 * walking sectors from bank 115 and turning every sector with valid words into a numbered packet.
 */
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using System.Diagnostics;

namespace ProtectorNet.ByteTable
{
    public class ODMIOConfigTableFormatter : OneBankTableFormatter<ODMIOConfigTable, ODMIOConfigTableCollection>
    {
        /// <summary>
        /// Bit values written as the second byte of each relay slot; several may be combined.
        /// </summary>
        [Flags]
        public enum RelayFlags
        {
            ResetValue = 1 << 0,
            NormallyClosed = 1 << 1,
            RelayReportEvent = 1 << 2,
            RelayUseTimeZone = 1 << 3,
            RelayProtected = 1 << 4,
        }

        public ODMIOConfigTableFormatter(uint panelId) : base(panelId) { }

        public override int StartBank { get => 115; }

        /// <summary>
        /// Fills a byte[] buffer as specified by the byte table format, with values for each individual byte.
        /// </summary>
        public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, ODMIOConfigTableCollection data)
        {
            // Rows are taken in Index order, so the eight-row cap below keeps the eight lowest
            // indexes and ignores the rest.
            var tableData = data.AsOrdered().ToArray();

            var auxIOInputActionCodeOptions = new List<InputActionCodeOld>() {
                InputActionCodeOld.Relay_on_Aux_Out,
                InputActionCodeOld.Relay_off_Aux_Out,
                InputActionCodeOld.Relay_toggle_Aux_Out,
                InputActionCodeOld.Relay_pulse_Aux_Out,
                InputActionCodeOld.Relay_on_Aux_Out_with_Sound,
                InputActionCodeOld.Relay_off_Aux_Out_with_Sound,
                InputActionCodeOld.Relay_toggle_Aux_Out_with_Sound,
                InputActionCodeOld.Relay_pulse_Aux_Out_with_Sound
            };

            int count = tableData.Count();

            if (count > 8)
                count = 8;

            for (int i = 0; i < count; i++)
            {
                uint index;
                var relayFlags = (RelayFlags)0;
                // Rows with Index 8 or above write no relay or input bytes.
                if (tableData[i].Index < 8)
                {
                    // Each relay has a 6-byte slot but only its first three bytes are written;
                    // Index 7 fills bytes 42 to 44, and the slots end before byte 48, where inputs
                    // begin.
                    index = (uint)(tableData[i].Index * 6);

                    if (tableData[i].RelayResetValue) relayFlags |= RelayFlags.ResetValue;
                    if (tableData[i].RelayIsNormallyClosed) relayFlags |= RelayFlags.NormallyClosed;
                    // The report bit is set when RelayDoNotReportEvents is false, the opposite
                    // sense of the stored flag.
                    if (!tableData[i].RelayDoNotReportEvents) relayFlags |= RelayFlags.RelayReportEvent;  //Go back to the weird reverse logic now
                    if (tableData[i].RelayProtected) relayFlags |= RelayFlags.RelayProtected;

                    TableRawByte[index++] = (byte)tableData[i].RelayUsage;
                    TableRawByte[index++] = (byte)relayFlags;
                    TableRawByte[index++] = (byte)tableData[i].RelayDoorIndex;
                }

                if (tableData[i].Index < 8)
                {
                    // Input slots are 14 bytes long and start at byte 48 (0x30), of which twelve
                    // bytes are written; Index 2 covers bytes 76 to 87.
                    index = (uint)(tableData[i].Index * 0xe + 0x30);

                    var inputFlags = (IOInputFlags)0;

                    if (tableData[i].InputIsSupervised) inputFlags |= IOInputFlags.Supervised;
                    if (tableData[i].InputIsInverted) inputFlags |= IOInputFlags.Inverted;
                    if (tableData[i].DoNotReportEvents) inputFlags |= IOInputFlags.DoNotReport;
                    if (tableData[i].SoftwareInput) inputFlags |= IOInputFlags.SoftwareInput;
                    if (tableData[i].SoftwareInputInitValue) inputFlags |= IOInputFlags.SoftwareInputInitValue;
                    if (tableData[i].UseLinkedInput) inputFlags |= IOInputFlags.UseLinkedInput;
                    if (tableData[i].UseLinkedRelay) inputFlags |= IOInputFlags.UseLinkedRelay;

                    int valueToAdjustBy = 1;

                    // With linking on, LinkedIOIndex is sent one lower, so 3 is written as 2; a
                    // null value stays null and is written as 255.
                    if (tableData[i].UseLinkedInput)
                    {
                        tableData[i].LinkedIOIndex -= valueToAdjustBy;
                    }

                    // For the listed action codes the target is sent one lower, so target 5 goes
                    // out as 4; the change is made on the row object itself.
                    if (auxIOInputActionCodeOptions.Contains((InputActionCodeOld)tableData[i].InputActionCode))
                    {
                        tableData[i].InputTarget -= 1;
                    }

                    // The second action's target is lowered the same way, but only when a second
                    // action code is set and is one of the listed codes.
                    if (tableData[i].InputAction2Code.HasValue && auxIOInputActionCodeOptions.Contains((InputActionCodeOld)tableData[i].InputAction2Code.Value))
                    {
                        tableData[i].InputAction2Target -= 1;
                    }
                    TableRawByte[index++] = (byte)tableData[i].InputUsage;
                    TableRawByte[index++] = (byte)inputFlags;
                    TableRawByte[index++] = (byte)tableData[i].InputDoorIndex;
                    TableRawByte[index++] = (byte)tableData[i].DetectionTime;
                    TableRawByte[index++] = (byte)(tableData[i].LinkedIOIndex ?? byte.MaxValue);
                    // ReportStart is sent as 3 when set and 0 otherwise; missing second-action and
                    // condition values below are sent as 0.
                    TableRawByte[index++] = (byte)(tableData[i].ReportStart ? 3 : 0);
                    TableRawByte[index++] = (byte)tableData[i].InputActionCode;
                    TableRawByte[index++] = tableData[i].InputTarget;
                    TableRawByte[index++] = (byte)tableData[i].InputAction2StartDelay;
                    TableRawByte[index++] = (byte)(tableData[i].InputAction2Code ?? 0);
                    TableRawByte[index++] = (byte)(tableData[i].InputAction2Target ?? 0);
                    TableRawByte[index++] = (byte)(tableData[i].InputActionCondition ?? 0);
                }
            }

            // Valid word counts are derived from the filled buffer first and then adjusted across
            // sectors, and the result sets how many sectors the bank reports.
            NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);
            NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);

            // The last sector is one below the valid sector count, for example 2 for three
            // sectors, and 0 when none are valid.
            LastBankNumber = (byte)StartBank;
            LastSectorNumberOfTheLastBank = 0;
            if (NumOfValidSectorsInBank != 0)
                LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);
        }

        public override IEnumerable<TablePacket> GetTablePackets()
        {
            byte bank = (byte)StartBank;
            byte sector = 0;
            var packets = new List<TablePacket>();
            Tuple<byte, byte> currentBankSector = null;
            uint packetNumber = 1;

            // Starts at bank 115, sector 0, and follows GetTheNextBankSector until it returns
            // null.
            do
            {
                if (currentBankSector != null)
                {
                    bank = currentBankSector.Item1;
                    sector = currentBankSector.Item2;
                }

                // A sector with no valid words gets no packet, though its packet number is still
                // used up.
                if (NumOfValidWordsInSector[sector] != 0)
                {
                    var packet = new TablePacket(PanelId, ServerPacketType.UpdateFlashIOCfgTable, PanelPacketType.UpdateFlashIOCfgTable_Ack, PanelPacketType.UpdateFlashIOCfgTable_Nack, packetNumber);
                    // The header is bank, sector, valid sector count and this sector's word count;
                    // the payload is two bytes per word.
                    var header = new byte[] { bank, sector, NumOfValidSectorsInBank, NumOfValidWordsInSector[sector] };
                    packet.InitPayloadBuffer(header.Length, NumOfValidWordsInSector[sector] * 2);

                    var payload = new byte[NumOfValidWordsInSector[sector] * 2];
                    // Each sector is 256 bytes of TableRawByte, so sector 1 with 10 words sends
                    // bytes 256 to 275.
                    for (int x = 0; x < payload.Length; x++)
                        payload[x] = TableRawByte[(sector << 8) + x];

                    packet.SetPayloadHeader(header);
                    packet.SetPayload(payload);
                    packet.SetPacketIdentifiers(packetNumber, bank, sector);
                    packets.Add(packet);
                }

                var nextBankSector = GetTheNextBankSector(bank, sector);
                // If the next position equals the one just handled, the walk would repeat forever,
                // so it stops with an exception.
                if (nextBankSector != null && currentBankSector != null && nextBankSector.Item1 == currentBankSector.Item1 && nextBankSector.Item2 == currentBankSector.Item2)
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");

                currentBankSector = nextBankSector;
                // Incremented for every visited sector, so packet numbers skip values wherever
                // empty sectors were passed.
                packetNumber++;
            } while (currentBankSector != null);

            return packets;
        }
    }
}
