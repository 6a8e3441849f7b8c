/*
 * Builds and writes the byte tables for one elevator panel of a tenant, reporting progress through
 * real-time notifications. CreateAndUpdateTables resolves the tenant database in a new service
 * scope and reads one multi-result query into per-panel row collections. It also loads the
 * elevator panel with its elevators, floors and readers to build a combined config table. It then
 * walks the table order from GetElevatorPanelTablesToUpdateInOrder and hands each collection, with
 * its formatter type, to FormatAndWriteTable, recording each result by table number. The first
 * table that fails validation reports its error, clears the panel's stored tables and ends the
 * loop; exceptions are logged and rethrown.
 */
using System.ComponentModel.DataAnnotations;
using Dapper;
using Dlp.Common.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Parsec.Libs.Exceptions;
using Parsec.Panels.Abstract;
using ProtectorNet.ACE.DataManager;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.StatusManager.Abstract;

namespace ProtectorNet.ByteTable;

public partial class ByteTableDirectorDeployed : IByteTableDirector
{
    /// <summary>
    /// Returns a PanelTableVersionInfo for the given version holding one entry per table written,
    /// up to and including a table that failed validation. updateContext is switched to processing
    /// only after all source data has been gathered.
    /// </summary>
    public async Task<PanelTableVersionInfo> CreateAndUpdateTables(string tenantId, HardwarePanel panel, long versionNumber, ITableUpdateContext updateContext)
    {

        // This start notification is sent before the try block, so an exception thrown here
        // reaches the caller without being logged by the catch below.
        await _realtimeNotificationReporter.TableUpdateStatus(tenantId, panel.CustomerId, panel.PartitionId,
            panel.PanelMacAddress, ByteTables.TableUpdateProcess_Start, false, false);
        try
        {
            // The scope, and the tenant database context resolved from it, are disposed when the
            // method ends, so every query that uses db must run inside this method.
            using var scope = _serviceScopeFactory.CreateScope();
            var db = await scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>()
                                .LocateDatabase(tenantId);

            await _realtimeNotificationReporter.TableUpdateStatus(tenantId, panel.CustomerId, panel.PartitionId,
                panel.PanelMacAddress, ByteTables.TableUpdateProcess_GatheringDataStarted, false, false);

            // The returned reader is disposed at method end. Each ReadAsync below takes the next
            // result set in turn, so the order of the reads must match the order in which
            // QueryODMElevatorPanelTables returns its result sets. Swapping two reads would map
            // rows onto the wrong table type.
            using var multiQuery = await _dbOperations
                .QueryODMElevatorPanelTables(db.Database.GetDbConnection(), panel.Id);

            // Every collection is tagged with the panel id cast to uint, the same value later
            // stored in PanelTableVersionInfo.PanelId.
            var deviceUserData     = new ELE8UserTableCollection((uint)panel.Id, await multiQuery.ReadAsync<ELE8UserTable>());
            var deviceTimeZoneData = new ELE8UserTimeZoneTableCollection((uint)panel.Id, await multiQuery.ReadAsync<ELE8UserTimeZoneTable>());
            var deviceHolidayGroupData =
                new ELE8UserHolidayGroupTableCollection((uint)panel.Id, await multiQuery.ReadAsync<ELE8UserHolidayGroupTable>());
            var deviceHolidayTimeZoneData = new ELE8UserHolidayTimeZoneTableCollection((uint)panel.Id,
                                                                                       await multiQuery
                                                                                          .ReadAsync<ELE8UserHolidayTimeZoneTable
                                                                                           >());
            var deviceFloorTimeZoneData = new ELE8DeviceTimeZoneTableCollection((uint)panel.Id,
                                                                                await multiQuery
                                                                                   .ReadAsync<ELE8DeviceTimeZoneTable>());
            var deviceFloorHolidayGroupData = new ELE8DeviceHolidayGroupTableCollection((uint)panel.Id,
                                                                                        await multiQuery
                                                                                           .ReadAsync<
                                                                                                ELE8DeviceHolidayGroupTable
                                                                                            >());
            var deviceFloorHolidayTimeZoneData = new ELE8DeviceHolidayTimeZoneTableCollection((uint)panel.Id,
                                                                                              await multiQuery
                                                                                                 .ReadAsync<
                                                                                                      ELE8DeviceHolidayTimeZoneTable
                                                                                                  >());
            var deviceOTRTable = new ELE8DeviceOTRTableCollection((uint)panel.Id, await multiQuery.ReadAsync<ELE8DeviceOTRTable>());

            var devicePanelConfigTable = new ELE8PanelConfigTableCollection((uint)panel.Id, await multiQuery.ReadAsync<ELE8PanelConfigTable>());

            // Loads the panel together with its elevators, their floors and their reader. The type
            // filter yields null when the panel with this id is not an ElevatorPanel.
            var elevatorPanel = await db.Panels
                                        .Include("Elevators")
                                        .Include("Elevators.Floors")
                                        .Include("Elevators.Reader")
                                        .Where(a => a.Id == panel.Id)
                                        .Where(t => t is ElevatorPanel)
                                        .Select(a => (ElevatorPanel)a)
                                        .FirstOrDefaultAsync();

            // The floor time zone and floor holiday group collections feed the combined config
            // here and are also written on their own later as the FloorTimeZone and
            // FloorHolidayGroup tables.
            var combinedPanelConfigTable = ELE8CombinedConfigTable.FromElevatorPanel(elevatorPanel, deviceFloorTimeZoneData, deviceFloorHolidayGroupData);

            // customer is null when no customer row matches, and it is passed unchanged to every
            // FormatAndWriteTable call.
            var customer              = await db.Customers.Where(a => a.Id == panel.CustomerId).FirstOrDefaultAsync();
            var tableUpdateProperties = new PanelTableVersionInfo { PanelId = (uint)panel.Id, VersionNumber = versionNumber };
            // Marks the update context as processing once every read has finished and before the
            // first table is formatted.
            await updateContext.SetProcessing();

            // The write order comes only from GetElevatorPanelTablesToUpdateInOrder; the order of
            // the switch cases has no effect. A table value with no case leaves panelTableInfo
            // null, so nothing is recorded and the validation check below does not fire.
            foreach (var table in GetElevatorPanelTablesToUpdateInOrder())
            {
                // Reset on each pass so the validity check after the switch looks only at the
                // table handled in this iteration.
                PanelSpecificTableInfo panelTableInfo = null;
                switch (table)
                {
                    case ElevatorPanelTables.PanelConfig:
                        {
                            // The panel config is a single combined record, so it is wrapped in a
                            // one-item collection to fit the collection-based generic formatter.
                            var dataTable = new ELE8CombinedConfigTableCollection() { combinedPanelConfigTable };
                            panelTableInfo =
                                await FormatAndWriteTable<
                                    ELE8DeviceConfigTableFormatter,
                                    ELE8CombinedConfigTableCollection,
                                    ELE8CombinedConfigTable>(tenantId,
                                                             customer, panel,
                                                             versionNumber,
                                                             dataTable,
                                                             (int)table);
                            tableUpdateProperties.TableInfo.Add((int)table, panelTableInfo);
                            break;
                        }

                    case ElevatorPanelTables.FloorHolidayGroup:
                        panelTableInfo =
                            await FormatAndWriteTable<
                                ELE8DeviceHolidayGroupTableFormatter,
                                ELE8DeviceHolidayGroupTableCollection,
                                ELE8DeviceHolidayGroupTable>(tenantId, customer,
                                panel, versionNumber, deviceFloorHolidayGroupData,
                                (int)table);
                        tableUpdateProperties.TableInfo.Add((int)table, panelTableInfo);
                        break;
                    case ElevatorPanelTables.FloorHolidayTimeZone:
                        panelTableInfo =
                            await FormatAndWriteTable<
                                ELE8DeviceHolidayTimeZoneTableFormatter,
                                ELE8DeviceHolidayTimeZoneTableCollection,
                                ELE8DeviceHolidayTimeZoneTable>(tenantId, customer,
                                panel, versionNumber,
                                deviceFloorHolidayTimeZoneData,
                                (int)table);
                        tableUpdateProperties.TableInfo.Add((int)table, panelTableInfo);
                        break;

                    case ElevatorPanelTables.FloorOTR:
                        panelTableInfo =
                            await FormatAndWriteTable<
                                ELE8DeviceOTRTableFormatter,
                                ELE8DeviceOTRTableCollection,
                                ELE8DeviceOTRTable>(tenantId, customer, panel,
                                versionNumber, deviceOTRTable,
                                (int)table);
                        tableUpdateProperties.TableInfo.Add((int)table, panelTableInfo);

                        break;
                    case ElevatorPanelTables.FloorTimeZone:
                        panelTableInfo =
                            await  FormatAndWriteTable<
                                 ELE8DeviceTimeZoneTableFormatter,
                                 ELE8DeviceTimeZoneTableCollection,
                                 ELE8DeviceTimeZoneTable>(tenantId, customer,
                                 panel, versionNumber,
                                 deviceFloorTimeZoneData,
                                 (int)table);
                        tableUpdateProperties.TableInfo.Add((int)table, panelTableInfo);

                        break;
                    // PanelStatusConfig is written from the panel config rows read from the query,
                    // not from the combined config used by PanelConfig.
                    case ElevatorPanelTables.PanelStatusConfig:
                        panelTableInfo =
                            await  FormatAndWriteTable<
                                 ELE8PanelConfigTableFormatter,
                                 ELE8PanelConfigTableCollection,
                                 ELE8PanelConfigTable>(tenantId, customer, panel,
                                versionNumber, devicePanelConfigTable,
                                (int)table);
                        tableUpdateProperties.TableInfo.Add((int)table, panelTableInfo);
                        break;

                    case ElevatorPanelTables.UserHolidayGroups:
                        panelTableInfo =
                            await FormatAndWriteTable<
                                ELE8UserHolidayGroupFormatter,
                                ELE8UserHolidayGroupTableCollection,
                                ELE8UserHolidayGroupTable>(tenantId, customer,
                                panel, versionNumber, deviceHolidayGroupData,
                                (int)table);
                        tableUpdateProperties.TableInfo.Add((int)table, panelTableInfo);

                        break;
                    case ElevatorPanelTables.UserHolidayTimeZones:
                        panelTableInfo =
                            await FormatAndWriteTable<
                                ELE8UserHolidayTimeZoneTableFormatter,
                                ELE8UserHolidayTimeZoneTableCollection,
                                ELE8UserHolidayTimeZoneTable>(tenantId, customer,
                                panel, versionNumber, deviceHolidayTimeZoneData,
                                (int)table);
                        tableUpdateProperties.TableInfo.Add((int)table, panelTableInfo);
                        break;
                    // UserTable and UserFloorTable both format the same user rows; only the
                    // formatter differs, so two tables are produced from one data set.
                    case ElevatorPanelTables.UserTable:
                        panelTableInfo =
                            await FormatAndWriteTable<ELE8UserTableFormatter,
                                ELE8UserTableCollection, ELE8UserTable>(tenantId,
                                customer, panel, versionNumber, deviceUserData,
                                (int)table);
                        tableUpdateProperties.TableInfo.Add((int)table, panelTableInfo);

                        break;
                    case ElevatorPanelTables.UserFloorTable:
                        panelTableInfo =
                            await FormatAndWriteTable<
                                ELE8UserFloorTableFormatter,
                                ELE8UserTableCollection, ELE8UserTable>(tenantId,
                                customer, panel, versionNumber, deviceUserData,
                                (int)table);
                        tableUpdateProperties.TableInfo.Add((int)table, panelTableInfo);

                        break;
                    case ElevatorPanelTables.UserTimeZone:
                        panelTableInfo =
                            await FormatAndWriteTable<
                                ELE8UserTimeZoneTableFormatter,
                                ELE8UserTimeZoneTableCollection,
                                ELE8UserTimeZoneTable>(tenantId, customer, panel,
                                versionNumber, deviceTimeZoneData,
                                (int)table);
                        tableUpdateProperties.TableInfo.Add((int)table, panelTableInfo);

                        break;
                }

                // The property pattern matches only a non-null result whose IsValid is false; a
                // null result from an unhandled table is passed over.
                if (panelTableInfo is {IsValid: false})
                {
                    // The message names the table and the first validation result that is not
                    // Success, and the error flag is true.
                    await _realtimeNotificationReporter.TableUpdateStatus(tenantId, panel.CustomerId,
                        panel.PartitionId, panel.PanelMacAddress,
                        string.Format(ByteTables.TableUpdateProcess_TableValidateFailed, table,
                            panelTableInfo.ValidationResults
                                          .First(a => a != ValidationResult.Success)
                                          .ErrorMessage),
                        true, false);
                    // Clears the stored tables for this panel only, which also discards the tables
                    // already written earlier in this run.
                    await ClearStoredTables(tenantId, new[] { (uint)panel.Id });
                    // Leaves the foreach, so the remaining tables in the order are not written.
                    // The partly filled tableUpdateProperties is still returned, and callers can
                    // tell a failed run only from its IsValid entries.
                    break;
                }
            }

            // Reached both when every table was written and when the loop stopped at a failed
            // validation.
            return tableUpdateProperties;
        }
        catch (Exception e)
        {
            // The exception is logged and then rethrown with a bare throw, which keeps the
            // original stack trace for the caller.
            _log.LogError(e, "Table Error");
            throw;
        }
    }

}
