/*
 * Turns an ordered list of panel schedule actions into a 32 KB byte image and then into upload
 * packets for bank 423. PopulateDataArray writes each action as a 10-byte record into
 * TableRawByte, which the base constructor prefilled with 0xFF. It then works out per-sector word
 * counts, the number of sectors in use and the last sector. GetTablePackets reads only that state,
 * so it must run after PopulateDataArray. It emits one packet per non-empty 256-byte sector and
 * walks the sectors in order until the next one is past the count or empty.
 */
using Dapper;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.AD.Abstract;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.ByteTools;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.Utilities;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ProtectorNet.ByteTable
{
    public class PRSActionTableFormatter : PRSOneBankTableFormatter<PRSActionTable, PRSDActionTableCollection>
    {
        public PRSActionTableFormatter(uint panelId) : base(panelId)
        {
        }
        /// <summary>
        /// The bank is sent as two bytes, low byte first, so 423 (0x01A7) goes out as 0xA7 then
        /// 0x01.
        /// </summary>
        public override int StartBank => 423;



        /// <summary>
        /// Starts at sector 0 and builds a packet for each sector whose word count is non-zero.
        /// GetTheNextBankSector picks the following sector. With no data, sector 0 has 0 words and
        /// the sector count is 0, so the result is an empty list.
        /// </summary>
        public override IEnumerable<TablePacket> GetTablePackets()
        {
            ushort nextBank = (ushort)StartBank;
            byte nextSector = 00;
            var toReturn = new List<TablePacket>();
            Tuple<ushort, byte> nextBankSector = null;
            // Goes up once per loop pass, even when sector 0 is empty and produces no packet, so
            // packet indexes then start at 2.
            uint logicalIndex = 1;
            do
            {
                if (nextBankSector != null)
                {
                    nextBank = nextBankSector.Item1;
                    nextSector = nextBankSector.Item2;
                }

                if (NumOfValidWordsInSector[nextSector] != 0)
                {
                    TablePacket td = new TablePacket(PanelId, ServerPacketType.UpdateFlashActionCfgBundleTable, PanelPacketType.UpdateFlashActionCfgBundleTable_Ack, PanelPacketType.UpdateFlashActionCfgBundleTable_Nack, logicalIndex);

                    // The 5-byte header holds bank low byte, bank high byte, sector, total sectors
                    // in use and this sector's word count.
                    byte[] payloadHeader = new byte[]
                    {
                        (byte)nextBank,
                        (byte)(nextBank >> 8),
                        nextSector,
                        NumOfValidSectorsInBank,
                        NumOfValidWordsInSector[nextSector],
                    };

                    td.InitPayloadBuffer(payloadHeader.Length, NumOfValidWordsInSector[nextSector] * 2);

                    // A sector's data begins at sector × 256. For example, sector 2 with 25 words
                    // copies 50 bytes starting at offset 512.
                    byte[] sectorArray = new byte[NumOfValidWordsInSector[nextSector] * 2];
                    for (int i = 0; i < sectorArray.Length; i++)
                        sectorArray[i] = TableRawByte[((int)nextSector << 8) + i];

                    td.SetPayloadHeader(payloadHeader);
                    td.SetPayload(sectorArray);
                    td.SetPacketIdentifiers(logicalIndex, nextBank, nextSector);

                    toReturn.Add(td);
                }

                // Returns the next sector only while sector + 1 is below NumOfValidSectorsInBank
                // and that sector has words; otherwise it returns null, which ends the loop.
                nextBankSector = GetTheNextBankSector(nextBank, nextSector);

                // Guards against an endless loop if the next position ever comes back unchanged.
                if ((nextBankSector != null) && (nextBankSector.Item1 == nextBank) && (nextBankSector.Item2 == nextSector))
                {
                    throw new Exception("This Bank and Sector are the same as last calculated. Something has gone wrong");
                }

                logicalIndex += 1;

            } while (nextBankSector != null);

            return toReturn;
        }

        /// <summary>
        /// Gives the parameter used when an action has no Param1: 0xFFFF for PanelStartDelay,
        /// PanelStartWait and PanelStartActionThreadWait, and 0 for every other code, including the
        /// default case.
        /// </summary>
        private ushort GetDefaultParam1Value(PanelActionCode code)
        {
            switch (code)
            {
                //end schedule
                case PanelActionCode.PanelEndProgram:
                case PanelActionCode.PanelEndPermanentProgram:
                case PanelActionCode.PanelEndProgramNoDelay:
                    return 0;
                //breach operation
                case PanelActionCode.PanelBreachOpenDelayReportDurationCcrOnlyOutputOnAndRtn:
                case PanelActionCode.PanelBreachOpenAlarmReportDurationOnlyOutputOnAndRtn:
                case PanelActionCode.PanelBreachClosedDelayAlarmReportOnlyOutputOnAndRtn:
                case PanelActionCode.PanelBreachOpenDelayReportOnlyCcrOutputOnAndRtn:
                case PanelActionCode.PanelBreachOpenDelayAndAlarmOnlyOutputOnAndRtn:
                    return 0;

                //operate out - documented
                case PanelActionCode.PanelToggleOutput1Options:
                case PanelActionCode.PanelToggleOutput2Options:
                case PanelActionCode.PanelToggleOutput3Options:
                case PanelActionCode.PanelToggleOutput4Options:
                case PanelActionCode.PanelToggleOutput5Options:
                case PanelActionCode.PanelToggleOutput6Options:
                case PanelActionCode.PanelToggleOutput7Options:
                case PanelActionCode.PanelToggleOutput8Options:
                case PanelActionCode.PanelToggleOutput9Options:
                    return 0;

                //room occupied
                case PanelActionCode.PanelTemporaryOccupied:
                case PanelActionCode.PanelTemporaryVacantUntil:
                case PanelActionCode.PanelPermanentOccupied:
                case PanelActionCode.PanelPermanentVacant:
                case PanelActionCode.PanelAutomaticOccupancy:
                case PanelActionCode.PanelAutomaticMasterOccupancy:
                case PanelActionCode.PanelAutomaticSlaveOccupancy:
                case PanelActionCode.PanelForceMasterToOccupy:
                case PanelActionCode.PanelForceSlaveToOccupy:
                    return 0;

                //led control (documented)
                case PanelActionCode.PanelControlLedRedFlashing:
                case PanelActionCode.PanelControlLedGreenFlashing:
                    return 0;

                //System related
                case PanelActionCode.PanelEndSystemMode:
                    return 0;

                //event logging
                case PanelActionCode.PanelSetCentralCommandReportRate:
                case PanelActionCode.PanelSetClosedEventReportingEnable:
                case PanelActionCode.PanelSetOpenEventReportingEnable:
                case PanelActionCode.PanelSetCentralCommandReportingEnable:
                case PanelActionCode.PanelSendLastReportingPacket:
                case PanelActionCode.PanelSendHistoryStart:
                case PanelActionCode.PanelSendHistoryEnd:
                    return 0;

                //reset device (docuemnted)
                case PanelActionCode.PanelDoSoftReset:
                case PanelActionCode.PanelDoHardReset:
                case PanelActionCode.PanelDoClear: return 0;
                //starts a delay action which will auto-end after a specified time in tenth of seconds
                case PanelActionCode.PanelStartDelay:
                    return ushort.MaxValue;
                //starts a wait action (either the program halts execution, or the separate action thread is stopped 
                case PanelActionCode.PanelStartWait:
                case PanelActionCode.PanelStartActionThreadWait:
                    return ushort.MaxValue;
                //starts a switched action
                //ends a switched action (either does nothing and sits for the maximum period, or ends the action thread
                case PanelActionCode.PanelStartSwitchedAction:
                case PanelActionCode.PanelEndSwitchedActionWait:
                case PanelActionCode.PanelEndSwitchedActionEndActionThread:
                    return 0;

                default: return 0;
            }
        }

        /// <summary>
        /// Yields the same value as GetDefaultParam1Value for every code: 0xFFFF for the delay and
        /// the two wait codes, and 0 otherwise.
        /// </summary>
        private ushort GetDefaultParam2Value(PanelActionCode code)
        {
            switch (code)
            {
                //end schedule
                case PanelActionCode.PanelEndProgram:
                case PanelActionCode.PanelEndPermanentProgram:
                case PanelActionCode.PanelEndProgramNoDelay:
                //breach operation
                case PanelActionCode.PanelBreachOpenDelayReportDurationCcrOnlyOutputOnAndRtn:
                case PanelActionCode.PanelBreachOpenAlarmReportDurationOnlyOutputOnAndRtn:
                case PanelActionCode.PanelBreachClosedDelayAlarmReportOnlyOutputOnAndRtn:
                case PanelActionCode.PanelBreachOpenDelayReportOnlyCcrOutputOnAndRtn:
                case PanelActionCode.PanelBreachOpenDelayAndAlarmOnlyOutputOnAndRtn:
                    return 0;

                //operate out
                case PanelActionCode.PanelToggleOutput1Options:
                case PanelActionCode.PanelToggleOutput2Options:
                case PanelActionCode.PanelToggleOutput3Options:
                case PanelActionCode.PanelToggleOutput4Options:
                case PanelActionCode.PanelToggleOutput5Options:
                case PanelActionCode.PanelToggleOutput6Options:
                case PanelActionCode.PanelToggleOutput7Options:
                case PanelActionCode.PanelToggleOutput8Options:
                case PanelActionCode.PanelToggleOutput9Options:
                    return 0;

                //room occupied
                case PanelActionCode.PanelTemporaryOccupied:
                case PanelActionCode.PanelTemporaryVacantUntil:
                case PanelActionCode.PanelPermanentOccupied:
                case PanelActionCode.PanelPermanentVacant:
                case PanelActionCode.PanelAutomaticOccupancy:
                case PanelActionCode.PanelAutomaticMasterOccupancy:
                case PanelActionCode.PanelAutomaticSlaveOccupancy:
                case PanelActionCode.PanelForceMasterToOccupy:
                case PanelActionCode.PanelForceSlaveToOccupy:
                    return 0;

                //led control
                case PanelActionCode.PanelControlLedRedFlashing:
                case PanelActionCode.PanelControlLedGreenFlashing:
                    return 0;

                //System related
                case PanelActionCode.PanelEndSystemMode:
                    return 0;

                //event logging
                case PanelActionCode.PanelSetCentralCommandReportRate:
                case PanelActionCode.PanelSetClosedEventReportingEnable:
                case PanelActionCode.PanelSetOpenEventReportingEnable:
                case PanelActionCode.PanelSetCentralCommandReportingEnable:
                case PanelActionCode.PanelSendLastReportingPacket:
                case PanelActionCode.PanelSendHistoryStart:
                case PanelActionCode.PanelSendHistoryEnd:
                    return 0;

                //reset device
                case PanelActionCode.PanelDoSoftReset:
                case PanelActionCode.PanelDoHardReset:
                case PanelActionCode.PanelDoClear:
                    return 0;

                //starts a delay action
                case PanelActionCode.PanelStartDelay:
                //starts a wait action (either the program halts execution, or the separate action thread is stopped 
                case PanelActionCode.PanelStartWait:
                case PanelActionCode.PanelStartActionThreadWait:
                    return ushort.MaxValue;

                //starts a switched action
                //ends a switched action (either does nothing and sits for the maximum period, or ends the action thread
                case PanelActionCode.PanelStartSwitchedAction:
                case PanelActionCode.PanelEndSwitchedActionWait:
                case PanelActionCode.PanelEndSwitchedActionEndActionThread:
                    return 0;

                default: return 0;
            }
        }

        /// <summary>
        /// Fills TableRawByte from offset 0 in the collection's sorted order. It then recomputes
        /// the sector bookkeeping that GetTablePackets relies on. Bytes that are not written stay
        /// 0xFF from the constructor.
        /// </summary>
        public override void PopulateDataArray(Guid tenantId, Customer customer, TimeZoneInfo siteTimeZone, PRSDActionTableCollection data)
        {
            // Row order fixes each record's byte position, so a change to AsOrdered moves records
            // within the table.
            var ordered = data.AsOrdered().ToArray();

            // The stream wraps the existing array, so writes land directly in TableRawByte, and
            // the stream cannot grow beyond the array's 32768 bytes.
            using (MemoryStream contentStream = new MemoryStream(TableRawByte))
            {
                ByteWriter.WriteTo(contentStream, true, (writer) =>
                {
                    writer.MoveToPos(0);
                    // Each record is 10 bytes: type, target, Param1 (2 bytes), Param2 (2 bytes),
                    // flags, condition, condition target and linked index.
                    writer.PartitionBy(ordered, 10, (item, index) =>
                    {
                        writer.WriteByte((byte)item.ActionType, "Action Type");
                        // A missing target is written as 0xFF, the same value as unused space; the
                        // same goes for condition target and linked index below.
                        writer.WriteByte(item.Target.HasValue ? (byte)item.Target.Value : byte.MaxValue, "Action Target");
                        // A null Param1 gets the default from GetDefaultParam1Value;
                        // CalculateParam rewrites delay and wait values so neither byte is zero.
                        writer.WriteShort(CalculateParam(item.ActionType, item.Param1, GetDefaultParam1Value(item.ActionType)), "Action Param 1");
                        writer.WriteShort(CalculateParam(item.ActionType, item.Param2, GetDefaultParam2Value(item.ActionType)), "Action Param 2");

                        //bit0 - start report, bit1 - finish report, bit3 - action only
                        writer.WriteByte(CalculateActionFlags(item), "Action Flags");

                        //condition type
                        writer.WriteByte((byte)item.Condition, "Action Condition");

                        //condition param
                        writer.WriteByte(item.ConditionTarget.HasValue ? (byte)item.ConditionTarget.Value : byte.MaxValue, "Action Condition Target");
                        writer.WriteByte(item.LinkedActionIndex.HasValue ? (byte)item.LinkedActionIndex.Value : byte.MaxValue, "Action Linked Index");
                    }, 0, "Action");

                }, $"PRS_ActionConfigTable_{PanelId}");

                // For each sector, the word count comes from the last byte that is not 0xFF at
                // position j, as j / 2 + 1. For example, 5 records end at byte 49, giving 25
                // words. The return value is the number of sectors holding data.
                NumOfValidSectorsInBank = (byte)(CountValidWordsInSector(TableRawByte, NumOfValidWordsInSector));
                // Any empty sector before the last data sector gets a count of 1 word (two 0xFF
                // bytes) and is added to the total. For example, if sectors 0 and 2 hold data,
                // sector 1 becomes 1 word and the total goes from 2 to 3.
                NumOfValidSectorsInBank = (byte)(MakeBridgeBetweenSectors(TableRawByte, NumOfValidWordsInSector, NumOfValidSectorsInBank));
                // Only the single bank 423 is used, so the last bank is StartBank and the last
                // sector is the sector count minus 1, or 0 when the table is empty.
                LastBankNumber = (ushort)StartBank;
                LastSectorNumberOfTheLastBank = 00;
                if (NumOfValidSectorsInBank != 0)
                    LastSectorNumberOfTheLastBank = (byte)(NumOfValidSectorsInBank - 1);
            }
        }

        /// <summary>
        /// Null uses the supplied default unchanged. For delay and wait codes, each byte of the
        /// value that is 0 is replaced by 255. For example, 261 (0x0105) stays 0x0105, 256 (0x0100)
        /// becomes 0x01FF, and 5 becomes 0xFF05. Other codes pass through as given.
        /// </summary>
        private int CalculateParam(PanelActionCode code, int? param, int defaultValue)
        {
            if (param == null)
                return defaultValue;

            switch (code)
            {
                case PanelActionCode.PanelStartDelay:
                case PanelActionCode.PanelStartWait:
                case PanelActionCode.PanelStartActionThreadWait:
                    int high = param.Value >> 8;
                    int low = (param.Value - (high << 8));
                    low = low == 0 ? 255 : low;
                    high = high == 0 ? 255 : high;
                    return (high << 8) | low;

                default: return param.Value;
            }
        }

        /// <summary>
        /// Adds 1 for the start report, 2 for the finish report and 8 for action only; all three
        /// give 11. Value 4 is never set here.
        /// </summary>
        private byte CalculateActionFlags(PRSActionTable item)
        {
            //bit0 - start report, bit1 - finish report, bit3 - action only
            byte toReturn = 0;
            if (item.ActionStartReport)
                toReturn += 1;
            if (item.ActionFinishReport)
                toReturn += 2;
            if (item.ActionOnly)
                toReturn += 8;

            return toReturn;
        }
    }
}
