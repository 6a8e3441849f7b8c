/*
 * Serializes a panel's reader configuration records into a raw byte table and then splits that
 * table into update packets for the panel. PopulateDataArray must run first. It pads a
 * single-reader set with a disabled companion, writes one 32-byte slot per record in
 * PanelId/ReaderNum order, and then sets the sector counts and the last bank/sector fields from
 * the filled bytes. GetTablePackets reads those counts and TableRawByte, walks bank and sector
 * through GetTheNextBankSector, and emits one packet per sector that holds data.
 * CalculateReaderBitField2 supplies the sampling-mode byte of each slot.
 */
using ProtectorNet.ByteTools;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.ByteTable
{
    public class ODMReaderConfigTableFormatter : OneBankTableFormatter<ODMReaderConfigTable, ODMReaderConfigTableCollection>
    {
		/// <summary>
		/// Flag values OR-ed into byte 8 of each slot. All of them fit in one byte, so the
		/// short-to-byte cast in PopulateDataArray keeps every bit. Example: keypad, triple swipe
		/// and disabled give 1 | 4 | 0x80 = 0x85.
		/// </summary>
		public enum ReaderBitFieldSettings : short
		{
			EnableKeypad = 1,
			EnableDigitalFilter = 2,
			EnableTripleSwipe = 4,
			KeypadWrongPinLimitDisable = 0x40,
			DisableReader = 0x80
		}

		public enum ReaderLinkedDevice : byte
		{
			Reader_Linked_None,
			Reader_Linked_Door_Outside,
			Reader_Linked_Door_Inside,
			Reader_Linked_Elevator,
			Reader_Linked_StandAlone
		}


        /// <summary>
        /// Sampling-mode values for byte 16 of each slot. SamplingMode3 (48) is SamplingMode1 and
        /// SamplingMode2 set together (0x10 | 0x20).
        /// </summary>
        public enum ReaderBitField2Settings : short
        {
            SamplingMode1 = 16,
            SamplingMode2 = 32,
            SamplingMode3 = 48
        };

        public ODMReaderConfigTableFormatter(uint panelId) : base(panelId) { }

        /// <summary>
        /// GetTablePackets starts its walk at this bank, and PopulateDataArray records it as the
        /// last bank number.
        /// </summary>
        public override int StartBank { get => 114; }

        public override void PopulateDataArray(Guid tenantId, Db.Customer customer, TimeZoneInfo siteTimeZone, ODMReaderConfigTableCollection data)
        {
			// FillInMissingRecords changes only a set of exactly one record. An empty set stays
			// empty and produces no slots.
			if (data.Count < 2)
				FillInMissingRecords(data);

			// Slot position follows the sorted order, not ReaderNum itself. For example, readers
			// 0, 2 and 5 land at byte offsets 0, 32 and 64.
			var iter = data.AsOrdered().ToArray();
            int length = iter.Length;
            uint byteIndex = 0;
            int i;
            for (i = 0; i < length; ++i)
            {
                // Each record owns 32 bytes, but only the first 20 are written below; the other 12
                // keep whatever TableRawByte already holds. With 256-byte sectors, records 0–7
                // fill sector 0 and record 8 starts sector 1.
                byteIndex = (uint)i * 32;

				var bitField = (ReaderBitFieldSettings)0;
                if (iter[i].BackToBackFilterEnabled)
                    bitField |= ReaderBitFieldSettings.EnableDigitalFilter;
                if (iter[i].KeypadEnabled)
                    bitField |= ReaderBitFieldSettings.EnableKeypad;
                if (iter[i].TripleSwipeEnabled)
                    bitField |= ReaderBitFieldSettings.EnableTripleSwipe;
                if (iter[i].BlockKeypadAfter5Attempts)
                    bitField |= ReaderBitFieldSettings.KeypadWrongPinLimitDisable;
                if (iter[i].Disabled)
                    bitField |= ReaderBitFieldSettings.DisableReader;

                // DeviceId is stored little-endian in bytes 0–3. The int fields that follow are
                // cast to their low byte, so values above 255 wrap.
                TableRawByte[byteIndex++] = (byte)iter[i].DeviceId;
                TableRawByte[byteIndex++] = (byte)(iter[i].DeviceId >> 8);
                TableRawByte[byteIndex++] = (byte)(iter[i].DeviceId >> 16);
                TableRawByte[byteIndex++] = (byte)(iter[i].DeviceId >> 24);
                TableRawByte[byteIndex++] = (byte)(iter[i].KeyPadInputInterval);
                TableRawByte[byteIndex++] = (byte)(iter[i].ReaderInputInterval);
                TableRawByte[byteIndex++] = (byte)(iter[i].BackToBackInterferenceFilterInterval);
                TableRawByte[byteIndex++] = (byte)(iter[i].SameCardFilterInterval);
                TableRawByte[byteIndex++] = (byte)((short)bitField);
                TableRawByte[byteIndex++] = (byte)iter[i].SpecialActionCode0;
                TableRawByte[byteIndex++] = (byte)iter[i].SpecialActionCode1;
                TableRawByte[byteIndex++] = (byte)iter[i].SpecialActionCode2;
                TableRawByte[byteIndex++] = (byte)iter[i].SpecialActionCode3;
                TableRawByte[byteIndex++] = (byte)iter[i].SpecialActionCode4;

                // This can represent a bitfield for what device type is linked up to the reader.
                TableRawByte[byteIndex++] = 0xFF;
                TableRawByte[byteIndex++] = 0xFF;

                TableRawByte[byteIndex++] = CalculateReaderBitField2(iter[i]);
                // Byte 17 is 2 for an inside reader and 1 for an outside reader.
                TableRawByte[byteIndex++] = iter[i].IsInside ? (byte)2 : (byte)1;
                TableRawByte[byteIndex++] = (byte)iter[i].DoorIndex;
                // Byte 19 holds the ReaderNum of the first other reader (one with a different
                // DeviceId) on the same DoorIndex in sorted order, or 0 if there is none. For
                // example, readers 0 and 1 on door 3 each point at the other. A partner whose
                // ReaderNum is 0 writes the same byte as having no partner.
                TableRawByte[byteIndex++] = (byte)(iter.Any(a => a.DoorIndex == iter[i].DoorIndex && iter[i].DeviceId != a.DeviceId) ? iter.Where(a => a.DoorIndex == iter[i].DoorIndex && iter[i].DeviceId != a.DeviceId).Select(a => a.ReaderNum).FirstOrDefault() : 0);

            }

            // Sector bookkeeping is derived from the filled bytes, so it must run after every slot
            // is written. GetTablePackets relies on the NumOfValidWordsInSector and
            // NumOfValidSectorsInBank values set here.
            NumOfValidSectorsInBank = CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector);
            NumOfValidSectorsInBank = MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank);
            LastBankNumber = (byte)StartBank;
            LastSectorNumberOfTheLastBank = 0;
            // When there are no valid sectors, the last sector stays 0 instead of wrapping to 255.
            if (NumOfValidSectorsInBank != 0)
            {
                LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);
            }

        }

        // if there is only only one reader configured, create a ficticious reader 2, so the controller won't throw a reader configuration fault
        private void FillInMissingRecords(ODMReaderConfigTableCollection data)
        {
			if (data.Count >= 2)
				return;
          
			if (data.Count == 1) {

				 // The companion copies the first record's keypad, filter, special-action,
				 // customer and panel fields. Its DeviceId is one above the current maximum. Its
				 // ReaderNum is 1 when the existing one is 0 and 0 otherwise, so an existing
				 // reader 3 gets companion 0. Fields not listed, such as DoorIndex, IsInside,
				 // SamplingMode and the other intervals, stay at their defaults. Disabled is set,
				 // so byte 8 of its slot carries 0x80.
				 data.Add( new ODMReaderConfigTable() {
					BackToBackFilterEnabled = data[0].BackToBackFilterEnabled,
					BackToBackInterferenceFilterInterval = data[0].BackToBackInterferenceFilterInterval,
					CustomerId = data[0].CustomerId,
					DeviceId = data.Max( a => a.DeviceId) + 1,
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
					Disabled = true});
				return;
            }
                      
        }

        /// <summary>
        /// Each pass handles the current bank and sector. A sector with a non-zero word count
        /// becomes one packet. Its 4-byte header is bank, sector, valid-sector count and word
        /// count, and its payload is word count × 2 bytes copied from offset sector × 256. Example:
        /// sector 1 with 32 words sends bytes 256–319.
        /// </summary>
        public override IEnumerable<Controllers.TablePacket> GetTablePackets()
        {
            byte bank = (byte)StartBank;
            byte sector = 0x00;
            List<Controllers.TablePacket> packets = new List<Controllers.TablePacket>();
            Tuple<byte, byte> lastBankNSector = null;
            UInt32 packetId = 1;
            do
            {
                if (lastBankNSector != null)
                {
                    bank = lastBankNSector.Item1;
                    sector = lastBankNSector.Item2;
                }
                // Empty sectors send nothing, but packetId still advances, so identifiers can skip
                // numbers.
                if (NumOfValidWordsInSector[sector] != 0)
                {
                    var packet = new Controllers.TablePacket(PanelId, Controllers.ServerPacketType.UpdateFlashReaderCfgTable, PanelPacketType.UpdateFlashReaderCfgTable_Ack, PanelPacketType.UpdateFlashReaderCfgTable_Nack, packetId);
                    var extPayloadHeader = new byte[] { bank, sector, NumOfValidSectorsInBank, NumOfValidWordsInSector[sector] };
                    packet.InitPayloadBuffer(extPayloadHeader.Length, NumOfValidWordsInSector[sector] * 2 );
                    var payload = new byte[NumOfValidWordsInSector[sector] * 2];
                    for (int i = 0; i < payload.Length; i++) payload[i] = TableRawByte[(sector << 8) + i];
                    packet.SetPayloadHeader(extPayloadHeader);
                    packet.SetPayload(payload);
                    packet.SetPacketIdentifiers(packetId, bank, sector);
                    packets.Add(packet);
                }
                Tuple<byte, byte> tmp = GetTheNextBankSector(bank, sector);
                // The repeat check is skipped on the first pass because lastBankNSector is still
                // null. After that it stops the loop if the next position equals the one just
                // processed.
                if (tmp != null && lastBankNSector != null)
                {
                    if (tmp.Item1 == lastBankNSector.Item1 && tmp.Item2 == lastBankNSector.Item2)
                    {
                        throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");
                    }
                }
                lastBankNSector = tmp;
                packetId++;
            } while (lastBankNSector != null);

            return packets;
        }

        /// <summary>
        /// Maps the record's sampling mode to the second flag byte. Any mode other than Mode1–Mode3
        /// yields 0.
        /// </summary>
        private byte CalculateReaderBitField2(ODMReaderConfigTable table)
        {
            var bitField = 0;

            switch (table.SamplingMode)
            {
                case ReaderSamplingMode.Mode1:
                    bitField |= (int)ReaderBitField2Settings.SamplingMode1;
                    break;
                case ReaderSamplingMode.Mode2:
                    bitField |= (int)ReaderBitField2Settings.SamplingMode2;
                    break;
                case ReaderSamplingMode.Mode3:
                    bitField |= (int)ReaderBitField2Settings.SamplingMode3;
                    break;
            }

            return (byte)(short)bitField;
        }
    }
}
