/*
 * Builds and writes the access-control byte tables for one door panel of a tenant, and also
 * provides helpers for the byte-table folder and its files. GetPanelData sends a start status,
 * opens the tenant's database in a new DI scope and reads every table's rows from one multi-result
 * query. It merges user reader conflicts, then walks the tables in ascending enum order, choosing
 * a formatter for each table from the panel model and firmware state. Each written table's info
 * goes into a PanelTableVersionInfo slot keyed by the table's number, and the first table that
 * fails validation is reported, the panel's stored tables are cleared and the walk stops. The
 * version number packs a timestamp into 32 bits: the year's low six bits at bit 26, month at 22,
 * day at 17, hour at 12, minute at 6 and second at 0.
 */
using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography;
using Dapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.ByteTables;
using ProtectorNet.Controllers.Gen1.ByteTables.ODM;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Database.SQL;
using static ProtectorNet.Lang.ByteTables;

namespace ProtectorNet.ByteTable;
public partial class ByteTableDirectorDeployed : IByteTableDirector {
    // Generate a version based on the data provided and a starting version
    private async Task<PanelTableVersionInfo> GetPanelData(Guid tenantId, IPanelUpdateContext updateContext, DoorPanel panel, IPanelModel panelModel, uint versionNumber) {
        // Tell the UI, we started the update
        await _realtimeNotificationReporter.TableUpdateStatus(tenantId, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress,
                                                             TableUpdateProcess_Start, false);
        // The start notification above is outside this try, so it is always sent. Any failure
        // below, including the unknown-table throw, is logged in the catch and passed on to the
        // caller.
        try {
            // Create a scope that has a db connection in it
            using (var scope = _serviceScopeFactory.CreateScope()) {
                // Grab the database locator to find the right db
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                // Cath the db we need
                using (var db = await dbLocator.LocateDatabase(tenantId)) {
                    // Tell the UI were starting to gather the tables
                    await _realtimeNotificationReporter.TableUpdateStatus(tenantId, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress,
                                                                         TableUpdateProcess_GatheringDataStarted, false);


                    // Make an ODM from the panel (A 'collection' of 'records'
                    //   Get the doors time zone and holiday time zone set
                    using var multi = await _dbOperations.QueryODMPanelTables(db.Database.GetDbConnection(), panel.Id);
                    // Our other ODMs    
                    var dhtz   = new ODMDoorHolidayTimeZoneTableCollection((uint)panel.Id, await multi.ReadAsync<ODMDoorHolidayTimeZoneTable>());
                    // Each ReadAsync takes the next result set from the same grid, so these calls
                    // must stay in the exact order the query returns its selects. Swapping two
                    // lines would map one table's columns onto another table's record type.
                    var dtz    = new ODMDoorTimeZoneTableCollection((uint)panel.Id, await multi.ReadAsync<ODMDoorTimeZoneTable>());
                    var uhtz   = new ODMUserHolidayTimeZoneTableCollection((uint)panel.Id, await multi.ReadAsync<ODMUserHolidayTimeZoneTable>());
                    var utz    = new ODMUserTimeZoneTableCollection((uint)panel.Id, await multi.ReadAsync<ODMUserTimeZoneTable>());
                    var dhg    = new ODMDoorHolidayGroupTableCollection((uint)panel.Id, await multi.ReadAsync<ODMDoorHolidayGroupTable>());
                    var uhg    = new ODMUserHolidayGroupTableCollection((uint)panel.Id, await multi.ReadAsync<ODMUserHolidayGroupTable>());
                    var io     = new ODMIOConfigTableCollection((uint)panel.Id, await multi.ReadAsync<ODMIOConfigTable>());
                    var reader = new ODMReaderConfigTableCollection((uint)panel.Id, await multi.ReadAsync<ODMReaderConfigTable>());
                    var door   = new ODMDoorConfigTableCollection((uint)panel.Id, await multi.ReadAsync<ODMDoorConfigTable>());
                    // Because we may need to tweak this... we cant make it a collection yet
                    var userRaw   = await multi.ReadAsync<ODMUserTable>();
                    // User rows stay as a raw sequence because the conflict merge and the
                    // per-model choice of user collection both happen later.
                    var doorOtr   = new ODMDoorOTRTableCollection((uint)panel.Id, await multi.ReadAsync<ODMDoorOTRTable>());
                    var panelCfg  = new ODMPanelConfigTableCollection((uint)panel.Id, await multi.ReadAsync<ODMPanelConfigTable>());
                    // The conflict rows are the result set after panel config and come before card
                    // mapping, so this read has to stay in this position.
                    var userConflicts = await multi.ReadAsync<UserReaderConflict>();

                    // Merge Conflicts
                    _userConflictMerger.MergeUserConflicts(userConflicts, panel, userRaw, utz);
                    // Grid reads are positional, so card mapping is still the next result set even
                    // though the merge runs between the two reads.
                    var cardMappingCfg = new ODMCardMappingTableCollection((uint)panel.Id, await multi.ReadAsync<ODMCardMappingTable>());

                    // Tell the UI were done with this
                    await _realtimeNotificationReporter.TableUpdateStatus(tenantId, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress,
                                                                         TableUpdateProcess_GatheringTableComplete, false);

                    // Find the Customer
                    var customer = await _panelDataManager.FindCustomer(tenantId, panel.CustomerId);

                    // Now that we have some information for this panel, we need to build the stuff
                    var verInfo = new PanelTableVersionInfo {
                        PanelId       = (uint)panel.Id,
                        VersionNumber = versionNumber
                    };

                    // Tell the updater we are actually processing it
                    await updateContext.SetProcessing();
                    // Tables come in ascending enum value with UserGivenNames left out. The order
                    // matters because a validation failure stops the loop, and only the tables
                    // before the failing one get written.
                    foreach (var table in GetDoorPanelTablesToUpdateInOrder()) {
                        // Each case picks a formatter type that sets the byte layout. It stores
                        // the result in TableInfo at the table's numeric value, so TableInfo must
                        // have a slot for every enum value reached here.
                        switch (table) {
                           case DoorPanelTables.IOConfigHolidayGroups:
                                // The IOConfigHolidayGroups slot is filled from the user holiday
                                // group collection (uhg) with the user holiday group formatter.
                                verInfo.TableInfo[(int)table] = await FormatAndWriteTable<ODMUserHolidayGroupFormatter, ODMUserHolidayGroupTableCollection, ODMUserHolidayGroupTable>(
                                                                    tenantId, customer, panel, versionNumber,
                                                                    uhg, (int)table);
                                // This break only leaves the switch, so the validation check after
                                // it still runs for this table.
                                break;
                            // IO Config Table
                            case DoorPanelTables.IO:
                                // Modify the IO file.. we only want IO points used, but cannot be used by a door
                                // 2 is defined as 'ButtonDoorOpen'

                                    // If no firmware upgrade for IO, skip the update
                                if (!updateContext.FirmwareUpToDate) continue;
                                // Before the IO table is written, each input with usage 2 is reset
                                // to 0 unless a door with a matching DoorNum and a non-zero
                                // DeviceId exists. For example, an input with InputDoorIndex 3
                                // stays only if door 3 has a device.
                                foreach (var input in io.Where(a => a.InputUsage == 2)) {
                                    // FirstOrDefault returns null when no door matches, and also
                                    // when every matching door has DeviceId 0. Both cases clear
                                    // the input's usage.
                                    var matchingDoor = door.Where(a => a.DoorNum == input.InputDoorIndex && a.DeviceId != 0).FirstOrDefault();
                                    if (matchingDoor == null) input.InputUsage = 0;
                                }

                                // The io collection was changed in place by the loop above, so the
                                // written table holds the adjusted usages.
                                verInfo.TableInfo[(int)table] = await FormatAndWriteTable<ODMIOConfigTableFormatter, ODMIOConfigTableCollection, ODMIOConfigTable>(
                                                                    tenantId, customer, panel, versionNumber,
                                                                    io, (int)table);
                                break;

                            // Reader Config Table
                            case DoorPanelTables.Reader:
                                // The reader config is written as read, with no firmware or model
                                // check.
                                verInfo.TableInfo[(int)table] = await FormatAndWriteTable<ODMReaderConfigTableFormatter, ODMReaderConfigTableCollection, ODMReaderConfigTable>(
                                                                    tenantId, customer, panel, versionNumber,
                                                                    reader, (int)table);
                                break;

                            // User Time Zone Table
                            case DoorPanelTables.UserTimeZone:
                                // utz was passed to MergeUserConflicts before this point, so the
                                // written table holds whatever that merge left in it.
                                verInfo.TableInfo[(int)table] = await FormatAndWriteTable<ODMUserTimeZoneTableFormatter, ODMUserTimeZoneTableCollection, ODMUserTimeZoneTable>(
                                                                    tenantId, customer, panel, versionNumber,
                                                                    utz, (int)table);
                                break;

                            // Door Holiday Group Table
                            case DoorPanelTables.HolidayGroup:
                                // The door holiday group table is written unconditionally from the
                                // dhg collection.
                                verInfo.TableInfo[(int)table] = await FormatAndWriteTable<ODMDoorHolidayGroupTableFormatter, ODMDoorHolidayGroupTableCollection, ODMDoorHolidayGroupTable>(
                                                                    tenantId, customer, panel, versionNumber,
                                                                    dhg, (int)table);
                                break;

                            // User Holiday Time Zone Table
                            case DoorPanelTables.UserHolidayTimeZone:
                                // The user holiday time zone table is written from uhtz exactly as
                                // it was read.
                                verInfo.TableInfo[(int)table] = await FormatAndWriteTable<ODMUserHolidayTimeZoneTableFormatter, ODMUserHolidayTimeZoneTableCollection, ODMUserHolidayTimeZoneTable>(
                                                                    tenantId, customer, panel, versionNumber,
                                                                    uhtz, (int)table);
                                break;

                            // Door Config Table
                            case DoorPanelTables.DoorConfig:
                                // The door collection was also used earlier to test IO inputs, but
                                // only the io records were changed, not the door records.
                                verInfo.TableInfo[(int)table] = await FormatAndWriteTable<ODMDoorConfigTableFormatter, ODMDoorConfigTableCollection, ODMDoorConfigTable>(
                                                                    tenantId, customer, panel, versionNumber,
                                                                    door, (int)table);
                                break;
                            // Door Time Zone Table
                            case DoorPanelTables.DoorTimeZone:
                                // The door time zone table is written from dtz, the second result
                                // set.
                                verInfo.TableInfo[(int)table] = await FormatAndWriteTable<ODMDoorTimeZoneTableFormatter, ODMDoorTimeZoneTableCollection, ODMDoorTimeZoneTable>(
                                                                    tenantId, customer, panel, versionNumber,
                                                                    dtz, (int)table);
                                break;

                            // Door Holiday Time Zone Table
                            case DoorPanelTables.DoorHolidayTimeZone:
                                // The door holiday time zone table comes from the first result set
                                // read from the grid.
                                verInfo.TableInfo[(int)table] = await FormatAndWriteTable<ODMDoorHolidayTimeZoneTableFormatter, ODMDoorHolidayTimeZoneTableCollection, ODMDoorHolidayTimeZoneTable>(
                                                                    tenantId, customer, panel, versionNumber,
                                                                    dhtz, (int)table);
                                break;

                            // User Database Table.
                            case DoorPanelTables.Users:
                                // Aperio panels always get the Aperio user layout, whatever the
                                // firmware state, and skip duplicate-PIN removal.
                                if (PanelModelHelpers.Aperio(PanelModelHelpers.Is(panel))) {
                                    var user = new ODMAperioUserTableCollection((uint)panel.Id, userRaw);
                                    // The Aperio collection wraps the same raw user rows that the
                                    // conflict merge worked on.
                                    verInfo.TableInfo[(int)table] = await FormatAndWriteTable<ODMAperioUserTableFormatter,
                                                                             ODMAperioUserTableCollection, ODMUserTable>(
                                                                             tenantId, customer, panel, versionNumber,
                                                                             user, (int)table);
                                } else if (!updateContext.FirmwareUpToDate) {
                                    // Panels with out-of-date firmware get the old user layout.
                                    ODMUserTableCollection user = new ODMUserTableCollection((uint)panel.Id, userRaw);
                                    // Duplicate-PIN removal runs only when the customer allows
                                    // duplicate PINs. The collection is passed by ref, so the
                                    // processor may replace it before it is written.
                                    if (customer.AllowDuplicatePINs)
                                        _duplicatePINTableProcessor.RemoveDuplicatePINs(ref user);

                                    // The old formatter writes the possibly replaced user
                                    // collection.
                                    verInfo.TableInfo[(int)table] = await FormatAndWriteTable<OldODMUserTableFormatter,
                                                                         ODMUserTableCollection, ODMUserTable>(
                                                                         tenantId, customer, panel, versionNumber,
                                                                         user, (int)table);
                                } else {
                                    // Up-to-date firmware uses the current user layout, with the
                                    // same duplicate-PIN step as the old-firmware branch.
                                    ODMUserTableCollection user = new ODMUserTableCollection((uint)panel.Id, userRaw);
                                    if (customer.AllowDuplicatePINs)
                                        _duplicatePINTableProcessor.RemoveDuplicatePINs(ref user);

                                    // The result lands in the same Users slot as the other two
                                    // branches, so only one user layout is ever stored per run.
                                    verInfo.TableInfo[(int)table] = await FormatAndWriteTable<ODMUserTableFormatter,
                                                                         ODMUserTableCollection, ODMUserTable>(
                                                                         tenantId, customer, panel, versionNumber,
                                                                         user, (int)table);
                                }

                                // This ends all three user branches, and validation then checks
                                // whichever one ran.
                                break;

                            // User Name Database Table
                            case DoorPanelTables.UserGivenNames:
                                // This case reads a further result set from the grid, so it relies
                                // on the query returning one more user set after card mapping.
                                var user2 = new ODMUserTableCollection((uint)panel.Id, await multi.ReadAsync<ODMUserTable>());
                                // The user-name formatter writes from its own freshly read
                                // collection, not from the conflict-merged raw users.
                                verInfo.TableInfo[(int)table] = await FormatAndWriteTable<ODMUserNameTableFormatter,
                                                                     ODMUserTableCollection, ODMUserTable>(
                                                                     tenantId, customer, panel, versionNumber,
                                                                     user2, (int)table);
                                // This break leaves the switch, and validation follows for the
                                // user-name table.
                                break;
                            // Panel and Withdrawal Config Table
                            case DoorPanelTables.PanelConfig:
                                // If the firmware is up to date, we can make a compare one vs having to check firmware revisions
                                if (updateContext.FirmwareUpToDate) {
                                    // Up-to-date firmware gets the current panel config layout.
                                    verInfo.TableInfo[(int)table] = await FormatAndWriteTable<ODMPanelConfigTableFormatter, ODMPanelConfigTableCollection, ODMPanelConfigTable>(
                                                                        tenantId, customer, panel, versionNumber, panelCfg, (int)table);
                                } else {
                                    // Otherwise the old panel config layout is written from the
                                    // same panelCfg rows.
                                    verInfo.TableInfo[(int)table] = await FormatAndWriteTable<OldODMPanelConfigTableFormatter,
                                                                         ODMPanelConfigTableCollection,
                                                                         ODMPanelConfigTable>(
                                                                         tenantId, customer, panel, versionNumber,
                                                                         panelCfg, (int)table);
                                }

                                // Both panel config branches share the PanelConfig slot.
                                break;

                            // Time based OTR
                            case DoorPanelTables.DoorOTR:
                                // The time-based OTR table is written from doorOtr without any
                                // model or firmware check.
                                verInfo.TableInfo[(int)table] = await FormatAndWriteTable<ODMDoorOTRTableFormatter, ODMDoorOTRTableCollection, ODMDoorOTRTable>(
                                                                    tenantId, customer, panel, versionNumber,
                                                                    doorOtr, (int)table);
                                // This break leaves the switch, and the validation check follows
                                // for the OTR table.
                                break;

                            // Card mapping is skipped when the model string is one of the three
                            // Aperio models or when the firmware is out of date. For example, a
                            // "POE-Aperio-4D" panel never writes it, and neither does a non-Aperio
                            // panel with old firmware.
                            case DoorPanelTables.CardMapping:
                                // Skipping uses continue, so this table's slot stays unset and the
                                // validation check below does not run for it.
                                if (!(panel.PanelModel != "POE-Aperio-2D" &&
                                      panel.PanelModel != "POE-Aperio-4D" &&
                                      panel.PanelModel != "POE-Aperio-8D") ||
                                    !updateContext.FirmwareUpToDate) continue;
                                // Only non-Aperio panels with current firmware reach this card
                                // mapping write.
                                verInfo.TableInfo[(int)table] = await FormatAndWriteTable<ODMCardMappingTableFormatter, ODMCardMappingTableCollection, ODMCardMappingTable>(
                                                                    tenantId, customer, panel, versionNumber,
                                                                    cardMappingCfg, (int)table);
                                // This break leaves the switch, so validation runs on the card
                                // mapping result.
                                break;
                            // If table type isnt known... something bad happened. so, stop and throw
                            default:
                                // Any enum value without a case stops the whole build. The catch
                                // below logs the exception and throws it on.
                                throw new InvalidOperationException($"Unknown table type for panel {panel.Name} of {table}");
                        }

                        // A slot left null, such as a skipped IO table, or a valid table lets the
                        // loop move on. Only a written table that fails validation reaches the
                        // report below.
                        if (verInfo.TableInfo[(int)table] == null || verInfo.TableInfo[(int)table].IsValid) continue;

                        // Get the first validation error we find
                        await _realtimeNotificationReporter.TableUpdateStatus(
                            tenantId, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress,
                            string.Format(TableUpdateProcess_TableValidateFailed, table,
                                          verInfo.TableInfo[(int)table].ValidationResults
                                                 .Where(a => a != ValidationResult.Success)
                                                 .First()
                                                 .ErrorMessage),
                            true);
                        // Clear out all the stored tables, and end
                        await ClearStoredTables(tenantId, new uint[] { (uint)panel.Id });
                        // This break leaves the foreach, so no later tables are written once one
                        // table fails validation and the stored tables are cleared.
                        break;
                    }

                    // verInfo is returned even after a validation failure. Its TableInfo then
                    // holds the tables written so far, including the failing one.
                    return verInfo;
                }
            }
        } catch (Exception ex) {
            // The error is logged here, and no failure status is sent to the UI from this method.
            _log.LogError(ex, "Table Error");
            // The exception is thrown on, so the caller sees the failure after it is logged.
            throw ex;
        }
    }

    /// <summary>
    /// Helper function to run a method on each file
    /// </summary>
    /// <param name="startingDirectory">The directory to search for files</param>
    /// <param name="pattern">The pattern used when searching for files</param>
    /// <param name="toExecute">The inline code or method to run for each file</param>
    private async Task ExectutePerFile(DirectoryInfo startingDirectory, string pattern, Func<FileInfo, Task> toExecute) {
        // Files are handled one at a time, each callback awaited before the next. An exception
        // from any callback stops the rest.
        foreach (var file in startingDirectory.EnumerateFiles(pattern)) await toExecute(file);
    }

    /// <summary>
    /// The callback runs only when the folder already exists. A missing folder is logged at debug
    /// level and the callback is skipped, and nothing is created.
    /// </summary>
    private async Task EnsureDirectoryExists(Guid tenantId, Func<DirectoryInfo, Task> toExecute) {

        // In multi-tenant mode each tenant gets a subfolder named by its id under ByteTablePath.
        // Otherwise all tenants share ByteTablePath itself.
        DirectoryInfo dir = new DirectoryInfo(_multiTenantConfigurationManager.MultiTenantMode ? Path.Combine(ByteTablePath, tenantId.ToString()) : ByteTablePath);

        // A missing folder counts as nothing to do rather than as an error.
        if (!dir.Exists) {
            _log.LogDebug("Directory {0} doesnt exist", dir);
            return;
        }

        // The resolved DirectoryInfo is handed to the callback, which can then pass it to
        // ExectutePerFile.
        await toExecute(dir);
    }

    // Deletes a given file, and exspects that it could not be opened at the start.
    private async Task DeleteFile(FileInfo file, bool silent) {
        // The try covers both the log call and the delete, so an error in either one goes to the
        // catch.
        try {
            _log.LogDebug("Deleting File {0}", file.FullName);
            // The delete runs on a task-pool task so the caller can await it.
            await Task.Factory.StartNew(() => file.Delete());
        } catch (Exception ex) {
            // The log records whether the error will be ignored, through the silent flag.
            _log.LogError(ex, "Error Deleting File {0}, Ignore {1}", file.FullName, silent);
            // With silent true the error is swallowed after logging. With silent false it is
            // thrown on to the caller.
            if (!silent) throw ex;
        }
    }

    // Creates the Version Number
    private uint GenerateVersionNumber(DateTime versionDate) => (uint)(
                                                                    (((versionDate.Year & 0x3F))  << 26) |
                                                                    (((versionDate.Month & 0xF))  << 22) |
                                                                    (((versionDate.Day & 0x1F))   << 17) |
                                                                    (((versionDate.Hour & 0x1F))  << 12) |
                                                                    (((versionDate.Minute & 0x3F))<<6)   | 
                                                                    (((versionDate.Second & 0x3F))));

    /// <summary>
    /// Keeps each enum value whose bits all lie inside selected, treating the enum as flags, and
    /// returns them in ascending numeric order. For example, selecting Reader and IO yields just
    /// those two, lower value first. A member whose value is zero always passes the test.
    /// </summary>
    private static IOrderedEnumerable<DoorPanelTables> GetDoorPanelTablesToUpdateInOrder(DoorPanelTables selected) => Enum.GetValues(typeof(DoorPanelTables)).OfType<DoorPanelTables>()
                                                                                        .Where(a => (a & selected) == a)
                                                                                        .OrderBy(a => (int)a);

    // Gets the panel tables that are currently active in the system in the correct (and only correct) order for updates to work correctly
    private static IOrderedEnumerable<DoorPanelTables> GetDoorPanelTablesToUpdateInOrder() => Enum.GetValues(typeof(DoorPanelTables)).OfType<DoorPanelTables>()
                                                                                        .Where(a => a != DoorPanelTables.UserGivenNames)
                                                                                        .OrderBy(a => (int)a);

    /// <summary>
    /// The PRS IO panel's table set is sorted by enum value, so the order these items are listed in
    /// has no effect on the update order.
    /// </summary>
    private static IOrderedEnumerable<PRSMasterTables> GetPRSIOPanelTablesToUpdateInOrder() => new List<PRSMasterTables> { PRSMasterTables.IOConfigHolidayGroups,
                                                                                                         PRSMasterTables.Reader,
                                                                                                         PRSMasterTables.IOInputConfig,
                                                                                                         PRSMasterTables.IOOutputConfig,
                                                                                                         PRSMasterTables.IOLinkConfig,
                                                                                                         PRSMasterTables.PrecisionHardware,
                                                                                                         PRSMasterTables.PrecisionSoftware,
                                                                                                         PRSMasterTables.CardMapping,}.OrderBy(a => (int)a);

    /// <summary>
    /// The PRS elevator panel uses a larger set that includes the door, user, time zone and
    /// elevator floor tables. It is also returned in ascending enum value, whatever the order of
    /// the list.
    /// </summary>
    private static IOrderedEnumerable<PRSMasterTables> GetPRSElevatorPanelTablesToUpdateInOrder() => new List<PRSMasterTables> { PRSMasterTables.DoorHolidayTimeZone, PRSMasterTables.DoorTimeZone, PRSMasterTables.UserHolidayTimeZone,
                                                                                                         PRSMasterTables.UserTimeZone,
                                                                                                         PRSMasterTables.DoorConfig, PRSMasterTables.IOConfigHolidayGroups, PRSMasterTables.Reader,
                                                                                                         PRSMasterTables.HolidayGroup,
                                                                                                         PRSMasterTables.PanelConfig,
                                                                                                         PRSMasterTables.DoorOTR,
                                                                                                         PRSMasterTables.PrecisionHardware,
                                                                                                         PRSMasterTables.PrecisionSoftware,
                                                                                                         PRSMasterTables.ElevatorFloorConfig}.OrderBy(a => (int)a);
};
