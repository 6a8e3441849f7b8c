/*
 * Builds the byte tables for a door panel from the tenant's database, and provides the file,
 * version and table-order helpers around that process. GetPanelData opens a service scope to
 * locate the tenant database and reads every table set for the panel from one multi-result query.
 * It then walks the table kinds in ascending enum order, passes each to FormatAndWriteTable and
 * records the result in a PanelTableVersionInfo, reporting progress through the realtime reporter
 * at each stage. The directory helpers resolve the byte table folder, per tenant in multi-tenant
 * mode, and run a callback per matching file. The static methods fix which tables each panel type
 * updates and in what order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.ByteTable
{
    public partial class ByteTableDirectorDeployed : IByteTableDirector
    {
        /// <summary>
        /// Returns version info holding one entry per table written, keyed by the table's enum
        /// value; versionNumber is stamped on the info and passed to every table write so all
        /// tables of one run share it.
        /// </summary>
        private async Task<PanelTableVersionInfo> GetPanelData(Guid tenantId,
            IPanelUpdateContext updateContext,
            DoorPanel panel,
            Controllers. Gen1.Abstract.IPanelModel panelModel,
            uint versionNumber)
        {

            // The start notification is sent before the try block, so a failure here reaches the
            // caller without passing through the error logging below.
            await _realtimeNotificationReporter.TableUpdateStatus(tenantId,
                    panel.CustomerId,
                    panel.PartitionId,
                    panel.PanelMacAddress,
                    ProtectorNet.Lang.ByteTables.TableUpdateProcess_Start,
                    false,
                    false);
            try
            {
                // A fresh scope is created so the tenant database locator and the context it
                // returns live only for this build; the context is not kept past the using block.
                using (var scope = _serviceScopeFactory.CreateScope())
                {
                    // Getting the Tenant Databse 
                    var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

                    MainDatabaseContext db = await dbLocator.LocateDatabase(tenantId);

                    await _realtimeNotificationReporter.TableUpdateStatus(tenantId,
                       panel.CustomerId,
                       panel.PartitionId,
                       panel.PanelMacAddress,
                       ProtectorNet.Lang.ByteTables.TableUpdateProcess_GatheringDataStarted,
                       false,
                       false);

                    // The result sets must be read in the exact order the query returns them, so
                    // the sequence of ReadAsync calls below is tied to the query and must not be
                    // reordered independently of it.
                    using (var multi = await _dbOperations.QueryODMPanelTables(db.Database.GetDbConnection(), panel.Id))
                    {
                        // Every collection is keyed by the panel id cast to uint; a negative id
                        // would wrap to a large unsigned value.
                        ODMDoorHolidayTimeZoneTableCollection dhtz = new ODMDoorHolidayTimeZoneTableCollection((uint)panel.Id, await multi.ReadAsync<ODMDoorHolidayTimeZoneTable>());
                        ODMDoorTimeZoneTableCollection dtz = new ODMDoorTimeZoneTableCollection((uint)panel.Id, await multi.ReadAsync<ODMDoorTimeZoneTable>());
                        ODMUserHolidayTimeZoneTableCollection uhtz = new ODMUserHolidayTimeZoneTableCollection((uint)panel.Id, await multi.ReadAsync<ODMUserHolidayTimeZoneTable>());
                        ODMUserTimeZoneTableCollection utz = new ODMUserTimeZoneTableCollection((uint)panel.Id, await multi.ReadAsync<ODMUserTimeZoneTable>());
                        ODMDoorHolidayGroupTableCollection dhg = new ODMDoorHolidayGroupTableCollection((uint)panel.Id, await multi.ReadAsync<ODMDoorHolidayGroupTable>());
                        ODMUserHolidayGroupTableCollection uhg = new ODMUserHolidayGroupTableCollection((uint)panel.Id, await multi.ReadAsync<ODMUserHolidayGroupTable>());
                        ODMIOConfigTableCollection io = new ODMIOConfigTableCollection((uint)panel.Id, await multi.ReadAsync<ODMIOConfigTable>());
                        ODMReaderConfigTableCollection reader = new ODMReaderConfigTableCollection((uint)panel.Id, await multi.ReadAsync<ODMReaderConfigTable>());
                        ODMDoorConfigTableCollection door = new ODMDoorConfigTableCollection((uint)panel.Id, await multi.ReadAsync<ODMDoorConfigTable>());

                        // Users are read at this position to keep the result-set order, but kept
                        // raw because the collection type depends on whether the panel is an
                        // Aperio panel, which is decided only when the user table comes up.
                        var userRaw = await multi.ReadAsync<ODMUserTable>();


                        ODMDoorOTRTableCollection doorOtr = new ODMDoorOTRTableCollection((uint)panel.Id, await multi.ReadAsync<ODMDoorOTRTable>());
                        ODMPanelConfigTableCollection panelCfg = new ODMPanelConfigTableCollection((uint)panel.Id, await multi.ReadAsync<ODMPanelConfigTable>());


                        await _realtimeNotificationReporter.TableUpdateStatus(tenantId,
                            panel.CustomerId,
                            panel.PartitionId,
                            panel.PanelMacAddress,
                            ProtectorNet.Lang.ByteTables.TableUpdateProcess_GatheringTableComplete,
                            false,
                            false);

                        // The customer comes from the panel data manager rather than the tenant
                        // context opened above, and is passed to every formatter.
                        Customer customer = await _panelDataManager.FindCustomer(tenantId, panel.CustomerId);
                   
                        PanelTableVersionInfo verInfo = new PanelTableVersionInfo()
                        {
                            PanelId = (uint)panel.Id,

                            VersionNumber = versionNumber
                        };

                        // The update context is marked as processing only after all data has been
                        // gathered, so a failure while reading leaves it in its earlier state.
                        await updateContext.SetProcessing();

                        // Uses the full-update list, so the tables are written in ascending enum
                        // value order and UserNameTable and CardMappingTable are not visited.
                        foreach (DoorPanelTables table in GetDoorPanelTablesToUpdateInOrder())
                        {


                            // Reset on each pass so the validation check after the branch only
                            // sees the result of the table just written.
                            PanelSpecificTableInfo result = null;

                            if (table == DoorPanelTables.UserHolidayGroupTable)
                            {

                                // Each branch follows the same pattern: the formatter, collection
                                // and row types select how FormatAndWriteTable encodes that table,
                                // and the result is both stored in TableInfo and kept in result
                                // for validation.
                                verInfo.TableInfo.Add((int)table, result = await FormatAndWriteTable<ODMUserHolidayGroupFormatter, ODMUserHolidayGroupTableCollection, ODMUserHolidayGroupTable>
                                    (tenantId, customer, panel, versionNumber, uhg, (int) table));

                            }
                            else if (table == DoorPanelTables.IOConfigTable)
                            {
                                verInfo.TableInfo.Add((int)table, result = await FormatAndWriteTable<ODMIOConfigTableFormatter, ODMIOConfigTableCollection, ODMIOConfigTable>
                                    (tenantId, customer, panel, versionNumber, io, (int) table));
                            }
                            else if (table == DoorPanelTables.ReaderConfigTable)
                            {
                                verInfo.TableInfo.Add((int)table, result = await FormatAndWriteTable<ODMReaderConfigTableFormatter, ODMReaderConfigTableCollection, ODMReaderConfigTable>
                                    (tenantId, customer, panel, versionNumber, reader, (int)table));

                            }
                            else if (table == DoorPanelTables.UserTimeZoneTable)
                            {
                                verInfo.TableInfo.Add((int)table, result = await FormatAndWriteTable<ODMUserTimeZoneTableFormatter, ODMUserTimeZoneTableCollection, ODMUserTimeZoneTable>
                                    (tenantId, customer, panel, versionNumber, utz, (int)table));
                            }
                            else if (table == DoorPanelTables.DoorHolidayGroupTable)
                            {
                                verInfo.TableInfo.Add((int)table, result = await FormatAndWriteTable<ODMDoorHolidayGroupTableFormatter, ODMDoorHolidayGroupTableCollection, ODMDoorHolidayGroupTable>
                                    (tenantId, customer, panel, versionNumber, dhg, (int)table));
                            }
                            else if (table == DoorPanelTables.UserHolidayTimeZoneTable)
                            {
                                verInfo.TableInfo.Add((int)table, result = await FormatAndWriteTable<ODMUserHolidayTimeZoneTableFormatter, ODMUserHolidayTimeZoneTableCollection, ODMUserHolidayTimeZoneTable>
                                    (tenantId, customer, panel, versionNumber, uhtz, (int)table));
                            }
                            else if (table == DoorPanelTables.DoorConfigTable)
                            {
                                verInfo.TableInfo.Add((int)table, result = await FormatAndWriteTable<ODMDoorConfigTableFormatter, ODMDoorConfigTableCollection, ODMDoorConfigTable>
                                    (tenantId, customer, panel, versionNumber, door, (int)table));

                            }
                            else if (table == DoorPanelTables.DoorTimeZoneTable)
                            {
                                verInfo.TableInfo.Add((int)table, result = await FormatAndWriteTable<ODMDoorTimeZoneTableFormatter, ODMDoorTimeZoneTableCollection, ODMDoorTimeZoneTable>
                                    (tenantId, customer, panel, versionNumber, dtz, (int)table));
                            }
                            else if (table == DoorPanelTables.DoorHolidayTimeZoneTable)
                            {
                                verInfo.TableInfo.Add((int)table, result = await FormatAndWriteTable<ODMDoorHolidayTimeZoneTableFormatter, ODMDoorHolidayTimeZoneTableCollection, ODMDoorHolidayTimeZoneTable>
                                    (tenantId, customer, panel, versionNumber, dhtz, (int)table));
                            }
                            else if (table == DoorPanelTables.UserTable)
                            {

                                // Both user branches wrap the same raw rows; only the collection
                                // and formatter types differ, so the Aperio choice changes the
                                // encoding and not the data read.
                                if (panel.Is().Aperio())
                                {
                                    ODMAperioUserTableCollection user = new ODMAperioUserTableCollection((uint)panel.Id, userRaw);


                                    verInfo.TableInfo.Add((int)table, result = await FormatAndWriteTable<ODMAperioUserTableFormatter, ODMAperioUserTableCollection, ODMUserTable>
                                        (tenantId, customer, panel, versionNumber, user, (int)table));
                                }
                                else
                                {
                                    ODMUserTableCollection user = new ODMUserTableCollection((uint)panel.Id, userRaw);


                                    verInfo.TableInfo.Add((int)table, result = await FormatAndWriteTable<ODMUserTableFormatter, ODMUserTableCollection, ODMUserTable>
                                        (tenantId, customer, panel, versionNumber, user, (int)table));

                                }
                            }
                            else if (table == DoorPanelTables.UserNameTable)
                            {
                                // This branch reads the next result set from the reader at the
                                // time it runs instead of reusing the users read earlier.
                                ODMUserTableCollection user = new ODMUserTableCollection((uint)panel.Id, await multi.ReadAsync<ODMUserTable>());
                                verInfo.TableInfo.Add((int)table, result = await FormatAndWriteTable<ODMUserNameTableFormatter, ODMUserTableCollection, ODMUserTable>
                                    (tenantId, customer, panel, versionNumber, user, (int)table));
                            }
                            else if (table == DoorPanelTables.PanelConfigTable)
                            {

                                verInfo.TableInfo.Add((int)table, result = await FormatAndWriteTable<ODMPanelConfigTableFormatter, ODMPanelConfigTableCollection, ODMPanelConfigTable>
                                    (tenantId, customer, panel, versionNumber, panelCfg, (int)table));

                            }
                            else if (table == DoorPanelTables.DoorOTZTable)
                            {
                                verInfo.TableInfo.Add((int)table, result = await FormatAndWriteTable<ODMDoorOTRTableFormatter, ODMDoorOTRTableCollection, ODMDoorOTRTable>
                                    (tenantId, customer, panel, versionNumber, doorOtr, (int)table));
                            }
                            else
                            {
                                // Reached for any enum member with no branch here, which ends the
                                // whole build through the catch block.
                                throw new InvalidOperationException($"Unknown table type for panel {panel.Name} of {table}");
                            }

                            // A null result is treated as passing; only a result that reports
                            // itself invalid stops the run.
                            if (result != null && !result.IsValid)
                            {
                                // The message names the table and the first non-success validation
                                // message; the first flag is passed as true here, unlike the
                                // progress messages.
                                await _realtimeNotificationReporter.TableUpdateStatus(tenantId,
                                panel.CustomerId,
                                panel.PartitionId,
                                panel.PanelMacAddress,
                                string.Format(ProtectorNet.Lang.ByteTables.TableUpdateProcess_TableValidateFailed, table, result.ValidationResults.Where(a => a != ValidationResult.Success).First().ErrorMessage),
                                true,
                                false);

                                // Delete any stored tables that failed to validate..
                                await this.ClearStoredTables(tenantId, (uint)panel.Id);
                                //.. And stop the process
                                break;
                            }
                        }

                        // Returned both after a full run and after a validation failure, in which
                        // case it holds entries only up to and including the failing table while
                        // the stored tables have already been cleared.
                        return verInfo;
                    }
                }
            }
            catch(Exception ex)
            {
                // Every failure inside the scope, including validation-independent formatter or
                // database errors, is logged once here before being passed on to the caller.
                _log.LogError(ex, "Table Error");

                throw ex;
            }

        }

        /// <summary>
        /// Enumerates only the top level of the directory, since EnumerateFiles with just a pattern
        /// does not recurse, and awaits the callback for each file in turn, so one file finishes
        /// before the next starts and an exception stops the loop.
        /// </summary>
        private async Task ExectutePerFile(DirectoryInfo startingDirectory,
            string pattern,
            Func<FileInfo, Task> toExecute)
        {
            foreach (FileInfo file in startingDirectory.EnumerateFiles(pattern))
            {
                await toExecute(file);
            }
        }

        /// <summary>
        /// Resolves the byte table folder, with the tenant id as a subfolder name in multi-tenant
        /// mode, and calls the callback only if it exists; when it is missing the callback is
        /// skipped and the method completes normally, so callers see a no-op.
        /// </summary>
        private async Task EnsureDirectoryExists(Guid tenantId,
            Func<DirectoryInfo, Task> toExecute)
        {
            DirectoryInfo dir = new DirectoryInfo(_multiTenantConfigurationManager.MultiTenantMode ? Path.Combine( this.ByteTablePath, tenantId.ToString()) : this.ByteTablePath);

            if (!dir.Exists)
            {
                _log.LogDebug("Directory {0} doesnt exist", dir);
                return;
            }

            await toExecute(dir);
        }
        /// <summary>
        /// With silent true any delete error is logged and swallowed; with silent false it is
        /// logged and rethrown, so callers choose whether one failed file stops their loop.
        /// </summary>
        private async Task DeleteFile(FileInfo file, bool silent)
        {
            try
            {
                _log.LogDebug("Deleting File {0}", file.FullName);
                // The synchronous delete is run on a task so the caller can await it; the
                // exception from the delete surfaces through the await into the catch below.
                await Task.Factory.StartNew(() => file.Delete());
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error Deleting File {0}, Ignore {1}", file.FullName, silent);

                if (!silent)
                    throw ex;
            }
        }



        /// <summary>
        /// Packs the date fields into 32 bits, from the high end: year in 6 bits, month 4, day 5,
        /// hour 5, minute 6 and second 6, with no overlap, so later times within the same 64-year
        /// span compare as larger numbers. The components are used as given, with no conversion to
        /// UTC.
        /// </summary>
        private uint GenerateVersionNumber(DateTime versionDate)
        {
            var utc = versionDate;

            // Only the low 6 bits of the year survive, so years that differ by 64 give the same
            // field; for example, a year of 64 masks to 0.
            uint version = (uint)((utc.Year & 0x3F) << 26);
            // Month 12 becomes 12 shifted by 22, occupying bits 22 to 25; the day field below sits
            // in bits 17 to 21.
            version |= (uint)((utc.Month & 0xF) << 22);
            version |= (uint)((utc.Day & 0x1F) << 17);
            version |= (uint)((utc.Hour & 0x1F) << 12);
            version |= (uint)((utc.Minute & 0x3F) << 6);
            // Seconds 0 to 59 fit the 6 low bits unchanged, for example 59 adds 59.
            version |= (uint)((utc.Second & 0x3F));

            return version;
        }

        /// <summary>
        /// Keeps the enum members whose bits are all set in selected and sorts them by value;
        /// because HasFlag of a zero value is true, a member equal to zero would be included for
        /// any selection.
        /// </summary>
        private static IOrderedEnumerable<DoorPanelTables> GetDoorPanelTablesToUpdateInOrder(DoorPanelTables selected)
        {
            return Enum.GetValues(typeof(DoorPanelTables))
                    .OfType<DoorPanelTables>()
                    .Where(a => selected.HasFlag(a))
                    .OrderBy(a => (int)a);
        }
        /// <summary>
        /// Used by the full update, which writes every table except UserName and the card mapping table (which
        /// the panel's table query does not read and GetPanelData has no branch for).
        /// </summary>
        private static IOrderedEnumerable<DoorPanelTables> GetDoorPanelTablesToUpdateInOrder()
        {
            return Enum.GetValues(typeof(DoorPanelTables))
                    .OfType<DoorPanelTables>()
                    .Where(a => a != DoorPanelTables.UserNameTable && a != DoorPanelTables.CardMappingTable)
                    .OrderBy(a => (int)a);
        }
        
        /// <summary>
        /// The list's written order does not matter, because the result is sorted by enum value;
        /// adding a table only requires listing it.
        /// </summary>
        private static IOrderedEnumerable<PRSMasterTables> GetPRSIOPanelTablesToUpdateInOrder()
        {
            List<PRSMasterTables> updateTablesIO = new List<PRSMasterTables>
            {
                PRSMasterTables.Panel_CFG_Table,


                PRSMasterTables.Device_CFG_Bundle_Table,

                



                PRSMasterTables.Door_OTZ_Table
                
            };


            return updateTablesIO.OrderBy(a => (int)a);
        }
        /// <summary>
        /// Elevator panels get the user, time zone, holiday and panel configuration tables but,
        /// unlike the door list, not the device configuration bundle.
        /// </summary>
        private static IOrderedEnumerable<PRSMasterTables> GetPRSElevatorPanelTablesToUpdateInOrder()
        {
            List<PRSMasterTables> updateTablesIO = new List<PRSMasterTables>
            {
                PRSMasterTables.User_Table,


                PRSMasterTables.User_TZ_Table,

                PRSMasterTables.User_HTZ_Table,

                PRSMasterTables.Door_TZ_Table,

                PRSMasterTables.Door_HTZ_Table,

                PRSMasterTables.User_HG_Table,

                PRSMasterTables.Device_HG_Table,

                PRSMasterTables.Panel_CFG_Table,



                PRSMasterTables.Door_OTZ_Table

            };


            return updateTablesIO.OrderBy(a => (int)a);
        }

        /// <summary>
        /// The door panel list is the union of the elevator list and the device configuration
        /// bundle, again returned in enum value order.
        /// </summary>
        private static IOrderedEnumerable<PRSMasterTables> GetPRSDoorPanelTablesToUpdateInOrder()
        {
            List<PRSMasterTables> updateTablesIO = new List<PRSMasterTables>
            {
                PRSMasterTables.User_Table,

                PRSMasterTables.User_TZ_Table,

                PRSMasterTables.User_HTZ_Table,

                PRSMasterTables.Door_TZ_Table,

                PRSMasterTables.Door_HTZ_Table,

                PRSMasterTables.User_HG_Table,

                PRSMasterTables.Device_HG_Table,




                PRSMasterTables.Panel_CFG_Table,

                PRSMasterTables.Device_CFG_Bundle_Table,
                




                PRSMasterTables.Door_OTZ_Table


            };


            return updateTablesIO.OrderBy(a => (int)a);
        }

        /// <summary>
        /// Same flag filtering as the door panel overload, applied to elevator tables.
        /// </summary>
        private static IOrderedEnumerable<ElevatorPanelTables> GetElevatorPanelTablesToUpdateInOrder(ElevatorPanelTables selected)
        {
            return Enum.GetValues(typeof(ElevatorPanelTables))
                    .OfType<ElevatorPanelTables>()
                    .Where(a => selected.HasFlag(a))
                    .OrderBy(a => (int)a);
        }
        /// <summary>
        /// Unlike the door panel full list, no elevator table is excluded; every enum member is
        /// returned in value order.
        /// </summary>
        private static IOrderedEnumerable<ElevatorPanelTables> GetElevatorPanelTablesToUpdateInOrder()
        {
            return Enum.GetValues(typeof(ElevatorPanelTables))
                    .OfType<ElevatorPanelTables>()
                    .OrderBy(a => (int)a);
        }

        /// <summary>
        /// Returns every IO panel table in ascending enum value order.
        /// </summary>
        private static IOrderedEnumerable<IOPanelTables> GetIOPanelTablesToUpdateInOrder()
        {
            return Enum.GetValues(typeof(IOPanelTables))
                    .OfType<IOPanelTables>()
                    .OrderBy(a => (int)a);
        }


        public partial class PerFileContext
        {
            /// <summary>
            /// Starts false and can only be changed from inside the class, so per-file callbacks
            /// read it but cannot set it themselves.
            /// </summary>
            public bool IsCancelled { get; private set; } = false;
        }
    }
}
