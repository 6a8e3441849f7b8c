/*
 * Loads an I/O panel's stored table rows and current settings, then formats and saves each
 * configuration table in a fixed order, collecting the results into a version record keyed by
 * table number. Stored rows come from one multi-result query and are split into per-table
 * collections. The panel entity, reloaded with its input and relay items, is merged with several
 * of these collections into a single combined device config. Progress goes out as realtime status
 * messages. The first table that fails validation is reported, the panel's stored tables are
 * cleared and the loop stops. Any exception is logged and rethrown.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.ByteTable
{
    public partial class ByteTableDirectorDeployed : IByteTableDirector
    {
        /// <summary>
        /// The returned record holds an entry only for each table processed before the loop ended,
        /// so after a failed validation it is partial.
        /// </summary>
        private async Task<PanelTableVersionInfo> GetPanelData(Guid tenantId, IPanelUpdateContext updateContext, IOPanel panel, IPanelModel panelModel, uint versionNumber)
        {
            // This start message is sent outside the try block, so a failure here is not logged by
            // the catch below.
            await _realtimeNotificationReporter.TableUpdateStatus(tenantId, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress, ByteTables.TableUpdateProcess_Start, false, false);
            try
            {
                // The scope and the database opened from it are disposed when the method returns,
                // after all tables have been written.
                using var scope = _serviceScopeFactory.CreateScope();
                var tenant = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                await using var mainDb = await tenant.LocateDatabase(tenantId);
                await _realtimeNotificationReporter.TableUpdateStatus(tenantId, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress, ByteTables.TableUpdateProcess_GatheringDataStarted, false, false);

                // Each ReadAsync call consumes the next result set in sequence, so the order of
                // the reads below must match the order of the result sets. Swapping two lines
                // would bind rows to the wrong table type.
                using var oldTables = await _dbOperations.QueryODMIOPanelTables(mainDb.Database.GetDbConnection(), panel.Id);
                // Every collection is tagged with the panel id cast to uint.
                var inputHolidayTimeZoneTables = new IO64InputHolidayTimeZoneTableCollection((uint)panel.Id, await oldTables.ReadAsync<IO64InputHolidayTimeZoneTable>());

                var outputHolidayTimeZoneTables = new IO64OutputHolidayTimeZoneTableCollection((uint)panel.Id, await oldTables.ReadAsync<IO64OutputHolidayTimeZoneTable>());

                var inputConfigTables = new IO64InputConfigTableCollection((uint)panel.Id, await oldTables.ReadAsync<IO64InputConfigTable>());

                var outputConfigTables = new IO64OutputConfigTableCollection((uint)panel.Id, await oldTables.ReadAsync<IO64OutputConfigTable>());

                var inputTimeZoneTables = new IO64InputTimeZoneTableCollection((uint)panel.Id, await oldTables.ReadAsync<IO64InputTimeZoneTable>());

                var outputTimeZoneTables = new IO64OutputTimeZoneTableCollection((uint)panel.Id, await oldTables.ReadAsync<IO64OutputTimeZoneTable>());

                var deviceHolidayGroupTables = new IO64DeviceHolidayGroupTableCollection((uint)panel.Id, await oldTables.ReadAsync<IO64DeviceHolidayGroupTable>());

                var panelConfigTables = new IO64PanelConfigTableCollection((uint)panel.Id, await oldTables.ReadAsync<IO64PanelConfigTable>());

                // The panel is reloaded with its input and relay configuration items included, and
                // only an IOPanel row with this id is accepted. If none matches,
                // FirstOrDefaultAsync yields null, and that null goes straight into FromIOPanel.
                var panel_ = await mainDb.Panels.Include(nameof(IOPanel.InputConfigurationItems)).Include(nameof(IOPanel.RelayConfigurationItems)).Where(a => a.Id == panel.Id).Where(t => t is IOPanel).Select(a => (IOPanel)a).FirstOrDefaultAsync();
                var combinedConfig = IO64CombinedConfigTable.FromIOPanel(panel_, inputConfigTables,
                outputConfigTables, inputTimeZoneTables,
                outputTimeZoneTables,
                deviceHolidayGroupTables);

                // Yields null when no customer matches. The value is passed unchanged to every
                // table write.
                var customer = await mainDb.Customers.Where(a => a.Id == panel.CustomerId).FirstOrDefaultAsync();

                var tableInfo = new PanelTableVersionInfo()
                {
                    PanelId = (uint)panel.Id,
                    VersionNumber = versionNumber
                };

                // This is reached only after all source data has loaded, so any failure while
                // gathering data happens before the context is marked as processing.
                await updateContext.SetProcessing();

                // The order of this sequence decides which tables are already written when a
                // failure stops the loop. A table with no case below leaves tableData null, so
                // nothing is added for it and it is not validated.
                foreach (var table in GetIOPanelTablesToUpdateInOrder())
                {
                    PanelSpecificTableInfo? tableData = null;
                    switch (table)
                    {
                        case IOPanelTables.DeviceConfigTable:
                            {
                                // The combined config is a single record, so it is wrapped in a
                                // one-item collection to fit the generic formatter.
                                var collection = new IO64CombinedConfigTableCollection() { combinedConfig };
                                // The entry is added before the validity check below, so a table
                                // that fails validation still appears in the returned info.
                                tableInfo.TableInfo.Add((int)table, tableData = await FormatAndWriteTable<IO64DeviceConfigTableFormatter, IO64CombinedConfigTableCollection, IO64CombinedConfigTable>(tenantId, customer, panel, versionNumber, collection, (int)table));
                                break;
                            }

                        case IOPanelTables.DeviceHolidayGroupTable:
                            {
                                tableInfo.TableInfo.Add((int)table, tableData = await FormatAndWriteTable<IO64DeviceHolidayGroupTableFormatter, IO64DeviceHolidayGroupTableCollection, IO64DeviceHolidayGroupTable>(tenantId, customer, panel, versionNumber, deviceHolidayGroupTables, (int)table));
                                break;
                            }
                        case IOPanelTables.InputHTZTable:
                            {
                                tableInfo.TableInfo.Add((int)table, tableData = await FormatAndWriteTable<IO64InputHolidayTimeZoneTableFormatter, IO64InputHolidayTimeZoneTableCollection, IO64InputHolidayTimeZoneTable>(tenantId, customer, panel, versionNumber, inputHolidayTimeZoneTables, (int)table));
                                break;
                            }
                        case IOPanelTables.OutputHTZTable:
                            {
                                tableInfo.TableInfo.Add((int)table, tableData = await FormatAndWriteTable<IO64OutputHolidayTimeZoneTableFormatter, IO64OutputHolidayTimeZoneTableCollection, IO64OutputHolidayTimeZoneTable>(tenantId, customer, panel, versionNumber, outputHolidayTimeZoneTables, (int)table));
                                break;
                            }
                        case IOPanelTables.InputTZTable:
                            {
                                tableInfo.TableInfo.Add((int)table, tableData = await FormatAndWriteTable<IO64InputTimeZoneTableFormatter, IO64InputTimeZoneTableCollection, IO64InputTimeZoneTable>(tenantId, customer, panel, versionNumber, inputTimeZoneTables, (int)table));
                                break;
                            }
                        case IOPanelTables.OutputTZTable:
                            {
                                tableInfo.TableInfo.Add((int)table, tableData = await FormatAndWriteTable<IO64OutputTimeZoneTableFormatter, IO64OutputTimeZoneTableCollection, IO64OutputTimeZoneTable>(tenantId, customer, panel, versionNumber, outputTimeZoneTables, (int)table));
                                break;
                            }
                        case IOPanelTables.PanelConfigTable:
                            {
                                tableInfo.TableInfo.Add((int)table, tableData = await FormatAndWriteTable<IO64PanelConfigTableFormatter, IO64PanelConfigTableCollection, IO64PanelConfigTable>(tenantId, customer, panel, versionNumber, panelConfigTables, (int)table));
                                break;
                            }
                    }

                    if (tableData is not null && !tableData.IsValid)
                    {
                        // The message reports the failing table and the error text of the first
                        // validation result that is not Success.
                        await _realtimeNotificationReporter.TableUpdateStatus(tenantId, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress, string.Format(ByteTables.TableUpdateProcess_TableValidateFailed, table, tableData.ValidationResults.Where(a => a != ValidationResult.Success).First().ErrorMessage),true,false);
                        // Only this panel's stored tables are cleared. The break then skips every
                        // remaining table, so no later table is written for this version number.
                        await ClearStoredTables(tenantId, new uint[] { (uint)panel.Id });
                        break;
                    }
                }

                // The record is returned even when a validation failure ended the loop early.
                return tableInfo;
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Table Error");
                // A bare throw rethrows the same exception with its original stack trace, after it
                // has been logged.
                throw;
            }
        }
    }
}
