/*
 * Builds the byte tables for one deployed panel at a given version number and collects them into a
 * PanelTableVersionInfo. Ten shared table processors run concurrently and must all finish before
 * the four cached collections are read back from the update context's cache. Each of the panel
 * model's master tables is then processed one at a time. The results are keyed by device index and
 * turned into per-label entry counts and sizes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ProtectorNet.AD.Abstract;
using ProtectorNet.ByteTable;
using Dapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.CacheTools;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.StatusManager.Abstract;
using String = System.String;

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// Handles the bulding of ByteTables for a specific Panel.
    /// </summary>
    public partial class ByteTableDirectorDeployed:IByteTableDirector
    {
        /// <summary>
        /// Returns null instead of throwing whenever any step fails, so callers should treat null
        /// as "no tables for this version".
        /// </summary>
        async Task<PanelTableVersionInfo?> IByteTableDirector.MakeByteTablesForDeployed(Guid tenantId,
            IPanelUpdateContext updateContext, Db.IOPanel panel, IPanelModel panelModel, uint versionNumber)
        {
            // The scope is disposed when the method exits. All work using the locator is awaited
            // inside the try, so the scope outlives every processor.
            using var scope = TalsaTecServices.TenancyProvider.ServiceProvider().CreateScope();
            var locator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();

            
            try
            {
                // Step 1: Extract tables that are used by all panels of this table and are not cached.
                Task[] panelProcessors = new[]
                {
                    ProcessInputHolidayTimeZoneTables(locator, updateContext,versionNumber),
                    ProcessOutputHolidayTimeZoneTables(locator,updateContext,versionNumber),
                    ProcessInputConfigTables(locator,updateContext,versionNumber),
                    ProcessOutputConfigTables(locator,updateContext,versionNumber),
                    ProcessInputTimeZoneTables(locator,updateContext,versionNumber),
                    ProcessOutputTimeZoneTables(locator,updateContext,versionNumber),
                    ProcessPanelConfigTables(locator,updateContext,versionNumber),
                    ProcessDoorConfigTables(locator,updateContext,versionNumber),
                    ProcessInputHolidayGroupTables(locator,updateContext,versionNumber),
                    ProcessOutputHolidayGroupTables(locator,updateContext,versionNumber)
                };
                
                // Wait for the panel processors to complete.
                await Task.WhenAll(panelProcessors);

                // partedArray is later indexed by position alongside a second call to
                // GetPanelMasterTables, so both calls must yield the same tables in the same
                // order.
                var partedArray = panelModel.GetPanelMasterTables(); //separate to device specific
                var panelProcessorTables = partedArray.ToList();

                // Preload collections.
                var combinedConfig = updateContext.TableCollectionCache
                    .Get<PRSCombinedConfigTableCollection>(TableNames.PRSCombinedConfig)!;
                // The null-forgiving operator only silences the compiler; nothing here checks at
                // run time that these collections exist in the cache.
                var doorConfig = updateContext.TableCollectionCache.Get<PRSDDoorConfigTableCollection>(TableNames.PRSDDoorConfig)!;
                var doorAction = updateContext.TableCollectionCache.Get<PRSDActionTableCollection>(TableNames.PRSDAction)!;
                var holidayTimeZones = updateContext.TableCollectionCache
                    .Get<PRSDeviceHolidayGroupTableCollection>(TableNames.DeviceHolidayGroupTable)!;

                // Dictionary.Add throws on a repeated DeviceIndex. That exception reaches the
                // catch below and makes the whole method return null.
                var workerResults = new Dictionary<int, PanelSpecificTableInfo>();
                
                //individual by panel
                foreach (var pTable in panelProcessorTables)
                {
                    // Runs sequentially and synchronously per master table, and every call shares
                    // the same combinedConfig instance.
                    var pResult = ProcessPanelMasterTable(locator, versionNumber, updateContext, panel, panelModel, pTable,
                        combinedConfig);
                    
                    workerResults.Add(pResult.DeviceIndex, pResult);
                }

                var table = new PanelTableVersionInfo();

                // Add the configuration tables.
                table.Add(combinedConfig);
                table.Add(doorConfig);
                table.Add(doorAction);
                table.Add(holidayTimeZones);

                // Add in the counts for the values that were generated.
                var offsetCounter = 0;
                
                foreach (var part in panelModel.GetPanelMasterTables())
                {
                    // The indexer throws if a device index was not produced in the first loop.
                    // Tables whose ActorTable is null add no count or size but still advance
                    // offsetCounter.
                    if (workerResults[part.DeviceIndex].ActorTable != null)
                    {
                        
                        // Example: with three master tables where only the second has a null
                        // ActorTable, offsetCounter runs 0, 1, 2 and labels are added for
                        // positions 0 and 2 only.
                        table.PanelTableCountInfo.Add(partedArray[offsetCounter].GetMasterTableLabel(),
                            workerResults[part.DeviceIndex].EntryCount);
                        table.PanelTableSizeInfo.Add(partedArray[offsetCounter].GetMasterTableLabel(),
                            workerResults[part.DeviceIndex].FullSize);
                    }

                    offsetCounter++;
                }

                return table;
            }
            catch (Exception ex)
            {
                // The logger is resolved only on failure. The customer id is included in the
                // message only when updateContext has one.
                var logger = await TalsaTecServices.ServiceProvider.GetRequiredLoggingService();
                if (updateContext.Customer != null)
                {
                    // The message template has three placeholders, so ex is supplied as the value
                    // for {Struct} rather than as a separate exception argument.
                    logger.NoConsoleKet().LogError(LogItemIds.ByteTableDeployed,
                        "Byte tables for deployed Actor Invalid ({Customer}-{Panel}).\r\n\t{Struct}", updateContext.Customer.Id, panel.Id, ex);
                }
                else
                {
                    logger.NoConsoleKet().LogError(LogItemIds.ByteTableDeployed,
                        "Byte tables for deployed Actor Invalid ({Panel}).\r\n\t{Struct}", panel.Id, ex);
                }
                // Any exception, including one thrown by a single processor or master table,
                // discards the partly built table.
                return null;
            }
        }
    }
}
