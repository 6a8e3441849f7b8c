/*
 * Builds and stores the byte tables for one door panel and returns a record of what was written.
 * GenerateSecurityPanelTables reports progress to the realtime reporter and opens a DI scope to
 * reach the tenant's database. It reads the source tables from one multi-result query and wraps
 * each result in a collection tied to the panel id. Door, reader, input, output, time zone,
 * holiday group and action data are also folded into one combined config row. Tables are then
 * formatted and written one at a time in the order GetPRSDoorPanelTablesToUpdateInOrder gives. The
 * first table that fails validation is reported, ClearStoredTables is called for the panel, and no
 * later table is written.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.CacheTools;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.ByteTable
{
    public partial class ByteTableDirectorDeployed : IByteTableDirector
    {
        /// <summary>
        /// Returns a PanelTableVersionInfo holding the panel id, the given version number and one
        /// entry per table handled, keyed by the table's integer id. After a validation failure the
        /// method still returns normally, with entries up to and including the failed table, so
        /// callers must check each entry's IsValid rather than assume every table was written.
        /// </summary>
        public async Task<PanelTableVersionInfo> GenerateSecurityPanelTables(int tenantId, HardwarePanel panel, PanelModel panelModel, uint versionNumber, IPanelUpdateContext updateContext)
        {
            // The start status is sent before the table order is fetched or any database work
            // begins, so it goes out even if those later steps throw.
            await _realtimeNotificationReporter.TableUpdateStatus(tenantId, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress, Lang.ByteTables.TableUpdateProcess_Start);

            // This call sits outside the try block, so an exception from it is not logged by the
            // catch below. Its order decides the order in which tables are written, and so which
            // tables are already written when a validation failure stops the loop.
            var panelTablesInOrder = GetPRSDoorPanelTablesToUpdateInOrder();

            try
            {
                //These lines create a DI scope.  As we have singleton services we can't just directly ask for the DB provider and EF context, so we create a new DI scope.
                using (var scope = _serviceScopeFactory.CreateScope())
                {
                    // The locator comes from the new scope, so it lives only as long as this using
                    // block; the context it returns serves every query in this method.
                    var locator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                    var mainContext = await locator.LocateDatabase(tenantId);

                    await _realtimeNotificationReporter.TableUpdateStatus(tenantId, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress, Lang.ByteTables.TableUpdateProcess_GatheringDataStarted);

                    // The query runs on the EF context's underlying connection and yields several
                    // result sets. The response stays open inside this using block until all
                    // tables have been written.
                    using (var response = await _dbOperations.QueryPRSDoorPanelTables(mainContext.Database.GetDbConnection(), panel.Id))
                    {
                        // Each ReadAsync takes the next result set from the same response, so the
                        // sequence of reads below has to match the sequence in which the query
                        // returns its result sets; moving one read would hand rows to the wrong
                        // type. Every collection is stamped with the panel id cast to uint.
                        var doorHolidayTZ = new PRSDDoorHolidayTimeZoneTableCollection(
                            (uint)panel.Id,
                            await response.ReadAsync<PRSDDoorHolidayTimeZoneTable>());

                        var doorTZ = new PRSDDoorTimeZoneTableCollection(
                            (uint)panel.Id,
                            await response.ReadAsync<PRSDDoorTimeZoneTable>());

                        var inputTZ = new PRSInputTimeZoneTableCollection(
                            (uint)panel.Id,
                            await response.ReadAsync<PRSInputTimeZoneTable>());

                        var outputTZ = new PRSOutputTimeZoneTableCollection(
                            (uint)panel.Id,
                            await response.ReadAsync<PRSOutputTimeZoneTable>());

                        var panelConfig = new PRSPanelConfigTableCollection(
                            (uint)panel.Id,
                            await response.ReadAsync<PRSPanelConfigTable>());

                        var doorOTR = new PRSDDoorOTRTableCollection(
                            (uint)panel.Id,
                            await response.ReadAsync<PRSDDoorOTRTable>());

                        var userHolidayTZ = new PRSUserHolidayTimeZoneTableCollection(
                            (uint)panel.Id,
                            await response.ReadAsync<PRSUserHolidayTimeZoneTable>());

                        var userTZ = new PRSUserTimeZoneTableCollection(
                            (uint)panel.Id,
                            await response.ReadAsync<PRSUserTimeZoneTable>());

                        var userHolidayGroup = new PRSUserHolidayGroupTableCollection(
                            (uint)panel.Id,
                            await response.ReadAsync<PRSUserHolidayGroupTable>());

                        var userTable = new PRSUserTableCollection(
                            (uint)panel.Id,
                            await response.ReadAsync<PRSUserTable>());

                        var inputConfig = new PRSInputConfigTableCollection(
                            (uint)panel.Id,
                            await response.ReadAsync<PRSInputConfigTable>());

                        var outputConfig = new PRSOutputConfigTableCollection(
                            (uint)panel.Id,
                            await response.ReadAsync<PRSOutputConfigTable>());

                        var readerConfig = new PRSDReaderConfigTableCollection(
                            (uint)panel.Id,
                            await response.ReadAsync<PRSDReaderConfigTable>());

                        var doorConfig = new PRSDDoorConfigTableCollection(
                            (uint)panel.Id,
                            await response.ReadAsync<PRSDDoorConfigTable>());

                        var inputHolidayTZ = new PRSInputHolidayTimeZoneTableCollection(
                            (uint)panel.Id,
                            await response.ReadAsync<PRSInputHolidayTimeZoneTable>());

                        var outputHolidayTZ = new PRSOutputHolidayTimeZoneTableCollection(
                            (uint)panel.Id,
                            await response.ReadAsync<PRSOutputHolidayTimeZoneTable>());

                        // These three holiday group sets are kept as raw rows rather than wrapped,
                        // because they are merged into one collection below.
                        var doorHolidayGroups = await response.ReadAsync<PRSDoorHolidayGroupTable>();
                        var inputHolidayGroup = await response.ReadAsync<PRSInputHolidayGroupTable>();
                        var outputHolidayGroup = await response.ReadAsync<PRSOutputHolidayGroupTable>();
                        // The merged list keeps door groups first, then input groups, then output
                        // groups, all used through IPRSDeviceHolidayGroupTable.
                        var deviceHolidayGroups = new List<IPRSDeviceHolidayGroupTable>(doorHolidayGroups);
                        deviceHolidayGroups.AddRange(inputHolidayGroup);
                        deviceHolidayGroups.AddRange(outputHolidayGroup);

                        // The action set is read after the three holiday group sets, in step with
                        // the response's order, even though the holiday group collection is built
                        // after it.
                        var actionTable = new PRSDActionTableCollection(
                            (uint)panel.Id,
                            await response.ReadAsync<PRSActionTable>());

                        var holidayGroup = new PRSDeviceHolidayGroupTableCollection(
                            (uint)panel.Id,
                            deviceHolidayGroups);

                        // Loads the panel again through EF, restricted to DoorPanel rows, so the
                        // combined config can use door-specific fields. The next query reads
                        // eDoor.Id, so the panel is expected to be a DoorPanel here.
                        var eDoor = await mainContext.Panels
                            .Where(a => a.Id == panel.Id)
                            .Where(t => t is DoorPanel)
                            .Select(a => (DoorPanel)a)
                            .FirstOrDefaultAsync();

                        // Only actions whose ParentPanelId is this door's id are loaded; they go
                        // with the action table into the combined config.
                        var panelActions = await mainContext.PanelActions
                            .Where(a => a.ParentPanelId == eDoor.Id)
                            .ToListAsync();

                        // doorHolidayTZ, doorOTR, panelConfig, userTable, userTZ, userHolidayTZ,
                        // userHolidayGroup, inputHolidayTZ and outputHolidayTZ are not passed
                        // here; each has its own branch in the loop below.
                        var doorModel = PRSDCombinedConfigTable.FromDoorPanel(
                            eDoor,
                            panelModel,
                            doorConfig,
                            readerConfig,
                            inputConfig,
                            outputConfig,
                            doorTZ,
                            holidayGroup,
                            inputTZ,
                            outputTZ,
                            panelActions,
                            actionTable);

                        // This status marks the end of data gathering; everything after it formats
                        // and writes tables.
                        await _realtimeNotificationReporter.TableUpdateStatus(tenantId, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress, Lang.ByteTables.TableUpdateProcess_GatheringTableComplete);

                        // The customer row is looked up once and passed to every
                        // FormatAndWriteTable call.
                        var eCustomer = await mainContext.Customers.Where(a => a.Id == panel.CustomerId).FirstOrDefaultAsync();

                        // TableInfo is filled as the loop runs, so it lists only the tables
                        // reached before any break.
                        var sitesAndTablesCreated = new PanelTableVersionInfo
                        {
                            PanelId = (uint)panel.Id,
                            VersionNumber = versionNumber
                        };

                        // The update context is switched to processing only after all source data
                        // has been read and the combined config built, so a failure while
                        // gathering data never reaches this call.
                        await updateContext.SetProcessing();

                        // Each table id selects one branch, which picks the formatter, collection
                        // type and row type for FormatAndWriteTable and passes the matching
                        // collection built above with the table id.
                        foreach (PRSMasterTables masterTable in panelTablesInOrder)
                        {
                            // Reset for each table so the check after the branch sees only the
                            // result of the table just written.
                            PanelSpecificTableInfo? validationResultModel = null;

                            if (masterTable == PRSMasterTables.CombinedConfig)
                            {
                                // The combined config table holds exactly one row, the model built
                                // for this door.
                                var tables = new PRSCombinedConfigTableCollection()
                                {
                                    doorModel
                                };

                                // The assignment inside the argument both stores the result in
                                // TableInfo under the table id and keeps it for the validation
                                // check after the branch.
                                sitesAndTablesCreated.TableInfo.Add((int)masterTable,
                                    validationResultModel = await FormatAndWriteTable<PRSDeviceConfigTableFormatter, PRSCombinedConfigTableCollection, IPRSCombinedConfigTable>(tenantId, eCustomer, panel, versionNumber, tables, (int)masterTable));
                            }
                            else if (masterTable == PRSMasterTables.InputHolidayTimeZone)
                            {
                                sitesAndTablesCreated.TableInfo.Add((int)masterTable,
                                    validationResultModel = await FormatAndWriteTable<PRSInputHolidayTimeZoneTableFormatter, PRSInputHolidayTimeZoneTableCollection, PRSInputHolidayTimeZoneTable>(tenantId, eCustomer, panel, versionNumber, inputHolidayTZ, (int)masterTable));
                            }
                            else if (masterTable == PRSMasterTables.OutputHolidayTimeZone)
                            {
                                sitesAndTablesCreated.TableInfo.Add((int)masterTable,
                                    validationResultModel = await FormatAndWriteTable<PRSOutputHolidayTimeZoneTableFormatter, PRSOutputHolidayTimeZoneTableCollection, PRSOutputHolidayTimeZoneTable>(tenantId, eCustomer, panel, versionNumber, outputHolidayTZ, (int)masterTable));
                            }
                            else if (masterTable == PRSMasterTables.Action)
                            {
                                sitesAndTablesCreated.TableInfo.Add((int)masterTable,
                                    validationResultModel = await FormatAndWriteTable<PRSActionTableFormatter, PRSDActionTableCollection, PRSActionTable>(tenantId, eCustomer, panel, versionNumber, actionTable, (int)masterTable));
                            }
                            else if (masterTable == PRSMasterTables.User)
                            {
                                // The User id writes the user holiday group collection, while the
                                // Cardholder id below writes the user table collection; the
                                // mapping follows these branches, not the enum names.
                                sitesAndTablesCreated.TableInfo.Add((int)masterTable,
                                    validationResultModel = await FormatAndWriteTable<PRSUserHolidayGroupFormatter, PRSUserHolidayGroupTableCollection, PRSUserHolidayGroupTable>(tenantId, eCustomer, panel, versionNumber, userHolidayGroup, (int)masterTable));
                            }
                            else if (masterTable == PRSMasterTables.Cardholder)
                            {
                                sitesAndTablesCreated.TableInfo.Add((int)masterTable,
                                    validationResultModel = await FormatAndWriteTable<PRSUserTableFormatter, PRSUserTableCollection, PRSUserTable>(tenantId, eCustomer, panel, versionNumber, userTable, (int)masterTable));
                            }
                            else if (masterTable == PRSMasterTables.UserTimeZone)
                            {
                                sitesAndTablesCreated.TableInfo.Add((int)masterTable,
                                    validationResultModel = await FormatAndWriteTable<PRSUserTimeZoneTableFormatter, PRSUserTimeZoneTableCollection, PRSUserTimeZoneTable>(tenantId, eCustomer, panel, versionNumber, userTZ, (int)masterTable));
                            }
                            else if (masterTable == PRSMasterTables.HolidayGroup)
                            {
                                // This is the merged door, input and output holiday group
                                // collection, which is also part of the combined config.
                                sitesAndTablesCreated.TableInfo.Add((int)masterTable,
                                    validationResultModel = await FormatAndWriteTable<PRSDeviceHolidayGroupTableFormatter, PRSDeviceHolidayGroupTableCollection, IPRSDeviceHolidayGroupTable>(tenantId, eCustomer, panel, versionNumber, holidayGroup, (int)masterTable));
                            }
                            else if (masterTable == PRSMasterTables.CardholderHolidayControlledTimeZone)
                            {
                                sitesAndTablesCreated.TableInfo.Add((int)masterTable,
                                    validationResultModel = await FormatAndWriteTable<PRSUserHolidayTimeZoneTableFormatter, PRSUserHolidayTimeZoneTableCollection, PRSUserHolidayTimeZoneTable>(tenantId, eCustomer, panel, versionNumber, userHolidayTZ, (int)masterTable));
                            }
                            else if (masterTable == PRSMasterTables.InputTimeZone)
                            {
                                sitesAndTablesCreated.TableInfo.Add((int)masterTable,
                                    validationResultModel = await FormatAndWriteTable<PRSInputTimeZoneTableFormatter, PRSInputTimeZoneTableCollection, PRSInputTimeZoneTable>(tenantId, eCustomer, panel, versionNumber, inputTZ, (int)masterTable));
                            }
                            else if (masterTable == PRSMasterTables.OutputTimeZone)
                            {
                                sitesAndTablesCreated.TableInfo.Add((int)masterTable,
                                    validationResultModel = await FormatAndWriteTable<PRSOutputTimeZoneTableFormatter, PRSOutputTimeZoneTableCollection, PRSOutputTimeZoneTable>(tenantId, eCustomer, panel, versionNumber, outputTZ, (int)masterTable));
                            }
                            else if (masterTable == PRSMasterTables.DoorTimeZone)
                            {
                                sitesAndTablesCreated.TableInfo.Add((int)masterTable,
                                     validationResultModel = await FormatAndWriteTable<PRSDDoorTimeZoneTableFormatter, PRSDDoorTimeZoneTableCollection, PRSDDoorTimeZoneTable>(tenantId, eCustomer, panel, versionNumber, doorTZ, (int)masterTable));
                            }
                            else if (masterTable == PRSMasterTables.DoorHolidayControlledTimeZone)
                            {
                                sitesAndTablesCreated.TableInfo.Add((int)masterTable,
                                    validationResultModel = await FormatAndWriteTable<PRSDDoorHolidayTimeZoneTableFormatter, PRSDDoorHolidayTimeZoneTableCollection, PRSDDoorHolidayTimeZoneTable>(tenantId, eCustomer, panel, versionNumber, doorHolidayTZ, (int)masterTable));
                            }
                            else if (masterTable == PRSMasterTables.PanelConfiguration)
                            {
                                sitesAndTablesCreated.TableInfo.Add((int)masterTable,
                                    validationResultModel = await FormatAndWriteTable<PRSPanelConfigTableFormatter, PRSPanelConfigTableCollection, PRSPanelConfigTable>(tenantId, eCustomer, panel, versionNumber, panelConfig, (int)masterTable));
                            }
                            else if (masterTable == PRSMasterTables.DoorConfig_OTR)
                            {
                                sitesAndTablesCreated.TableInfo.Add((int)masterTable,
                                    validationResultModel = await FormatAndWriteTable<PRSDDoorOTRTableFormatter, PRSDDoorOTRTableCollection, PRSDDoorOTRTable>(tenantId, eCustomer, panel, versionNumber, doorOTR, (int)masterTable));
                            }
                            else
                            {
                                // A table id in the ordered list with no branch here stops the
                                // whole run; the exception reaches the catch, which logs and
                                // rethrows it.
                                throw new InvalidOperationException($"Unknown table type for panel {panel.Name} of {masterTable}");
                            }

                            // A null result skips the check; only a result reporting IsValid as
                            // false stops the loop.
                            if (validationResultModel != null && !validationResultModel.IsValid)
                            {
                                // The message names the table and the error text of the first
                                // validation result that is not ValidationResult.Success.
                                await _realtimeNotificationReporter.TableUpdateStatus(tenantId, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress, string.Format(Lang.ByteTables.TableUpdateProcess_TableValidateFailed, masterTable, validationResultModel.ValidationResults.Where(a => a != ValidationResult.Success).First().ErrorMessage), true);
                                // Called with this panel's id only, after the failed table's entry
                                // has already been added to TableInfo.
                                await ClearStoredTables(tenantId, new[] { (uint)panel.Id });
                                // Leaving the loop means no table after the failed one is
                                // formatted or written, and the method still returns normally
                                // below.
                                break;
                            }
                        }

                        // Returned from inside both using blocks, so the response and the scope
                        // are disposed after the result is built.
                        return sitesAndTablesCreated;
                    }
                }
            }
            catch (Exception e)
            {
                // By the time this runs, the scope and response have already been disposed by
                // their using blocks.
                _log.LogError(e, "Table Error");
                // The bare throw keeps the original stack trace for the caller.
                throw;
            }
        }
    }
}
