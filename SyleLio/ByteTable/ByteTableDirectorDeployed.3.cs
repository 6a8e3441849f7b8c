/*
 * Builds and writes the full set of byte tables for a PRS elevator panel as part of the
 * ByteTableDirectorDeployed partial class. UpdatePrsElevatorTable first loads the panel's data
 * from the tenant database. It reads one multi-result query set by set, then uses Entity Framework
 * for the elevator panel, its actions and its customer. Each result set is wrapped in a collection
 * tagged with the panel id, and a combined configuration table is assembled from several of them.
 * Each table is then formatted and written in the order a helper returns, and its info is
 * collected into the returned version record, while progress and validation failures go out
 * through the realtime notification reporter.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Dapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ProtectorNet.ByteTools;
using ProtectorNet.Config;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Utilities;

namespace ProtectorNet.ByteTable;

public partial class ByteTableDirectorDeployed : IByteTableDirector
{
    /// <summary>
    /// Returns a PanelTableVersionInfo stamped with the panel id and the given versionNumber,
    /// holding one entry per table key written. A table's entry is added before it is validated, so
    /// when the loop stops at an invalid table the record holds every table up to and including the
    /// failing one. Any exception inside the try block is logged and rethrown.
    /// </summary>
    private async Task<PanelTableVersionInfo> UpdatePrsElevatorTable(string tenantId, HardwarePanel panel,
        IActorRef updateContext, ElevatorPanelModel panelModel, int versionNumber)
    {
        // This start status is sent before the try block, so a failure while sending it skips the
        // error log below and reaches the caller directly.
        await _realtimeNotificationReporter
            .TableUpdateStatus(tenantId, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress,
                ProtectorNet.Lang.ByteTables.TableUpdateProcess_Start);
        try
        {
            // The scope is disposed when the try block exits, so everything resolved from it,
            // including the located tenant database, is used only inside this block.
            using var serviceScope = _serviceScopeFactory.CreateScope();
            var dbContext = serviceScope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            // db is the tenant's Entity Framework context; the raw query below runs over its
            // underlying connection, and the later LINQ queries run through the context itself.
            var db = await dbContext.LocateDatabase(tenantId);
            await _realtimeNotificationReporter
                .TableUpdateStatus(tenantId, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress,
                    ProtectorNet.Lang.ByteTables.TableUpdateProcess_GatheringDataStarted);
            // The query yields many result sets that are read strictly in sequence, so the
            // ReadAsync calls below must follow the same order as the sets
            // QueryPRSElevatorPanelTables produces. Reordering or dropping one read shifts every
            // later read onto the wrong set. The reader is disposed with the scope at the end of
            // the block.
            using var queryResult =
                await _dbOperations.QueryPRSElevatorPanelTables((System.Data.IDbConnection)db.Database.GetDbConnection(),
                    panel.Id);
            // Every collection is tagged with the panel id cast to uint in an unchecked context,
            // so an id of -1 would become 4294967295. This users instance, flagged with
            // SendFloorTables, feeds both the UserTable and the FloorTable writes below.
            var users = new PRSUserTableCollection((uint)panel.Id,
                await queryResult.ReadAsync<PRSUserTable>())
            {
                SendFloorTables = true
            };
            var userSchedules = new PRSUserTimeZoneTableCollection((uint)panel.Id,
                await queryResult.ReadAsync<PRSUserTimeZoneTable>());
            var userHolidayGroups = new PRSUserHolidayGroupTableCollection((uint)panel.Id,
                await queryResult.ReadAsync<PRSUserHolidayGroupTable>());
            var userHolidaySchedules = new PRSUserHolidayTimeZoneTableCollection((uint)panel.Id,
                await queryResult.ReadAsync<PRSUserHolidayTimeZoneTable>());
            var preReaderHolidaySchedules = new PRSInputHolidayTimeZoneTableCollection((uint)panel.Id,
                await queryResult.ReadAsync<PRSInputHolidayTimeZoneTable>());
            var postReaderHolidaySchedules = new PRSOutputHolidayTimeZoneTableCollection((uint)panel.Id,
                await queryResult.ReadAsync<PRSOutputHolidayTimeZoneTable>());
            var prsPreReaderConfigs =
                new PRSInputConfigTableCollection((uint)panel.Id, await queryResult.ReadAsync<PRSInputConfigTable>());
            var prsPostReaderConfigs = new PRSOutputConfigTableCollection((uint)panel.Id,
                await queryResult.ReadAsync<PRSOutputConfigTable>());
            var preReaderSchedules = new PRSInputTimeZoneTableCollection((uint)panel.Id,
                await queryResult.ReadAsync<PRSInputTimeZoneTable>());
            var postReaderSchedules = new PRSOutputTimeZoneTableCollection((uint)panel.Id,
                await queryResult.ReadAsync<PRSOutputTimeZoneTable>());
            var prsFloorSchedules = new PRSEFloorTimeZoneTableCollection((uint)panel.Id,
                await queryResult.ReadAsync<PRSEFloorTimeZoneTable>());
            var prsFloorHolidaySchedules = new PRSEFloorHolidayTimeZoneTableCollection((uint)panel.Id,
                await queryResult.ReadAsync<PRSEFloorHolidayTimeZoneTable>());
            var prsFloorOTRSchedules = new PRSEFloorOTRTableCollection((uint)panel.Id,
                await queryResult.ReadAsync<PRSEFloorOTRTable>());
            var prsPanelConfig =
                new PRSPanelConfigTableCollection((uint)panel.Id, await queryResult.ReadAsync<PRSPanelConfigTable>());
            var prsDReaderConfigs = new PRSDReaderConfigTableCollection((uint)panel.Id,
                await queryResult.ReadAsync<PRSDReaderConfigTable>());
            // Input, output and floor holiday groups are read as three separate sets, in that
            // order, and then merged into one device holiday group list.
            var deviceHolidayGroups = new List<IPRSDeviceHolidayGroupTable>();
            var inputHolidayGroups = await queryResult.ReadAsync<PRSInputHolidayGroupTable>();
            var outputHolidayGroups = await queryResult.ReadAsync<PRSOutputHolidayGroupTable>();
            var floorHolidayGroups = await queryResult.ReadAsync<PRSFloorHolidayGroupTable>();
            // The list is filled in floor, input, output order, which differs from the read order,
            // and the combined collection receives the entries in this order.
            deviceHolidayGroups.AddRange(floorHolidayGroups);
            deviceHolidayGroups.AddRange(inputHolidayGroups);
            deviceHolidayGroups.AddRange(outputHolidayGroups);
            var deviceHolidayGroupsCollection =
                new PRSDeviceHolidayGroupTableCollection((uint)panel.Id, deviceHolidayGroups);
            var actions = new PRSDActionTableCollection((uint)panel.Id, await queryResult.ReadAsync<PRSActionTable>());
            // The elevator panel is loaded with its elevators and their floors eagerly included,
            // and this graph is what FromElevatorPanel receives. If the id matches no
            // ElevatorPanel, FirstOrDefaultAsync returns null and the ePanel.Id access on the next
            // line throws, which the catch block logs and rethrows.
            var ePanel = await db.Panels.Include("Elevators").Include("Elevators.Floors")
                .Where(a => a.Id == panel.Id).Where(a => a is ElevatorPanel).Select(a => (ElevatorPanel)a)
                .FirstOrDefaultAsync();
            var panelActions = await db.PanelActions.Where(a => a.ParentPanelId == ePanel.Id).ToListAsync();
            // prsFloorSchedules, deviceHolidayGroupsCollection and actions passed here are the
            // same instances written later as their own tables. The reader configs and reader
            // schedules appear only inside this combined table.
            var combinedTable = PRSECombinedConfigTable.FromElevatorPanel(ePanel, panelModel, prsFloorSchedules,
                deviceHolidayGroupsCollection, prsDReaderConfigs, prsPreReaderConfigs, prsPostReaderConfigs,
                preReaderSchedules, postReaderSchedules, panelActions, actions);
            // The customer is passed to every table write. FirstOrDefaultAsync yields null when no
            // customer row matches, and that null is handed on as it is.
            var customer = await db.Customers.Where(a => a.Id == panel.CustomerId).FirstOrDefaultAsync();
            var result = new PanelTableVersionInfo
            {
                PanelId = (uint)panel.Id,
                VersionNumber = versionNumber
            };
            // The update context is marked as processing only after all data has been gathered,
            // just before the first table write.
            await updateContext.SetProcessing();
            // Tables are written in the sequence the helper returns. A key with no matching branch
            // leaves tableInfo null, so nothing is written or recorded for it and the validation
            // check is skipped.
            foreach (var key in GetPRSElevatorPanelTablesToUpdateInOrder())
            {
                // tableInfo is reset on each pass so the validation check below sees only the
                // table handled in this iteration.
                PanelSpecificTableInfo tableInfo = null;
                if (key == PRSMasterTables.CombinedConfigTable)
                {
                    // The single combined table is wrapped in a one-item collection so it goes
                    // through the same generic format-and-write path as the other tables.
                    tableInfo = await FormatAndWriteTable<PRSDeviceConfigTableFormatter,
                        PRSCombinedConfigTableCollection,
                        IPRSCombinedConfigTable>(tenantId, customer, panel, versionNumber,
                        new PRSCombinedConfigTableCollection() { combinedTable }, (int)key);
                    result.TableInfo.Add((int)key, tableInfo);
                }
                else if (key == PRSMasterTables.DeviceHolidayGroupTable)
                {
                    tableInfo = await FormatAndWriteTable<PRSDeviceHolidayGroupTableFormatter,
                        PRSDeviceHolidayGroupTableCollection,
                        IPRSDeviceHolidayGroupTable>(tenantId, customer, panel, versionNumber,
                        deviceHolidayGroupsCollection, (int)key);
                    result.TableInfo.Add((int)key, tableInfo);
                }
                else if (key == PRSMasterTables.FloorTimeZoneHolidaySchedule)
                {
                    tableInfo = await FormatAndWriteTable<PRSEFloorHolidayTimeZoneTableFormatter,
                        PRSEFloorHolidayTimeZoneTableCollection,
                        PRSEFloorHolidayTimeZoneTable>(tenantId, customer, panel, versionNumber,
                        prsFloorHolidaySchedules, (int)key);
                    result.TableInfo.Add((int)key, tableInfo);
                }
                else if (key == PRSMasterTables.FloorOTR)
                {
                    tableInfo = await FormatAndWriteTable<PRSEFloorOTRTableFormatter, PRSEFloorOTRTableCollection,
                        PRSEFloorOTRTable>(tenantId, customer, panel, versionNumber, prsFloorOTRSchedules, (int)key);
                    result.TableInfo.Add((int)key, tableInfo);
                }
                else if (key == PRSMasterTables.FloorTimeZone)
                {
                    tableInfo = await FormatAndWriteTable<PRSEFloorTimeZoneTableFormatter, PRSEFloorTimeZoneTableCollection,
                        PRSEFloorTimeZoneTable>(tenantId, customer, panel, versionNumber, prsFloorSchedules, (int)key);
                    result.TableInfo.Add((int)key, tableInfo);
                }
                else if (key == PRSMasterTables.PanelConfigTable)
                {
                    tableInfo = await FormatAndWriteTable<PRSPanelConfigTableFormatter, PRSPanelConfigTableCollection,
                        PRSPanelConfigTable>(tenantId, customer, panel, versionNumber, prsPanelConfig, (int)key);
                    result.TableInfo.Add((int)key, tableInfo);
                }
                else if (key == PRSMasterTables.ActionTimeZoneTable)
                {
                    tableInfo = await FormatAndWriteTable<PRSActionTableFormatter, PRSDActionTableCollection,
                        PRSActionTable>(tenantId, customer, panel, versionNumber, actions, (int)key);
                    result.TableInfo.Add((int)key, tableInfo);
                }
                else if (key == PRSMasterTables.UserHolidayGroup)
                {
                    tableInfo = await FormatAndWriteTable<PRSUserHolidayGroupFormatter,
                        PRSUserHolidayGroupTableCollection,
                        PRSUserHolidayGroupTable>(tenantId, customer, panel, versionNumber, userHolidayGroups,
                        (int)key);
                    result.TableInfo.Add((int)key, tableInfo);
                }
                else if (key == PRSMasterTables.UserHolidayTimeZone)
                {
                    tableInfo =
                        await FormatAndWriteTable<PRSUserHolidayTimeZoneTableFormatter,
                            PRSUserHolidayTimeZoneTableCollection,
                            PRSUserHolidayTimeZoneTable>(tenantId, customer, panel, versionNumber, userHolidaySchedules,
                            (int)key);
                    result.TableInfo.Add((int)key, tableInfo);
                }
                else if (key == PRSMasterTables.UserTimeZone)
                {
                    tableInfo = await FormatAndWriteTable<PRSUserTimeZoneTableFormatter, PRSUserTimeZoneTableCollection,
                        PRSUserTimeZoneTable>(tenantId, customer, panel, versionNumber, userSchedules, (int)key);
                    result.TableInfo.Add((int)key, tableInfo);
                }
                else if (key == PRSMasterTables.UserTable)
                {
                    tableInfo = await FormatAndWriteTable<PRSUserTableFormatter, PRSUserTableCollection,
                        PRSUserTable>(tenantId, customer, panel, versionNumber, users, (int)key);
                    result.TableInfo.Add((int)key, tableInfo);
                }
                else if (key == PRSMasterTables.FloorTable)
                {
                    // FloorTable reuses the users collection but passes it through the floor user
                    // formatter, so both tables are produced from the same PRSUserTable rows.
                    tableInfo = await FormatAndWriteTable<PRSFloorUserTableFormatter, PRSUserTableCollection,
                        PRSUserTable>(tenantId, customer, panel, versionNumber, users, (int)key);
                    result.TableInfo.Add((int)key, tableInfo);
                }

                // On the first invalid table, the reporter receives the table key and the first
                // non-success validation message, with the extra true argument. The panel's stored
                // tables are then cleared and the loop stops, so later tables in the order are not
                // written.
                if (tableInfo != null && !tableInfo.IsValid)
                {
                    await _realtimeNotificationReporter
                        .TableUpdateStatus(tenantId, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress,
                            string.Format(ProtectorNet.Lang.ByteTables.TableUpdateProcess_TableValidateFailed, key,
                                tableInfo.ValidationResults
                                    .Where(a => a != System.ComponentModel.DataAnnotations.ValidationResult.Success)
                                    .First().ErrorMessage), true);
                    await ClearStoredTables(tenantId, new[] { (uint)panel.Id });
                    break;
                }
            }

            // The method returns here both after a full run and after a validation break, so a
            // caller must inspect the IsValid of the TableInfo entries to tell the two apart.
            return result;
        }
        catch (Exception ex)
        {
            // The exception is logged with its details and rethrown with a bare throw, so the
            // caller receives the original exception and stack trace.
            _log.LogError(ex, "Table Error");
            throw;
        }
    }
}
