/*
 * Packs a panel's input and output configuration rows into a one-bank byte image and splits that
 * image into upload packets. PopulateDataArray must run first, because it fills TableRawByte and
 * sets the sector counts that GetTablePackets reads. GetTablePackets then walks bank and sector
 * pairs from StartBank and builds one packet for each sector that holds data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtectorNet.ByteTools;
using ProtectorNet.Db;

namespace ProtectorNet.ByteTable;

using Controllers;

public class ODMIOConfigTableFormatter : OneBankTableFormatter<ODMIOConfigTable, ODMIOConfigTableCollection>
{
    public ODMIOConfigTableFormatter(uint panelId) : base(panelId)
    {
    }


    public override int StartBank => 0x73;

    public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone,
        ODMIOConfigTableCollection data)
    {
        var size = data.Count;
        var list = data.AsOrdered().ToArray();
        for (var i = 0; i < size; i++)
        {
            // Each row owns two relay bytes at Index*2 and four input bytes at Index*4+64; for
            // Index 3 these are bytes 6–7 and 76–79.
            var n = (uint)(list[i].Index * 2);
            // Relay flag bits are 1 for normally closed, 8 for reporting events (set when
            // reporting is not disabled), 2 for the global external buzzer and 4 for disabling
            // held-open, which is only set together with the buzzer bit. A normally closed relay
            // that reports events and has no buzzer gives 9.
            byte relayConfig = 0;
            if (list[i].RelayIsNormallyClosed)
                relayConfig += 1;
            if (!list[i].RelayDoNotReportEvents)
                relayConfig += 8;

            // buzzer config: 
            if (list[i].GlobalExternalBuzzer)
            {
                relayConfig += 2; //'global external
                if (list[i].GlobalExternalBuzzerDisableHeldOpen)
                    relayConfig += 4;
            }

            var nibble_for_low_byte = new Nibble();
            nibble_for_low_byte.SetValue((int)list[i].RelayUsage, list[i].RelayDoorIndex);
            TableRawByte[(int)n] = nibble_for_low_byte.values;
            TableRawByte[(int)n + 1] = relayConfig;

            // Below byte status is set for input configiration of each sensor      
            // supervised bit, inverted bit and do not report bit.
            byte inputConfig = 0;
            // Input flag bits are 1 for supervised, 2 for inverted and 4 for do-not-report; unlike
            // the relay byte, a set bit here means events are suppressed.
            if (list[i].InputIsSupervised)
                inputConfig += 0x1;
            if (list[i].InputIsInverted)
                inputConfig += 0x2;
            if (list[i].DoNotReportEvents)
                inputConfig += 0x4;

            var nibble_for_input_config = new Nibble();
            nibble_for_input_config.SetValue((int)list[i].InputUsage, list[i].InputDoorIndex);
            // n*2 equals Index*4, so consecutive inputs sit four bytes apart, starting at offset
            // 64.
            TableRawByte[(int)(n * 2) + 64] = nibble_for_input_config.values;
            TableRawByte[(int)(n * 2) + 1 + 64] = inputConfig;
            TableRawByte[(int)(n * 2) + 2 + 64] = (byte)list[i].InputActionCode;
            TableRawByte[(int)(n * 2) + 3 + 64] = list[i].InputTarget;
        }

        // Sector counts are derived from the filled image. The last sector is
        // NumOfValidSectorsInBank - 1, or 0 when no sector holds data, and the last bank is always
        // StartBank.
        NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);
        NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);
        LastBankNumber = (byte)StartBank;
        LastSectorNumberOfTheLastBank = 0;
        if (NumOfValidSectorsInBank != 0)
            LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);
    }

    public override IEnumerable<TablePacket> GetTablePackets()
    {
        var bank = (byte)StartBank;
        byte sector = 0;
        var packets = new List<TablePacket>();
        Tuple<byte, byte> lastBankSector = null;
        // i numbers every bank and sector pair that is visited, so empty sectors that are skipped
        // still use up a packet number.
        uint i = 1;
        do
        {
            if (lastBankSector is not null)
            {
                bank = lastBankSector.Item1;
                sector = lastBankSector.Item2;
            }

            // Sectors with no valid words are passed over without building a packet.
            if (NumOfValidWordsInSector[(int)sector] != 0)
            {
                var tablePacket = new TablePacket(PanelId, ServerPacketType.UpdateInputOutputInformation,
                    PanelPacketType.InputOutputInformationCommitAck,
                    PanelPacketType.InputOutputInformationResponse, i);
                var packetHeader = new[]
                    { bank, sector, NumOfValidSectorsInBank, NumOfValidWordsInSector[(int)sector] };
                tablePacket.InitPayloadBuffer(packetHeader.Length, NumOfValidWordsInSector[(int)sector] * 2);
                var dataBody = new byte[NumOfValidWordsInSector[(int)sector] * 2];
                // Sector s starts at byte s*256 of TableRawByte; sector 1 with 10 valid words
                // sends bytes 256 to 275.
                for (var j = 0; j < dataBody.Length; j++)
                    dataBody[j] = TableRawByte[(sector << 8) + j];

                tablePacket.SetPayloadHeader(packetHeader);
                tablePacket.SetPayload(dataBody);
                tablePacket.SetPacketIdentifiers(i, bank, sector);

                packets.Add(tablePacket);
            }

            var newBankSector = GetTheNextBankSector(bank, sector);
            // A null next pair ends the loop. The same pair coming back twice in a row would loop
            // forever, so the method throws instead.
            if (newBankSector != null && lastBankSector != null && newBankSector.Item1 == lastBankSector.Item1 && lastBankSector.Item2 == newBankSector.Item2)
                throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");
            lastBankSector = newBankSector;
            i++;
        } while (lastBankSector != null);

        return packets;
    }
}
