/*
 * Builds and writes the byte tables for one IO panel of a tenant, and reports progress through the
 * realtime notification reporter at each stage. UpdateTables resolves the tenant database in a
 * fresh service scope and reads the panel's table rows from one multi-result query. It wraps each
 * result set in a per-panel collection and converts the IO panel entity into a single combined
 * config row. It then marks the update context as processing and writes the tables one at a time,
 * in the order GetPRSIOPanelTablesToUpdateInOrder yields, recording each result by table type in
 * the returned PanelTableVersionInfo. When a table fails validation, the failure is reported,
 * ClearStoredTables is called for the panel and no later table is written.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NetworkingHeleprs;
using ProtectorNet.Notifications.Helpers;

namespace ProtectorNet.ByteTable
{
    public partial class ByteTableDirectorDeployed : IByteTableDirector
    {
        /// <summary>
        /// Returns the version info even when a table fails validation, and in that case it holds
        /// entries only for the tables up to and including the failed one. Any exception inside the
        /// try block is logged and rethrown unchanged.
        /// </summary>
        public async Task<PanelTableVersionInfo> UpdateTables(uint tenantId, HardwarePanel panel, int versionNumber, PanelModel panelModel, IPanelUpdateContext updateContext)
        {
            // The start status is sent before the try block, so a failure here propagates without
            // going through the error log below.
            await _realtimeNotificationReporter.TableUpdateStatus
            (
                tenantId,
                panel.CustomerId,
                panel.PartitionId,
                panel.PanelMacAddress,
                ByteTables.TableUpdateProcess_Start
            );

            try
            {
                // The scope, and the tenant database resolved from it, stay alive until the end of
                // the try block, so every later query runs on this db instance.
                using var serviceScope = _serviceScopeFactory.CreateScope();
                var databaseLocator = serviceScope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                var db = await databaseLocator.LocateDatabase(tenantId);

                await _realtimeNotificationReporter.TableUpdateStatus
                    (
                        tenantId,
                        panel.CustomerId,
                        panel.PartitionId,
                        panel.PanelMacAddress,
                        ByteTables.TableUpdateProcess_GatheringDataStarted
                    );

                // One query returns several result sets, and Dapper's grid reader hands them out
                // strictly in sequence. The ReadAsync calls below must therefore stay in the same
                // order as the result sets the query emits, or rows would be mapped onto the wrong
                // table type.
                using var multipleTables = await
                    _dbOperations.QueryPRSIOPanelTables(db.Database.GetDbConnection(), panel.Id);

                // Each collection is keyed by the panel id, cast to uint to match the table
                // collection constructors.
                var newInputHolidayTimeZones = new PRSInputHolidayTimeZoneTableCollection
                (
                    (uint) panel.Id,
                    await multipleTables.ReadAsync<PRSInputHolidayTimeZoneTable>()
                );
                var newOutputHolidayTimeZones = new PRSOutputHolidayTimeZoneTableCollection
                (
                    (uint) panel.Id,
                    await multipleTables.ReadAsync<PRSOutputHolidayTimeZoneTable>()
                );
                var newInputConfigs = new PRSInputConfigTableCollection
                (
                    (uint) panel.Id,
                    await multipleTables.ReadAsync<PRSInputConfigTable>()
                );
                var newOutputConfigs = new PRSOutputConfigTableCollection
                (
                    (uint) panel.Id,
                    await multipleTables.ReadAsync<PRSOutputConfigTable>()
                );
                var newInputTimeZones = new PRSInputTimeZoneTableCollection
                (
                    (uint) panel.Id,
                    await multipleTables.ReadAsync<PRSInputTimeZoneTable>()
                );
                var newOutputTimeZones = new PRSOutputTimeZoneTableCollection
                (
                    (uint) panel.Id,
                    await multipleTables.ReadAsync<PRSOutputTimeZoneTable>()
                );
                var newPanelConfigs = new PRSPanelConfigTableCollection
                (
                    (uint) panel.Id,
                    await multipleTables.ReadAsync<PRSPanelConfigTable>()
                );
                var newDDConfigs = new PRSDDoorConfigTableCollection
                (
                    (uint) panel.Id,
                    await multipleTables.ReadAsync<PRSDDoorConfigTable>()
                );

                // The two holiday group result sets are read as plain sequences rather than
                // wrapped in their own collections, because they are merged into one table below.
                var inputHolidayGroupTableCollection = await multipleTables.ReadAsync<PRSInputHolidayGroupTable>();

                var outputHolidayGroupTableCollection = await multipleTables.ReadAsync<PRSOutputHolidayGroupTable>();

                // Input groups are added first and output groups after them, so the combined
                // device holiday group collection keeps that order.
                var allHolidayGroups = new List<IPRSDeviceHolidayGroupTable>();
                allHolidayGroups.AddRange(inputHolidayGroupTableCollection);
                allHolidayGroups.AddRange(outputHolidayGroupTableCollection);

                var newDDeviceHolidayGroups = new PRSDeviceHolidayGroupTableCollection
                (
                    (uint) panel.Id,
                    allHolidayGroups
                );

                // The action collection starts empty here. It is handed to FromIOPanel together
                // with the panel actions and is later written as the DDevActions table.
                var newDDActions = new PRSDActionTableCollection
                (
                    (uint) panel.Id,
                    new List<PRSActionTable>()
                );

                // Filters on the entity type before the cast, so only IOPanel rows reach the cast
                // in Select.
                var ePanel = await db.Panels.Where(a => a.Id == panel.Id).Where(t => (t is IOPanel))
                    .Select(p => (IOPanel) p).FirstOrDefaultAsync();
                // Actions are fetched by parent panel id, using the id of the loaded IOPanel
                // entity.
                var allPanelActions = await db.PanelActions.Where(a => a.ParentPanelId == ePanel.Id).ToListAsync();

                // Merges the entity, the panel model and the collections read above into one
                // combined config row, which becomes the only element of the IOCombined table.
                var convertedPanel =
                    PRSIOCombinedConfigTable.FromIOPanel
                    (
                        ePanel,
                        panelModel,
                        newInputConfigs,
                        newOutputConfigs,
                        newDDConfigs,
                        newDDeviceHolidayGroups,
                        newInputTimeZones,
                        newOutputTimeZones,
                        allPanelActions,
                        newDDActions
                    );


                await _realtimeNotificationReporter.TableUpdateStatus
                    (tenantId, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress,
                        ByteTables.TableUpdateProcess_GatheringTableComplete);

                // The customer is looked up once and passed to every table write in the loop.
                var customer = await db.Customers.Where(a => a.Id == panel.CustomerId).FirstOrDefaultAsync();

                // TableInfo is filled inside the loop, one entry per written table, keyed by the
                // integer value of its table type.
                var tableCollection = new PanelTableVersionInfo
                {
                    PanelId = (uint) panel.Id,
                    VersionNumber = versionNumber,
                };

                //we're sending the tables, so we need to update the table status of the update context accordingly.
                await updateContext.SetProcessing();

                // Each iteration writes one table and checks its validity before the next table
                // type is taken from the ordered sequence.
                foreach (var tableType in GetPRSIOPanelTablesToUpdateInOrder())
                {
                    // Reset on each pass, so a table type with no matching case leaves it null,
                    // adds no TableInfo entry and skips the validity check.
                    PanelSpecificTableInfo specificTableInfo = null;
                    switch (tableType)
                    {
                        // The combined table wraps the single converted panel row in a new
                        // collection, so one panel yields a collection with a Count of one.
                        case PRSMasterTables.IOCombined:
                            var completedTableCollection1 = new PRSCombinedConfigTableCollection
                            {
                                convertedPanel
                            };
                            // The type arguments tell FormatAndWriteTable which formatter,
                            // collection and row types to use, and the table type is passed as its
                            // integer value.
                            specificTableInfo = await FormatAndWriteTable<PRSDeviceConfigTableFormatter,
                                PRSCombinedConfigTableCollection, IPRSCombinedConfigTable>(tenantId, customer,
                                panel, versionNumber, completedTableCollection1, (int) tableType);
                            tableCollection.TableInfo.Add((int) tableType, specificTableInfo);
                            break;

                        // The merged input and output holiday groups are written as one table.
                        case PRSMasterTables.DevHoldGroup:
                            specificTableInfo = await FormatAndWriteTable<PRSDeviceHolidayGroupTableFormatter,
                                PRSDeviceHolidayGroupTableCollection, IPRSDeviceHolidayGroupTable>(tenantId,
                                customer, panel, versionNumber, newDDeviceHolidayGroups, (int) tableType);
                            tableCollection.TableInfo.Add((int) tableType, specificTableInfo);
                            break;

                        case PRSMasterTables.InputHolidayTimeZone:
                            specificTableInfo = await FormatAndWriteTable<PRSInputHolidayTimeZoneTableFormatter,
                                PRSInputHolidayTimeZoneTableCollection, PRSInputHolidayTimeZoneTable>(tenantId,
                                customer, panel, versionNumber, newInputHolidayTimeZones, (int) tableType);
                            tableCollection.TableInfo.Add((int) tableType, specificTableInfo);
                            break;

                        case PRSMasterTables.OutputHolidayTimeZone:
                            specificTableInfo = await FormatAndWriteTable<PRSOutputHolidayTimeZoneTableFormatter,
                                PRSOutputHolidayTimeZoneTableCollection, PRSOutputHolidayTimeZoneTable>(tenantId,
                                customer, panel, versionNumber, newOutputHolidayTimeZones, (int) tableType);
                            tableCollection.TableInfo.Add((int) tableType, specificTableInfo);
                            break;

                        // The action table is written from the collection created empty above and
                        // passed through FromIOPanel.
                        case PRSMasterTables.DDevActions:
                            specificTableInfo = await FormatAndWriteTable<PRSActionTableFormatter,
                                PRSDActionTableCollection,
                                PRSActionTable>(tenantId, customer, panel, versionNumber, newDDActions,
                                (int) tableType);
                            tableCollection.TableInfo.Add((int) tableType, specificTableInfo);
                            break;

                        case PRSMasterTables.InputTimeZone:
                            specificTableInfo = await FormatAndWriteTable<PRSInputTimeZoneTableFormatter,
                                PRSInputTimeZoneTableCollection, PRSInputTimeZoneTable>(tenantId, customer, panel,
                                versionNumber, newInputTimeZones, (int) tableType);
                            tableCollection.TableInfo.Add((int) tableType, specificTableInfo);
                            break;

                        case PRSMasterTables.OutputTimeZone:
                            specificTableInfo = await FormatAndWriteTable<PRSOutputTimeZoneTableFormatter,
                                PRSOutputTimeZoneTableCollection, PRSOutputTimeZoneTable>(tenantId, customer, panel,
                                versionNumber, newOutputTimeZones, (int) tableType);
                            tableCollection.TableInfo.Add((int) tableType, specificTableInfo);
                            break;

                        // The panel config rows come straight from their result set, with no
                        // conversion step.
                        case PRSMasterTables.PanelConfig:
                            specificTableInfo = await FormatAndWriteTable<PRSPanelConfigTableFormatter,
                                PRSPanelConfigTableCollection, PRSPanelConfigTable>(tenantId, customer, panel,
                                versionNumber, newPanelConfigs, (int) tableType);
                            tableCollection.TableInfo.Add((int) tableType, specificTableInfo);
                            break;
                    }

                    // An invalid result has already been added to TableInfo before this check, so
                    // the returned info still contains the failed table.
                    if (specificTableInfo != null && !specificTableInfo.IsValid)
                    {
                        // The status message names the failed table type and the error message of
                        // the first validation result that is not Success.
                        await _realtimeNotificationReporter.TableUpdateStatus
                        (
                            tenantId,
                            panel.CustomerId,
                            panel.PartitionId,
                            panel.PanelMacAddress,
                            string.Format
                            (
                                ByteTables.TableUpdateProcess_TableValidateFailed,
                                tableType,
                                specificTableInfo.ValidationResults
                                    .Where(a => a != ValidationResult.Success).First().ErrorMessage
                            ),
                            true
                        );

                        // Called with the tenant and the panel id after the failed table, and any
                        // earlier ones in this loop, have already been written.
                        await ClearStoredTables(tenantId, (uint) panel.Id);

                        // This break leaves the foreach loop rather than the switch, so no table
                        // after the failed one is formatted or written.
                        break;
                    }
                }

                // Reached both after a full pass and after an early stop on a validation failure.
                return tableCollection;
            }
            catch (Exception ex)
            {
                // A bare throw after logging keeps the original stack trace for the caller.
                _log.LogError(ex, "Table Error");
                throw;
            }
        }
    }
}
