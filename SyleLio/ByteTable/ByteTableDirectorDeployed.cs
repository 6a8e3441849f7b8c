/*
 * Sends byte table updates to one connected Gen1 panel, with one overload each for master
 * controller, door panel and elevator panel tables. Each overload asks GatherTableDataForPanel
 * which tables have data to send, passing forceUpdate through. When nothing comes back, it cancels
 * the update context with an already-updated notice. Otherwise it walks tablesToUpdate in the
 * caller's order, builds one update command per table from the gathered packets and sends it over
 * the panel session, logging failures and reporting them through the realtime notification
 * reporter and HandleRefusedCommand. It then records the new versions in the session's
 * TableVersions, marks the context complete and sends a HeresYourNewTableVersionCommand listing
 * them.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using ProtectorNet.ByteTools;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.ByteTable;

/// <summary>
/// Class implementing IByteTableDirector. A director can be thought of as a conductor
/// organizing and scheduling the updates, and while it does put byte tables into an
/// instance of ByteTableData, the director's main role is in assembling the update.
///
/// This class is wholly reliant upon its IPanelDataManager to provide it the building blocks
/// for bytetable updates, be it the tables or other metadata.
/// </summary>
public partial class ByteTableDirectorDeployed : IByteTableDirector
{

    /// <summary>
    /// Master controller overload. Any failure to build or send a command cancels the whole context
    /// and returns at once, so later tables are not sent and no version announcement follows. A
    /// table with no gathered data gets no command but does not stop the loop. tablesToUpdate is
    /// enumerated twice, once to send and once to record versions, and both passes see the same
    /// ordering.
    /// </summary>
    private async Task SendUpdateRequestToPanel(IPanelUpdateContext context, IGen1PanelSession panel, IOrderedEnumerable<PRSMasterTables> tablesToUpdate, bool forceUpdate = false)
    {
        // Only tables returned by the gatherer get a command, so the keys of this dictionary
        // decide both what is sent and which versions are announced at the end.
        Dictionary<PRSMasterTables, ByteTableData> data = await GatherTableDataForPanel(panel, tablesToUpdate, forceUpdate);
        // An empty result is reported as the panel already being up to date. The context is
        // cancelled rather than completed, so no version command goes out.
        if (data.Count == 0)
        {
            // The MAC address is upper-cased only for this notice; the failure notices further
            // down pass it as the session holds it.
            await _realtimeNotificationReporter.TableUpdateStatus(panel.TenantId, panel.CustomerId, panel.PartitionId, panel.MacAddress.ToUpper(), Lang.ByteTables.TableUpdateProcess_PanelAlreadyUpdated, false, true);
            await context.Cancel();
            return;
        }

        // The customer is loaded once and handed to every command built in the loop below.
        Customer customer = await _panelDataManager.FindCustomer(panel.TenantId, panel.CustomerId);

        // With the count check above passed, the first gathered entry supplies this value; the
        // time-based fallback covers only a null entry.
        uint version = data.Values.FirstOrDefault()?.Verison ?? GenerateVersionNumber(_timeProvider.Now());

        // Tables are walked in the caller's order, so their commands reach the panel in that
        // sequence.
        foreach (PRSMasterTables table in tablesToUpdate)
        {
            // Reset on every pass. commandCreated starts true, and each case clears it when its
            // table is missing from the gathered data, which skips the send below.
            IUpdateCommand? command = null;
            bool commandCreated = true;

            try
            {
                // Each table maps to its own update command type. Every case checks the data
                // dictionary first because tablesToUpdate may name tables the gatherer left out.
                switch (table)
                {
                    case PRSMasterTables.Action_CFG_Table:
                        if (data.ContainsKey(PRSMasterTables.Action_CFG_Table))
                            command = new UpdatePanelActionCfgTableCommand(customer, panel, data[table].Packets);
                        else
                            commandCreated = false;
                        break;

                    case PRSMasterTables.Panel_CFG_Table:
                        if (data.ContainsKey(PRSMasterTables.Panel_CFG_Table))
                            command = new UpdatePanelConfigTableCommand(customer, panel, data[table].Packets);
                        else
                            commandCreated = false;
                        break;

                    case PRSMasterTables.Device_HG_Table:
                        if (data.ContainsKey(PRSMasterTables.Device_HG_Table))
                            command = new UpdateElevatorDeviceHGTableCommand(customer, panel, data[table].Packets);
                        else
                            commandCreated = false;
                        break;

                    case PRSMasterTables.Door_HTZ_Table:
                        if (data.ContainsKey(PRSMasterTables.Door_HTZ_Table))
                            command = new UpdateDoorHtzTableCommand(customer, panel, data[table].Packets);
                        else
                            commandCreated = false;
                        break;

                    case PRSMasterTables.Door_TZ_Table:
                        if (data.ContainsKey(PRSMasterTables.Door_TZ_Table))
                            command = new UpdateDoorTzTableCommand(customer, panel, data[table].Packets);
                        else
                            commandCreated = false;
                        break;

                    case PRSMasterTables.Door_OTZ_Table:
                        if (data.ContainsKey(PRSMasterTables.Door_OTZ_Table))
                            command = new UpdateDoorOTRTzTableCommand(customer, panel, data[table].Packets);
                        else
                            commandCreated = false;
                        break;

                    case PRSMasterTables.Floor_HTZ_Table:
                        if (data.ContainsKey(PRSMasterTables.Floor_HTZ_Table))
                            command = new UpdateElevatorFloorHTZTableCommand(customer, panel, data[table].Packets);
                        else
                            commandCreated = false;
                        break;

                    case PRSMasterTables.Elevator_OTZ_Table:
                        if (data.ContainsKey(PRSMasterTables.Elevator_OTZ_Table))
                            command = new UpdateElevatorOTZTableCommand(customer, panel, data[table].Packets);
                        else
                            commandCreated = false;
                        break;

                    case PRSMasterTables.Floor_TZ_Table:
                        if (data.ContainsKey(PRSMasterTables.Floor_TZ_Table))
                            command = new UpdateElevatorFloorTZTableCommand(customer, panel, data[table].Packets);
                        else
                            commandCreated = false;
                        break;

                    case PRSMasterTables.Input_TZ_Table:
                        if (data.ContainsKey(PRSMasterTables.Input_TZ_Table))
                            command = new UpdateIOInputTZTableCommand(customer, panel, data[table].Packets);
                        else
                            commandCreated = false;
                        break;

                    case PRSMasterTables.Output_TZ_Table:
                        if (data.ContainsKey(PRSMasterTables.Output_TZ_Table))
                            command = new UpdateIOOutputTZTableCommand(customer, panel, data[table].Packets);
                        else
                            commandCreated = false;
                        break;

                    case PRSMasterTables.User_HTZ_Table:
                        if (data.ContainsKey(PRSMasterTables.User_HTZ_Table))
                            command = new UpdateUserHtzTableCommand(customer, panel, data[table].Packets);
                        else
                            commandCreated = false;
                        break;

                    case PRSMasterTables.User_TZ_Table:
                        if (data.ContainsKey(PRSMasterTables.User_TZ_Table))
                            command = new UpdateUserTzTableCommand(customer, panel, data[table].Packets);
                        else
                            commandCreated = false;
                        break;

                    case PRSMasterTables.User_HG_Table:
                        if (data.ContainsKey(PRSMasterTables.User_HG_Table))
                            command = new UpdateUserHgTableCommand(customer, panel, data[table].Packets);
                        else
                            commandCreated = false;
                        break;

                    case PRSMasterTables.User_Table:
                        if (data.ContainsKey(PRSMasterTables.User_Table))
                            command = new UpdateDoorUserTableCommand(customer, panel, data[table].Packets);
                        else
                            commandCreated = false;
                        break;

                    case PRSMasterTables.User_Floor_Table:
                        if (data.ContainsKey(PRSMasterTables.User_Floor_Table))
                            command = new UpdateElevatorUserFloorTableCommand(customer, panel, data[table].Packets);
                        else
                            commandCreated = false;
                        break;

                    case PRSMasterTables.Device_CFG_Bundle_Table:
                        // Equipment configuration is left out entirely when the context reports
                        // that the firmware is not up to date. continue skips both the send and
                        // the reset, and the loop moves to the next table.
                        if (!context.FirmwareUpToDate)
                        {
                            data.Remove(table);
                            continue;
                        }

                        if (data.ContainsKey(PRSMasterTables.Device_CFG_Bundle_Table))
                            command = new UpdateIODeviceConfigBundleTableCommand(customer, panel, data[table].Packets);
                        else
                            commandCreated = false;

                        break;

                    case PRSMasterTables.Input_HTZ_Table:
                        if (data.ContainsKey(PRSMasterTables.Input_HTZ_Table))
                            command = new UpdateIOInputHTZTableCommand(customer, panel, data[table].Packets);
                        else
                            commandCreated = false;
                        break;

                    case PRSMasterTables.Output_HTZ_Table:
                        if (data.ContainsKey(PRSMasterTables.Output_HTZ_Table))
                            command = new UpdateIOOutputHTZTableCommand(customer, panel, data[table].Packets);
                        else
                            commandCreated = false;
                        break;

                    case PRSMasterTables.Card_Mapping_Table:

                        // Card mapping uses the same firmware gate. The version pass below only
                        // looks at the data dictionary, so a skipped card map table is removed from
                        // it and its version is not recorded.
                        if (!context.FirmwareUpToDate)
                        {
                            data.Remove(table);
                            continue;
                        }

                        if (data.ContainsKey(PRSMasterTables.Card_Mapping_Table))
                            command = new UpdateCardMappingTableCommand(customer, panel, data[table].Packets);
                        else
                            commandCreated = false;
                        break;

                    // Tables without a case here are never sent.
                    default:
                        commandCreated = false;
                        break;
                }
            }
            catch (Exception ex)
            {
                // command is still null if its constructor threw, so the log falls back to the
                // table name. A type name is cut to its last dotted segment, so a command type
                // such as A.B.C is logged as C.
                _log.LogError(ex, "Error Creating Command of Type {0}", command?.GetType().ToString().Split('.').Last() ?? table.ToString());
                await _realtimeNotificationReporter.TableUpdateStatus(panel.TenantId, panel.CustomerId, panel.PartitionId, panel.MacAddress, string.Format(Lang.ByteTables.TableUpdateProcess_Comm_TableCommandCreateFailed, table, ex.Message));
                // The refusal is recorded with UnknownError, then the context is cancelled and the
                // method returns, so no further tables are sent and no versions are recorded.
                await HandleRefusedCommand(panel, command, CommandDeniedReason.UnknownError);
                await context.Cancel();
                return;
            }

            try
            {
                // A false commandCreated means the case found no data for this table, so nothing
                // is sent for it.
                if (commandCreated) await panel.Send(command);
            }
            catch (Exception ex)
            {
                // command may be null here, so the type name is logged only when a command exists;
                // the failure notice always names the table.
                if (command != null)
                {
                    _log.LogError(ex, "Error Sending Command of Type {0}", command.GetType().ToString().Split('.').Last());
                }
                await _realtimeNotificationReporter.TableUpdateStatus(panel.TenantId, panel.CustomerId, panel.PartitionId, panel.MacAddress, string.Format(Lang.ByteTables.TableUpdateProcess_Comm_TableSendFailed, table, ex.Message));
                await HandleRefusedCommand(panel, command, CommandDeniedReason.UnknownError);
                // A send failure ends the whole update in the same way as a build failure.
                await context.Cancel();
                return;
            }

            command = null;
        }

        // Tell the panel our new table versions
        Dictionary<PRSTargetTable, uint>? affectedTables = new Dictionary<PRSTargetTable, uint>();
        // Second pass over the same ordering. Each gathered table's version is written into the
        // session's TableVersions slot indexed by the enum's integer value, and it is added under
        // its target-table key for the announcement.
        foreach (PRSMasterTables table in tablesToUpdate)
        {
            ByteTableData? tableData;
            if (data.TryGetValue(table, out tableData))
            {
                panel.TableVersions[(int)table] = tableData.Verison;
                affectedTables[table.ToTargetTable()] = tableData.Verison;
            }
            tableData = null;
        }

        // The context is marked complete before the version command is sent, so if that send
        // throws, the exception leaves this method with the context already complete.
        await context.SetComplete();
        await panel.Send(new HeresYourNewTableVersionCommand<PRSTargetTable>(panel, affectedTables));

        // Logs each announced pair as key: value, joined with commas.
        _log.LogDebug("Panel {MacAddress} tables updated to: {affectedTables}", panel.MacAddress, string.Join(", ", affectedTables.Select(e => $"{e.Key}: {e.Value}")));
    }

    /// <summary>
    /// Door panel overload. Failures here do not cancel the context: a failed table is reported and
    /// the loop carries on, and the update still ends with completion and a version announcement.
    /// Tables missing from the gathered data are logged and skipped before any command is built.
    /// </summary>
    private async Task SendUpdateRequestToPanel(IPanelUpdateContext context, IGen1PanelSession panel, IOrderedEnumerable<DoorPanelTables> tablesToUpdate, bool forceUpdate = false)
    {
        Dictionary<DoorPanelTables, ByteTableData> data = await GatherTableDataForPanel(panel, tablesToUpdate, forceUpdate);
        if (data.Count == 0)
        {
            await _realtimeNotificationReporter.TableUpdateStatus(panel.TenantId, panel.CustomerId, panel.PartitionId, panel.MacAddress.ToUpper(), Lang.ByteTables.TableUpdateProcess_PanelAlreadyUpdated, false, true);
            await context.Cancel();
            return;
        }

        Customer customer = await _panelDataManager.FindCustomer(panel.TenantId, panel.CustomerId);

        // This value is used only for older-format panels below, where every target table is
        // announced with it. Example: if the entry the dictionary enumerates first has version 42,
        // an old-format panel is told that all of its tables are at 42.
        uint version = data.Values.FirstOrDefault()?.Verison ?? GenerateVersionNumber(_timeProvider.Now());

        foreach (DoorPanelTables table in tablesToUpdate)
        {
            IUpdateCommand? command = null;
            bool commandCreated = true;
            // The presence check comes first, so the cases below can index data[table] directly.
            if (!data.ContainsKey(table)) // all skip
            {
                _log.LogDebug("Panel {MacAddress} skipping {table}, no data returned.", panel.MacAddress, table);
                continue;
            }

            try
            {
                switch (table)
                {
                    case DoorPanelTables.UserHolidayGroupTable:
                        command = new UpdateUserHgTableCommand(customer, panel, data[table].Packets);
                        break;

                    case DoorPanelTables.IOConfigTable:
                        // The I/O configuration command is built only when the context reports
                        // up-to-date firmware; the door configuration and card map cases below use
                        // the same gate.
                        if (context.FirmwareUpToDate) command = new UpdateIOConfigTableCommand(customer, panel, data[table].Packets);
                        break;

                    case DoorPanelTables.ReaderConfigTable:
                        command = new UpdateReaderConfigTableCommand(customer, panel, data[table].Packets);
                        break;

                    case DoorPanelTables.UserTimeZoneTable:
                        command = new UpdateUserTzTableCommand(customer, panel, data[table].Packets);
                        break;

                    case DoorPanelTables.DoorHolidayGroupTable:
                        command = new UpdateDoorHgTableCommand(customer, panel, data[table].Packets);
                        break;

                    case DoorPanelTables.UserHolidayTimeZoneTable:
                        command = new UpdateUserHtzTableCommand(customer, panel, data[table].Packets);
                        break;

                    case DoorPanelTables.DoorConfigTable:
                        if (context.FirmwareUpToDate) command = new UpdateDoorConfigTableCommand(customer, panel, data[table].Packets);
                        break;

                    case DoorPanelTables.DoorTimeZoneTable:
                        command = new UpdateDoorTzTableCommand(customer, panel, data[table].Packets);
                        break;

                    case DoorPanelTables.DoorHolidayTimeZoneTable:
                        command = new UpdateDoorHtzTableCommand(customer, panel, data[table].Packets);
                        break;

                    case DoorPanelTables.UserTable:
                        command = new UpdateDoorUserTableCommand(customer, panel, data[DoorPanelTables.UserTable].Packets);
                        break;

                    case DoorPanelTables.UserNameTable:
                        commandCreated = true;
                        break;

                    case DoorPanelTables.PanelConfigTable:
                        command = new UpdatePanelConfigTableCommand(customer, panel, data[table].Packets);
                        // A panel with no key of its own is sent the one the formatter made (its first sector,
                        // past the 4-byte header: the AES flag at 35, the key at 64); the session keeps it until
                        // HandleUpdateFlashPanelCfgTable_Ack stores it for the panel.
                        var config = data[table].Packets[0].PacketData;
                        if (panel.EncryptionKey.Length == 0 && config[4 + 35] == (byte)AESMode.Enabled256Bit)
                            panel.NewKey = System.Text.Encoding.Latin1.GetString(config, 4 + 64, 32);
                        break;

                    case DoorPanelTables.DoorOTZTable:
                        command = new UpdateDoorOTRTzTableCommand(customer, panel, data[table].Packets);
                        break;

                    case DoorPanelTables.CardMappingTable:
                        if (context.FirmwareUpToDate) command = new UpdateCardMappingTableCommand(customer, panel, data[table].Packets);
                        break;

                    // A table without a case clears commandCreated. The send step below then
                    // passes it to HandleRefusedCommand with UnknownError instead of sending it.
                    default:
                        commandCreated = false;
                        break;
                }
            }
            catch (Exception ex)
            {
                // command is null whenever a constructor threw, so the second message names the
                // table instead of a command type.
                if (command != null) _log.LogError(ex, "Error Creating Command of Type {0}.", command.GetType().ToString().Split('.').Last());
                else _log.LogError(ex, "Error Creating Command for {0}, Command returned null.", table);
                await _realtimeNotificationReporter.TableUpdateStatus(panel.TenantId, panel.CustomerId, panel.PartitionId, panel.MacAddress, string.Format(Lang.ByteTables.TableUpdateProcess_Comm_TableCommandCreateFailed, table, ex.Message));
                // Unlike the master overload, this catch neither cancels nor returns, so execution
                // continues into the send step for the same table.
                await HandleRefusedCommand(panel, command, CommandDeniedReason.UnknownError);
            }

            try
            {
                // Tables that had no matching case are recorded as refused rather than being
                // skipped silently.
                if (commandCreated)
                {
                    if (command != null) await panel.Send(command);
                }
                else
                {
                    await HandleRefusedCommand(panel, command, CommandDeniedReason.UnknownError);
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error Sending Command of Type {0}", command.GetType().ToString().Split('.').Last());
                await _realtimeNotificationReporter.TableUpdateStatus(panel.TenantId, panel.CustomerId, panel.PartitionId, panel.MacAddress, string.Format(Lang.ByteTables.TableUpdateProcess_Comm_TableSendFailed, table, ex.Message));
                await HandleRefusedCommand(panel, command, CommandDeniedReason.UnknownError);
                // After a send failure the loop moves on to the next table rather than ending the
                // update.
                continue;
            }
            command = null;
        }

        // Tell the panel our new table versions
        Dictionary<POETargetTable, uint> affectedTables = new Dictionary<POETargetTable, uint>();
        // New-format panels get one version per gathered table, written into TableVersions as in
        // the other overloads. Older panels get every target table set to the single version
        // chosen above, and their TableVersions array is left as it was.
        if (panel.IsNewFormat)
        {
            foreach (DoorPanelTables table in tablesToUpdate)
            {
                ByteTableData? tableData;
                if (data.TryGetValue(table, out tableData))
                {
                    panel.TableVersions[(int)table] = tableData.Verison;
                    affectedTables[table.ToTargetTable()] = tableData.Verison;
                }
                tableData = null;
            }

        }
        else
        {
            // Enum.GetValues lists every defined target table, so tables that were not part of
            // this update are also announced at the shared version.
            foreach (POETargetTable tbl in Enum.GetValues<POETargetTable>())
            {
                affectedTables[tbl] = version;
            }
        }

        // Completion comes before the announcement, as in the master overload.
        await context.SetComplete();
        await panel.Send(new HeresYourNewTableVersionCommand<POETargetTable>(panel, affectedTables));
        _log.LogDebug("Panel {MacAddress} tables updated to: {affectedTables}", panel.MacAddress, string.Join(", ", affectedTables.Select(e => $"{e.Key}: {e.Value}")));
    }

    /// <summary>
    /// Elevator panel overload. It follows the door overload's flow without firmware gates. A
    /// command is sent only when one was actually built, and any table that ends up without a
    /// command is passed to HandleRefusedCommand. Versions are always recorded per gathered table,
    /// whatever the panel format.
    /// </summary>
    private async Task SendUpdateRequestToPanel(IPanelUpdateContext context, IGen1PanelSession panel, IOrderedEnumerable<ElevatorPanelTables> tablesToUpdate, bool forceUpdate = false)
    {
        Dictionary<ElevatorPanelTables, ByteTableData> data = await GatherTableDataForPanel(panel, tablesToUpdate, forceUpdate);
        if (data.Count == 0)
        {
            await _realtimeNotificationReporter.TableUpdateStatus(panel.TenantId, panel.CustomerId, panel.PartitionId, panel.MacAddress.ToUpper(), Lang.ByteTables.TableUpdateProcess_PanelAlreadyUpdated, false, true);
            await context.Cancel();
            return;
        }

        Customer customer = await _panelDataManager.FindCustomer(panel.TenantId, panel.CustomerId);

        // With at least one entry gathered, this takes the version of whichever entry the
        // dictionary enumerates first.
        uint version = data.Values.FirstOrDefault()?.Verison ?? GenerateVersionNumber(_timeProvider.Now());

        foreach (ElevatorPanelTables table in tablesToUpdate)
        {
            IUpdateCommand? command = null;
            bool commandCreated = true;
            // Tables without gathered data are skipped here without a log line.
            if (!data.ContainsKey(table)) // all skip
            {
                continue;
            }

            try
            {
                switch (table)
                {

                    case ElevatorPanelTables.UserHolidayGroupTable:
                        command = new UpdateUserHgTableCommand(customer, panel, data[table].Packets);
                        break;

                    case ElevatorPanelTables.DeviceConfigTable:
                        command = new UpdateElevatorDeviceConfigBundleTableCommand(customer, panel, data[table].Packets);
                        break;

                    case ElevatorPanelTables.FloorHolidayGroupTable:
                        command = new UpdateElevatorDeviceHGTableCommand(customer, panel, data[table].Packets);
                        break;

                    case ElevatorPanelTables.UserTimeZoneTable:
                        command = new UpdateUserTzTableCommand(customer, panel, data[table].Packets);
                        break;

                    case ElevatorPanelTables.UserHolidayTimeZoneTable:
                        command = new UpdateUserHtzTableCommand(customer, panel, data[table].Packets);
                        break;

                    case ElevatorPanelTables.FloorHolidayTimeZoneTable:
                        command = new UpdateElevatorFloorHTZTableCommand(customer, panel, data[table].Packets);
                        break;

                    case ElevatorPanelTables.FloorTimeZoneTable:
                        command = new UpdateElevatorFloorTZTableCommand(customer, panel, data[table].Packets);
                        break;

                    case ElevatorPanelTables.FloorOTZTable:
                        command = new UpdateElevatorOTZTableCommand(customer, panel, data[table].Packets);
                        break;

                    case ElevatorPanelTables.PanelConfigTable:
                        command = new UpdatePanelConfigTableCommand(customer, panel, data[table].Packets);
                        break;

                    case ElevatorPanelTables.UserTable:
                        command = new UpdateElevatorUserTableCommand(customer, panel, data[table].Packets);
                        break;

                    case ElevatorPanelTables.UserFloorTable:
                        command = new UpdateElevatorUserFloorTableCommand(customer, panel, data[table].Packets);
                        break;

                    default:
                        commandCreated = false;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Builds a readable name for the log: the short type name of the command when one
                // exists, otherwise a text naming the table.
                string commandType = command != null ? command.GetType().ToString().Split('.').Last() : "Unknown command for " + table.ToString();
                _log.LogError(ex, "Error Creating Command of Type {0}", commandType);
                await _realtimeNotificationReporter.TableUpdateStatus(panel.TenantId, panel.CustomerId, panel.PartitionId, panel.MacAddress, string.Format(Lang.ByteTables.TableUpdateProcess_Comm_TableCommandCreateFailed, table, ex.Message));
                // The loop is not ended here; the send step below sees a null command and records
                // the table as refused a second time.
                await HandleRefusedCommand(panel, command, CommandDeniedReason.UnknownError);
            }

            try
            {
                // Both checks are needed. A constructor that threw leaves command null while
                // commandCreated is still true, and this guard sends that table to
                // HandleRefusedCommand instead of passing null to Send.
                if (commandCreated && command != null)
                {
                    await panel.Send(command);
                }
                else
                {
                    await HandleRefusedCommand(panel, command, CommandDeniedReason.UnknownError);
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error Sending Command of Type {0}", command.GetType().ToString().Split('.').Last());
                await _realtimeNotificationReporter.TableUpdateStatus(panel.TenantId, panel.CustomerId, panel.PartitionId, panel.MacAddress, string.Format(Lang.ByteTables.TableUpdateProcess_Comm_TableSendFailed, table, ex.Message));
                await HandleRefusedCommand(panel, command, CommandDeniedReason.UnknownError);
                // A send failure is reported and the loop moves on, so the remaining tables are
                // still sent and the announcement still follows.
                continue;
            }
            command = null;
        }

        // Tell the panel our new table versions
        Dictionary<POEElevTargetTable, uint>? affectedTables = new Dictionary<POEElevTargetTable, uint>();
        // Records each gathered table's version in the session's TableVersions slot, indexed by
        // the enum's integer value, and under its elevator target-table key for the announcement.
        foreach (ElevatorPanelTables table in tablesToUpdate)
        {
            ByteTableData? tableData;
            if (data.TryGetValue(table, out tableData))
            {
                panel.TableVersions[(int)table] = tableData.Verison;
                affectedTables[table.ToTargetTable()] = tableData.Verison;
            }
            tableData = null;
        }

        // The context is marked complete before the version command is sent, so an exception from
        // that final send leaves the method after completion.
        await context.SetComplete();
        await panel.Send(new HeresYourNewTableVersionCommand<POEElevTargetTable>(panel, affectedTables));
    }
}
