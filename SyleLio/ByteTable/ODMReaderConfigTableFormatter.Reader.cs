/*
 * Turns reader configuration records into the flash table for one bank and then splits it into
 * write packets. PopulateDataArray pads the collection to two readers and orders them. It writes
 * one 32-byte record per reader into TableRawByte, then sets the per-sector word counts and the
 * last bank and sector. GetTablePackets reads those same fields, so PopulateDataArray must run
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.ByteTable
{
    public partial class ODMReaderConfigTableFormatter : OneBankTableFormatter<ODMReaderConfigTable, ODMReaderConfigTableCollection>
    {
        public ODMReaderConfigTableFormatter(uint panelId) : base(panelId)
        {
        }

        /// <summary>
        /// PopulateDataArray sets LastBankNumber to this bank, so it is the only bank the table
        /// occupies.
        /// </summary>
        public override int StartBank => 114;




        public override void PopulateDataArray(Guid tenantId, ProtectorNet.Db.Customer customer, TimeZoneInfo siteTimeZone, ODMReaderConfigTableCollection data)
        {

            // Only a collection with exactly one reader gains a record. An empty collection stays
            // empty and writes no reader records.
            if (data.Count < 2)
                FillInMissingRecords(data);

            ODMReaderConfigTable[] ordered = data.AsOrdered().ToArray();
            int count = ordered.Length;

            uint _dataArrayPointer = 0;
            for (int i = 0; i < count; i++)
            {
                // Each reader takes 32 bytes: reader 0 starts at byte 0 and reader 1 at byte 32.
                // The loop writes bytes 0 to 23 of each record and leaves the last 8 as they were.
                _dataArrayPointer = (uint)(i * 32);

                // The flags are a short, but all of them are 0x80 or less, so the cast to one byte
                // keeps them. For example, keypad plus triple swipe gives 0x01 | 0x04 = 0x05.
                ReaderBitFieldSettings readerBitField = 0;
                if (ordered[i].BackToBackFilterEnabled)
                    readerBitField |= ReaderBitFieldSettings.EnableDigitalFilter;
                if (ordered[i].KeypadEnabled)
                    readerBitField |= ReaderBitFieldSettings.EnableKeypad;
                if (ordered[i].TripleSwipeEnabled)
                    readerBitField |= ReaderBitFieldSettings.EnableTripleSwipe;
                if (ordered[i].UserActionDisable)
                    readerBitField |= ReaderBitFieldSettings.UserActionDisable;
                if (ordered[i].ReaderActionValidUserOnly)
                    readerBitField |= ReaderBitFieldSettings.ReaderActionValidUserOnly;
                if (ordered[i].BlockKeypadAfter5Attempts)
                    readerBitField |= ReaderBitFieldSettings.KeypadWrongPinLimitDisable;
                if (ordered[i].Disabled)
                    readerBitField |= ReaderBitFieldSettings.DisableReader;
                // DeviceId is stored little-endian, so 0x12345678 is written as 78 56 34 12.
                TableRawByte[_dataArrayPointer++] = (byte)ordered[i].DeviceId;
                TableRawByte[_dataArrayPointer++] = (byte)(ordered[i].DeviceId >> 0x08);
                TableRawByte[_dataArrayPointer++] = (byte)(ordered[i].DeviceId >> 0x010);
                TableRawByte[_dataArrayPointer++] = (byte)(ordered[i].DeviceId >> 0x018);
                TableRawByte[_dataArrayPointer++] = (byte)ordered[i].KeyPadInputInterval;
                TableRawByte[_dataArrayPointer++] = (byte)ordered[i].ReaderInputInterval;
                TableRawByte[_dataArrayPointer++] = (byte)ordered[i].BackToBackInterferenceFilterInterval;
                TableRawByte[_dataArrayPointer++] = (byte)ordered[i].SameCardFilterInterval;
                TableRawByte[_dataArrayPointer++] = (byte)readerBitField;
                TableRawByte[_dataArrayPointer++] = (byte)ordered[i].SpecialActionCode0;
                TableRawByte[_dataArrayPointer++] = (byte)ordered[i].SpecialActionCode1;
                TableRawByte[_dataArrayPointer++] = (byte)ordered[i].SpecialActionCode2;
                TableRawByte[_dataArrayPointer++] = (byte)ordered[i].SpecialActionCode3;
                TableRawByte[_dataArrayPointer++] = (byte)ordered[i].SpecialActionCode4;
                TableRawByte[_dataArrayPointer++] = 0xFF;
                TableRawByte[_dataArrayPointer++] = (byte)ordered[i].POEReaderAction;                
                TableRawByte[_dataArrayPointer++] = this.CalculateReaderBitField2(ordered[i]);
                // A reader marked as inside is written as 2, and every other reader as 1.
                TableRawByte[_dataArrayPointer++] = ordered[i].IsInside ? (byte)2 : (byte)1;
                TableRawByte[_dataArrayPointer++] = (byte)ordered[i].DoorIndex;
                // Writes the ReaderNum of the first other reader, by DeviceId, on the same
                // DoorIndex, or 0 if there is none. For two readers on door 3 with ReaderNum 0 and
                // 1, each record holds the other's number.
                TableRawByte[_dataArrayPointer++] = (byte)(ordered.Where(a => a.DoorIndex == ordered[i].DoorIndex && !(ordered[i].DeviceId == a.DeviceId)).Any() ? ordered.Where(a => a.DoorIndex == ordered[i].DoorIndex &&
                    !(ordered[i].DeviceId == a.DeviceId)).Select(a => a.ReaderNum).FirstOrDefault() : 0);
                TableRawByte[_dataArrayPointer++] = (byte)ordered[i].ReaderPinDigitMax;
                TableRawByte[_dataArrayPointer++] = 0x00;
                TableRawByte[_dataArrayPointer++] = 0x00;
                TableRawByte[_dataArrayPointer++] = 0x00;
            }


            // The base helpers fill NumOfValidWordsInSector for each sector. The second call's
            // result replaces the sector count from the first.
            NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);
            NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);

            // The last sector is the valid sector count minus 1, or 0 when no sector holds data.
            LastBankNumber = (byte)StartBank;
            LastSectorNumberOfTheLastBank = 0;
            if (NumOfValidSectorsInBank != 0)
                LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);
        }

        /// <summary>
        /// Adds a second reader copied from the only one. It gets the next DeviceId and the
        /// opposite ReaderNum, and it is disabled, so its record carries flag 0x80. For example, a
        /// reader with DeviceId 500 and ReaderNum 0 gains a partner with DeviceId 501 and ReaderNum
        /// 1. Any nonzero ReaderNum gives the partner 0.
        /// </summary>
        private void FillInMissingRecords(ODMReaderConfigTableCollection data)
        {
            if (data.Count >= 2)
                return;

            // Just one Reader
            if (data.Count == 1)
            {
                // IsInside and DoorIndex are not copied, so the added reader keeps their default
                // values.
                data.Add(new ODMReaderConfigTable()
                {
                    BackToBackFilterEnabled = data[0].BackToBackFilterEnabled,
                    BackToBackInterferenceFilterInterval = data[0].BackToBackInterferenceFilterInterval,
                    CustomerId = data[0].CustomerId,
                    DeviceId = data.Max(a => a.DeviceId) + 1,
                    KeypadEnabled = data[0].KeypadEnabled,
                    KeyPadInputInterval = data[0].KeyPadInputInterval,
                    PanelId = data[0].PanelId,
                    ReaderNum = data[0].ReaderNum == 0 ? 1 : 0,
                    SpecialActionCode0 = data[0].SpecialActionCode0,
                    SpecialActionCode1 = data[0].SpecialActionCode1,
                    SpecialActionCode2 = data[0].SpecialActionCode2,
                    SpecialActionCode3 = data[0].SpecialActionCode3,
                    SpecialActionCode4 = data[0].SpecialActionCode4,
                    TripleSwipeEnabled = data[0].TripleSwipeEnabled,
                    POEReaderAction = data[0].POEReaderAction,
                    ReaderPinDigitMax = data[0].ReaderPinDigitMax,
                    ReaderActionValidUserOnly = data[0].ReaderActionValidUserOnly,
                    ReaderInputInterval = data[0].ReaderInputInterval,
                    BlockKeypadAfter5Attempts = data[0].BlockKeypadAfter5Attempts,
                    SameCardFilterInterval = data[0].SameCardFilterInterval,
                    SamplingMode = data[0].SamplingMode,
                    UserActionDisable = data[0].UserActionDisable,
                    Disabled = true
                });
            }
        }


        /// <summary>
        /// Starts at StartBank, sector 0, and follows GetTheNextBankSector until it returns null.
        /// Each sector that holds words becomes one packet.
        /// </summary>
        public override IEnumerable<TablePacket> GetTablePackets()
        {
            byte nextBank = (byte)StartBank;
            byte nextSector = 0;
            List<TablePacket> tablePackets = new List<TablePacket>();
            Tuple<byte, byte> lastBank = null;
            // The counter goes up for every sector visited, including skipped ones. If sector 1 is
            // empty, the packets carry 1 and 3.
            uint counter = 0x01;

            do
            {
                if (lastBank != null)
                {
                    nextBank = lastBank.Item1;
                    nextSector = lastBank.Item2;
                }

                // The word counts are indexed by sector alone, not by bank.
                if (NumOfValidWordsInSector[nextSector] != 0)
                {
                    TablePacket tablePacket = new TablePacket(PanelId, ServerPacketType.WriteFlashTable, PanelPacketType.WriteFlashTable512Ack, PanelPacketType.TableErrorAck, counter);
                    byte[] bytes =
                    {
                        nextBank,
                        nextSector,
                        NumOfValidSectorsInBank,
                        NumOfValidWordsInSector[nextSector]
                    };
                    // The 4-byte header holds the bank, the sector, the valid sector count and the
                    // word count. The payload is two bytes per word.
                    tablePacket.InitPayloadBuffer(bytes.Length, NumOfValidWordsInSector[nextSector] * 2);

                    byte[] sectorBytes = new byte[NumOfValidWordsInSector[nextSector] * 2];
                    for (int i = 0; i < sectorBytes.Length; i++)
                        sectorBytes[i] = this.TableRawByte[(nextSector << 8) + i];

                    tablePacket.SetPayloadHeader(bytes);
                    tablePacket.SetPayload(sectorBytes);
                    tablePacket.SetPacketIdentifiers(counter, nextBank, nextSector);
                    tablePackets.Add(tablePacket);
                }
                Tuple<byte, byte> next = GetTheNextBankSector(nextBank, nextSector);
                // Stops the loop when the same bank and sector come back twice in a row, since the
                // do-while would otherwise never end.
                if (next != null && lastBank != null && next.Item1 == lastBank.Item1 && next.Item2 == lastBank.Item2)
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");
                lastBank = next;

                counter++;
            } while (lastBank != null);

            return tablePackets;
        }

        /// <summary>
        /// Only sampling modes 1, 2 and 3 set bits; any other value gives 0. Mode 3 (0x30) equals
        /// the mode 1 and mode 2 bits combined.
        /// </summary>
        private byte CalculateReaderBitField2(ODMReaderConfigTable table)
        {
            ReaderBitField2Settings readerBitField2 = 0;
            if (table.SamplingMode == (ReaderSamplingMode) 1)
                readerBitField2 |= ReaderBitField2Settings.SamplingMode1;
            if (table.SamplingMode == (ReaderSamplingMode)2)
                readerBitField2 |= ReaderBitField2Settings.SamplingMode2;
            if (table.SamplingMode == (ReaderSamplingMode) 3)
                readerBitField2 |= ReaderBitField2Settings.SamplingMode3;

            return (byte)readerBitField2;
        }
    }
}
