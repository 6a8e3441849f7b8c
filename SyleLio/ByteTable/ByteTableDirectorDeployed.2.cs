/*
 * Builds every data table for one door panel and stores each one, returning a record of what was
 * written under the given version number. All rows come from one multi-result query against the
 * tenant database, read in a fixed order into collections tagged with the panel id. Those
 * collections, the door panel entity, its actions and the customer record then go to one formatter
 * per table type, called in the order the ordered table list gives. Progress goes out through the
 * realtime reporter at each stage. A failed validation stops the loop and clears the stored
 * tables, and any exception is logged and passed on to the caller.
 */
using Dapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.Config;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.ByteTables;
using ProtectorNet.Controllers.Gen1.ByteTables.PRS;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static ProtectorNet.Lang.ByteTables;

namespace ProtectorNet.ByteTable
{
    public partial class ByteTableDirectorDeployed : IByteTableDirector
    {
        /// <summary>
        /// Returns a PanelTableVersionInfo holding the panel id, the version number and one
        /// TableInfo entry per table written, keyed by the table's number. If a table fails
        /// validation, the result holds only the entries up to and including that table.
        /// </summary>
        private async Task<PanelTableVersionInfo> GetPRSPanelData(Guid tenantId, IPanelUpdateContext updateContext, DoorPanel panel, IPanelModel panelModel, uint versionNumber)
        {
            // This call runs before the try block, so a failure here is not logged by the catch
            // below. The final false marks a normal progress step, while the validation failure
            // message passes true.
            await _realtimeNotificationReporter.TableUpdateStatus(tenantId, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress, TableUpdateProcess_Start, false);
            // The loop below follows this order exactly, and every entry must match one of its
            // branches or the loop throws.
            var orderedPRSMasterTables = GetPRSDoorPanelTablesToUpdateInOrder();

            try
            {
                // The scope owns the tenant locator and whatever it resolves, and all of it is
                // disposed when the method exits.
                using var scope = _serviceScopeFactory.CreateScope();
                var tenantDbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                // The tenant database context is disposed when the method ends, and every later
                // query, EF and Dapper alike, runs on it.
                using var mainDatabase = await tenantDbLocator.LocateDatabase(tenantId);
                await _realtimeNotificationReporter.TableUpdateStatus(tenantId, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress, TableUpdateProcess_GatheringDataStarted, false);

                // Each ReadAsync call below takes the next result set from this reader in
                // sequence. The order of the reads must match the order in which the query returns
                // its sets, or rows would be mapped onto the wrong table type.
                using var combinedSQLData = await _dbOperations.QueryPRSDoorPanelTables(mainDatabase.Database.GetDbConnection(), panel.Id);

                DoorPanel ePanel = null;

                // Every collection is tagged with this same panel id, converted to uint once here.
                var panelId = (uint)panel.Id;
                var doorHolidayTimeZonesTable = new PRSDDoorHolidayTimeZoneTableCollection(panelId, await combinedSQLData.ReadAsync<PRSDDoorHolidayTimeZoneTable>());
                var doorTimeZoneTable = new PRSDDoorTimeZoneTableCollection(panelId, await combinedSQLData.ReadAsync<PRSDDoorTimeZoneTable>());
                var inputTimeZoneTable = new PRSInputTimeZoneTableCollection(panelId, await combinedSQLData.ReadAsync<PRSInputTimeZoneTable>());
                var outputTimeZoneTable = new PRSOutputTimeZoneTableCollection(panelId, await combinedSQLData.ReadAsync<PRSOutputTimeZoneTable>());
                var prsPanelConfigTables = new PRSPanelConfigTableCollection(panelId, await combinedSQLData.ReadAsync<PRSPanelConfigTable>());
                var doorOTRTable = new PRSDDoorOTRTableCollection(panelId, await combinedSQLData.ReadAsync<PRSDDoorOTRTable>());
                var userHolidayTimeZonesTable = new PRSUserHolidayTimeZoneTableCollection(panelId, await combinedSQLData.ReadAsync<PRSUserHolidayTimeZoneTable>());
                var userTimeZoneTable = new PRSUserTimeZoneTableCollection(panelId, await combinedSQLData.ReadAsync<PRSUserTimeZoneTable>());
                var userHolidayGroupTable = new PRSUserHolidayGroupTableCollection(panelId, await combinedSQLData.ReadAsync<PRSUserHolidayGroupTable>());
                var userTable = new PRSUserTableCollection(panelId, await combinedSQLData.ReadAsync<PRSUserTable>());
                var inputConfigTable = new PRSInputConfigTableCollection(panelId, await combinedSQLData.ReadAsync<PRSInputConfigTable>());
                var outputConfigTable = new PRSOutputConfigTableCollection(panelId, await combinedSQLData.ReadAsync<PRSOutputConfigTable>());
                var doorReaderConfigTable = new PRSDReaderConfigTableCollection(panelId, await combinedSQLData.ReadAsync<PRSDReaderConfigTable>());
                var doorConfigTable = new PRSDDoorConfigTableCollection(panelId, await combinedSQLData.ReadAsync<PRSDDoorConfigTable>());
                var inputHolidayTimeZonesTable = new PRSInputHolidayTimeZoneTableCollection(panelId, await combinedSQLData.ReadAsync<PRSInputHolidayTimeZoneTable>());
                var outputHolidayTimeZonesTable = new PRSOutputHolidayTimeZoneTableCollection(panelId, await combinedSQLData.ReadAsync<PRSOutputHolidayTimeZoneTable>());
                // Door, input and output holiday group rows arrive as three separate result sets.
                // They are joined into one list, door first, then input, then output, and become a
                // single device holiday group collection.
                var doorHolidayGroupTables = await combinedSQLData.ReadAsync<PRSDoorHolidayGroupTable>();
                var inputHolidayGroupTables = await combinedSQLData.ReadAsync<PRSInputHolidayGroupTable>();
                var outputHolidayGroupTables = await combinedSQLData.ReadAsync<PRSOutputHolidayGroupTable>();
                var allHolidayGroupTables = new List<IPRSDeviceHolidayGroupTable>(doorHolidayGroupTables);
                allHolidayGroupTables.AddRange(inputHolidayGroupTables);
                allHolidayGroupTables.AddRange(outputHolidayGroupTables);
                // This one collection feeds both the combined config built below and the
                // TableDeviceHolidayFile write in the loop.
                var PRSDeviceHolidayGroupTable = new PRSDeviceHolidayGroupTableCollection((uint)panel.Id, allHolidayGroupTables);
                // Action rows are read as PRSActionTable into the PRSD action collection, which is
                // used both in the combined config and as the ActionFileDT table.
                var prsdActionTable = new PRSDActionTableCollection(panelId, await combinedSQLData.ReadAsync<PRSActionTable>());

                // This read has to come before the card mapping read to keep the result set order.
                var userReaderConflicts = await combinedSQLData.ReadAsync<UserReaderConflict>();

                // The merger gets the user and user time zone collections before either one is
                // formatted, so those writes see the collections as they are after this call.
                _userConflictMerger.MergeUserConflicts(userReaderConflicts, panel, userTable, userTimeZoneTable);

                var cardMappingTable = new PRSCardMappingTableCollection(panelId, await combinedSQLData.ReadAsync<PRSCardMappingTable>());

                // The panel is read again from the tenant database, keeping it only if it is a
                // DoorPanel. If no matching door panel is found, the result is null, ePanel.Id
                // below then throws, and the catch logs and rethrows.
                var dPanel = await mainDatabase.Panels.Where(a => a.Id == panel.Id).Where(t => t is DoorPanel).Select(t => (DoorPanel)t).FirstOrDefaultAsync();
                ePanel = dPanel;

                // These are all panel actions whose parent is this panel, and they are passed to
                // the combined config.
                var panelActions = await mainDatabase.PanelActions.Where(a => a.ParentPanelId == ePanel.Id).ToListAsync();
                // This merges the door, reader, input and output configs, their time zones,
                // holiday groups and actions into one combined table. That table is later written
                // as DValuesFileDT.
                var combinedConfigTable = PRSDCombinedConfigTable.FromDoorPanel(ePanel, panelModel, doorConfigTable, doorReaderConfigTable, inputConfigTable, outputConfigTable, doorTimeZoneTable, PRSDeviceHolidayGroupTable, inputTimeZoneTable, outputTimeZoneTable, panelActions, prsdActionTable);
                await _realtimeNotificationReporter.TableUpdateStatus(tenantId, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress, TableUpdateProcess_GatheringTableComplete, false);

                // The customer is passed to every write and decides whether duplicate PINs are
                // removed. If it is null, the check before the user table write throws.
                var customer = await mainDatabase.Customers.Where(a => a.Id == panel.CustomerId).FirstOrDefaultAsync();

                var returnTableInfo = new PanelTableVersionInfo
                {
                    PanelId = (uint)panel.Id,
                    VersionNumber = versionNumber
                };

                // The context is marked as processing only after all data has been gathered, just
                // before the first table is written.
                await updateContext.SetProcessing();

                foreach (var table in orderedPRSMasterTables)
                {
                    // This is reset on each pass so that the validation check after the branches
                    // sees only the current table's result.
                    PanelSpecificTableInfo fileInfo = null;

                    // The combined config is a single table, so it is wrapped in a one-item
                    // collection to match the collection-based write call.
                    if (table == PRSMasterTables.DValuesFileDT)
                    {
                        var combinedConfigs = new PRSCombinedConfigTableCollection();
                        combinedConfigs.Add(combinedConfigTable);

                        returnTableInfo.TableInfo.Add((int)table, fileInfo = await FormatAndWriteTable<PRSDeviceConfigTableFormatter, PRSCombinedConfigTableCollection, IPRSCombinedConfigTable>(tenantId, customer, panel, versionNumber, combinedConfigs, (int)table));
                    }
                    else if (table == PRSMasterTables.IHTZFile)
                    {
                        returnTableInfo.TableInfo.Add((int)table, fileInfo = await FormatAndWriteTable<PRSInputHolidayTimeZoneTableFormatter, PRSInputHolidayTimeZoneTableCollection, PRSInputHolidayTimeZoneTable>(tenantId, customer, panel, versionNumber, inputHolidayTimeZonesTable, (int)table));
                    }
                    else if (table == PRSMasterTables.OHTZFile)
                    {
                        returnTableInfo.TableInfo.Add((int)table, fileInfo = await FormatAndWriteTable<PRSOutputHolidayTimeZoneTableFormatter, PRSOutputHolidayTimeZoneTableCollection, PRSOutputHolidayTimeZoneTable>(tenantId, customer, panel, versionNumber, outputHolidayTimeZonesTable, (int)table));
                    }
                    else if (table == PRSMasterTables.ActionFileDT)
                    {
                        returnTableInfo.TableInfo.Add((int)table, fileInfo = await FormatAndWriteTable<PRSActionTableFormatter, PRSDActionTableCollection, PRSActionTable>(tenantId, customer, panel, versionNumber, prsdActionTable, (int)table));
                    }
                    else if (table == PRSMasterTables.UserHTZGFile)
                    {
                        returnTableInfo.TableInfo.Add((int)table, fileInfo = await FormatAndWriteTable<PRSUserHolidayGroupFormatter, PRSUserHolidayGroupTableCollection, PRSUserHolidayGroupTable>(tenantId, customer, panel, versionNumber, userHolidayGroupTable, (int)table));
                    }
                    else if (table == PRSMasterTables.UserDataFile)
                    {
                        // Duplicate PINs are removed only when the customer allows them, and
                        // always before formatting. userTable is passed by ref, so the processor
                        // may replace the instance that gets written.
                        if (customer.AllowDuplicatePINs) _duplicatePINTableProcessor.RemoveDuplicatePINs(ref userTable);

                        // Panels with up-to-date firmware get the current user formatter. Others
                        // get the older formatter, which works on the same collection.
                        if (updateContext.FirmwareUpToDate)
                        {
                            returnTableInfo.TableInfo.Add((int)table, fileInfo = await FormatAndWriteTable<PRSUserTableFormatter, PRSUserTableCollection, PRSUserTable>(tenantId, customer, panel, versionNumber, userTable, (int)table));
                        }
                        else
                        {
                            returnTableInfo.TableInfo.Add((int)table, fileInfo = await FormatAndWriteTable<OldPRSUserTableFormatter, PRSUserTableCollection, PRSUserTable>(tenantId, customer, panel, versionNumber, userTable, (int)table));
                        }                       
                    }
                    else if (table == PRSMasterTables.UserUTZFile)
                    {
                        returnTableInfo.TableInfo.Add((int)table, fileInfo = await FormatAndWriteTable<PRSUserTimeZoneTableFormatter, PRSUserTimeZoneTableCollection, PRSUserTimeZoneTable>(tenantId, customer, panel, versionNumber, userTimeZoneTable, (int)table));
                    }
                    else if (table == PRSMasterTables.TableDeviceHolidayFile)
                    {
                        returnTableInfo.TableInfo.Add((int)table, fileInfo = await FormatAndWriteTable<PRSDeviceHolidayGroupTableFormatter, PRSDeviceHolidayGroupTableCollection, IPRSDeviceHolidayGroupTable>(tenantId, customer, panel, versionNumber, PRSDeviceHolidayGroupTable, (int)table));
                    }
                    else if (table == PRSMasterTables.UserHTZFile)
                    {
                        returnTableInfo.TableInfo.Add((int)table, fileInfo = await FormatAndWriteTable<PRSUserHolidayTimeZoneTableFormatter, PRSUserHolidayTimeZoneTableCollection, PRSUserHolidayTimeZoneTable>(tenantId, customer, panel, versionNumber, userHolidayTimeZonesTable, (int)table));
                    }
                    else if (table == PRSMasterTables.IUTZFile)
                    {
                        returnTableInfo.TableInfo.Add((int)table, fileInfo = await FormatAndWriteTable<PRSInputTimeZoneTableFormatter, PRSInputTimeZoneTableCollection, PRSInputTimeZoneTable>(tenantId, customer, panel, versionNumber, inputTimeZoneTable, (int)table));
                    }
                    else if (table == PRSMasterTables.OUTZFile)
                    {
                        returnTableInfo.TableInfo.Add((int)table, fileInfo = await FormatAndWriteTable<PRSOutputTimeZoneTableFormatter, PRSOutputTimeZoneTableCollection, PRSOutputTimeZoneTable>(tenantId, customer, panel, versionNumber, outputTimeZoneTable, (int)table));
                    }
                    else if (table == PRSMasterTables.DUTZFile)
                    {
                        returnTableInfo.TableInfo.Add((int)table, fileInfo = await FormatAndWriteTable<PRSDDoorTimeZoneTableFormatter, PRSDDoorTimeZoneTableCollection, PRSDDoorTimeZoneTable>(tenantId, customer, panel, versionNumber, doorTimeZoneTable, (int)table));
                    }
                    else if (table == PRSMasterTables.DHTZFile)
                    {
                        returnTableInfo.TableInfo.Add((int)table, fileInfo = await FormatAndWriteTable<PRSDDoorHolidayTimeZoneTableFormatter, PRSDDoorHolidayTimeZoneTableCollection, PRSDDoorHolidayTimeZoneTable>(tenantId, customer, panel, versionNumber, doorHolidayTimeZonesTable, (int)table));
                    }
                    else if (table == PRSMasterTables.ConfigFileDT)
                    {
                        // As with the user table, the firmware flag picks between the current and
                        // the older panel config formatter.
                        if (updateContext.FirmwareUpToDate)
                        {
                            returnTableInfo.TableInfo.Add((int)table, fileInfo = await FormatAndWriteTable<PRSPanelConfigTableFormatter, PRSPanelConfigTableCollection, PRSPanelConfigTable>(tenantId, customer, panel, versionNumber, prsPanelConfigTables, (int)table));
                        }
                        else
                        {
                            returnTableInfo.TableInfo.Add((int)table, fileInfo = await FormatAndWriteTable<OldPRSPanelConfigTableFormatter, PRSPanelConfigTableCollection, PRSPanelConfigTable>(tenantId, customer, panel, versionNumber, prsPanelConfigTables, (int)table));
                        }
                    }
                    else if (table == PRSMasterTables.DOTRFile)
                    {
                        returnTableInfo.TableInfo.Add((int)table, fileInfo = await FormatAndWriteTable<PRSDDoorOTRTableFormatter, PRSDDoorOTRTableCollection, PRSDDoorOTRTable>(tenantId, customer, panel, versionNumber, doorOTRTable, (int)table));
                    }
                    else if (table == PRSMasterTables.CardFileDT)
                    {
                        returnTableInfo.TableInfo.Add((int)table, fileInfo = await FormatAndWriteTable<PRSCardMappingTableFormatter, PRSCardMappingTableCollection, PRSCardMappingTable>(tenantId, customer, panel, versionNumber, cardMappingTable, (int)table));
                    }
                    else
                    {
                        // A table type in the ordered list with no branch here ends the whole
                        // update. The catch below logs it and rethrows.
                        throw new InvalidOperationException($"Unknown table type for panel {panel.Name} of {table}");
                    }

                    // A null fileInfo skips the check, so only a result that exists and is invalid
                    // stops the loop.
                    if (fileInfo != null && !fileInfo.IsValid)
                    {
                        // The message uses the error text of the first validation result that is
                        // not Success, and true marks this status as a failure.
                        await _realtimeNotificationReporter.TableUpdateStatus(tenantId, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress,
                            string.Format(TableUpdateProcess_TableValidateFailed, table, fileInfo.ValidationResults.Where(a => a != System.ComponentModel.DataAnnotations.ValidationResult.Success).First().ErrorMessage), true);
                        //On failure clear out the stored tables as the shouldUpdate flags will be set, but we failed anyway. Generate new ones once fixed
                        await ClearStoredTables(tenantId, new[] { (uint)panel.Id });
                        // Leaving the loop skips all remaining tables. The partially filled result
                        // is still returned, even though the stored tables were just cleared.
                        break;
                    }
                }

                // On success this holds one entry for every table in the ordered list.
                return returnTableInfo;
            }
            catch (Exception ex)
            {
                // Every failure is logged here and then propagated, including database errors, an
                // unknown table type and a missing panel or customer. In that case no version info
                // is returned.
                _log.LogError(ex, "Table Error");
                throw ex;
            }
        }
    }
}
