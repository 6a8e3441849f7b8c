/*
 * The IO panel overload of SendUpdateRequestToPanel, in the form of the elevator overload: the
 * stored IO tables the panel lacks go out one command each (device config bundle, device holiday
 * groups, panel config, input and output time zones and holiday time zones), then their versions
 * are recorded and announced with HeresYourNewTableVersionCommand (IO tables are numbered as the
 * elevator panel's targets).
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.ByteTable
{
    public partial class ByteTableDirectorDeployed : IByteTableDirector
    {
        /// <summary>
        /// Iterates tablesToUpdate in its given order and passes forceUpdate through to
        /// GatherTableDataForPanel, so that flag decides which tables count as needing an update.
        /// </summary>
        private async Task SendUpdateRequestToPanel(IPanelUpdateContext context, IGen1PanelSession panel, IOrderedEnumerable<IOPanelTables> tablesToUpdate, bool forceUpdate = false)
        {
            // The dictionary holds an entry only for each table that needs sending, and a table
            // missing from it is skipped both when sending and when recording versions.
            Dictionary<IOPanelTables, ByteTableData> data = await GatherTableDataForPanel(panel, tablesToUpdate, forceUpdate);
            if (data.Count == 0)
            {
                // When nothing needs sending, the panel is reported as already up to date and the
                // context is cancelled, so no version announcement is sent.
                await _realtimeNotificationReporter.TableUpdateStatus(panel.TenantId, panel.CustomerId, panel.PartitionId, panel.MacAddress.ToUpper(), Lang.ByteTables.TableUpdateProcess_PanelAlreadyUpdated, false, true);
                await context.Cancel();
                return;
            }

            // The customer is looked up once and shared by every command built in the loop.
            Customer customer = await _panelDataManager.FindCustomer(panel.TenantId, panel.CustomerId);

            foreach (IOPanelTables table in tablesToUpdate)
            {
                if (!data.ContainsKey(table)) continue;

                // Reset on each pass so a table whose command cannot be built never reuses the
                // previous table's command.
                IUpdateCommand command = null;
                try
                {
                    // A table with no matching case yields null, which the send step below handles
                    // as a refusal with UnknownError.
                    command = table switch
                    {
                        IOPanelTables.DeviceConfigTable => new UpdateIODeviceConfigBundleTableCommand(customer, panel, data[table].Packets),
                        IOPanelTables.DeviceHolidayGroupTable => new UpdateIOHolidayGroupTableCommand(customer, panel, data[table].Packets),
                        IOPanelTables.PanelConfigTable => new UpdatePanelConfigTableCommand(customer, panel, data[table].Packets),
                        IOPanelTables.InputTZTable => new UpdateIOInputTZTableCommand(customer, panel, data[table].Packets),
                        IOPanelTables.InputHTZTable => new UpdateIOInputHTZTableCommand(customer, panel, data[table].Packets),
                        IOPanelTables.OutputTZTable => new UpdateIOOutputTZTableCommand(customer, panel, data[table].Packets),
                        IOPanelTables.OutputHTZTable => new UpdateIOOutputHTZTableCommand(customer, panel, data[table].Packets),
                        _ => null,
                    };
                }
                catch (Exception ex)
                {
                    // A construction failure is logged and reported, but the loop goes on, and the
                    // null command then reaches the refusal branch.
                    _log.LogError(ex, "Error Creating Command for {0}", table);
                    await _realtimeNotificationReporter.TableUpdateStatus(panel.TenantId, panel.CustomerId, panel.PartitionId, panel.MacAddress, string.Format(Lang.ByteTables.TableUpdateProcess_Comm_TableCommandCreateFailed, table, ex.Message));
                }

                // Each send is guarded on its own, so a failure for one table does not stop the
                // remaining tables.
                try
                {
                    if (command != null) await panel.Send(command);
                    else await HandleRefusedCommand(panel, command, CommandDeniedReason.UnknownError);
                }
                catch (Exception ex)
                {
                    _log.LogError(ex, "Error Sending Command of Type {0}", command.GetType().ToString().Split('.').Last());
                    await _realtimeNotificationReporter.TableUpdateStatus(panel.TenantId, panel.CustomerId, panel.PartitionId, panel.MacAddress, string.Format(Lang.ByteTables.TableUpdateProcess_Comm_TableSendFailed, table, ex.Message));
                    // A failed send is reported and also handled as a refused command.
                    await HandleRefusedCommand(panel, command, CommandDeniedReason.UnknownError);
                }
            }

            // Keys are the elevator target tables that each IO table maps to through
            // ToTargetTable.
            var affectedTables = new Dictionary<POEElevTargetTable, uint>();
            foreach (IOPanelTables table in tablesToUpdate)
            {
                if (data.TryGetValue(table, out var tableData))
                {
                    // This loop checks only the gathered data, so a version is recorded even for a
                    // table whose command failed or was refused.
                    panel.TableVersions[(int)table] = tableData.Verison;
                    affectedTables[table.ToTargetTable()] = tableData.Verison;
                }
            }

            // The context is marked complete before the announcement, e.g. gathered
            // DeviceConfigTable and InputTZTable data give a command with two entries.
            await context.SetComplete();
            await panel.Send(new HeresYourNewTableVersionCommand<POEElevTargetTable>(panel, affectedTables));
        }
    }
}
