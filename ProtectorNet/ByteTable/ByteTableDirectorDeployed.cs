/*
 * Builds, stores, sends and clears per-tenant configuration table files for panels. Generation
 * first gives each installed panel a cached per-panel update context and marks it generating. It
 * then processes panels in descending update priority, generates a versioned table set and, if
 * asked, sends it to the live panel session. Afterwards it clears pending-change flags per
 * customer and partition. The cache key "ByteTableDirector::PanelCache::{id}" is shared by
 * generation, sending and ClearUpdatingState, so all three see the same context for a panel.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ProtectorNet.CacheTools;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.ByteTables;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.CommonActors;
using ProtectorNet.Database.SQL;
using ProtectorNet.Notifications;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ProtectorNet.ByteTable
{
    public partial class ByteTableDirectorDeployed : IByteTableDirector
    {
        /// <summary>
        /// Every dependency is injected once and kept for the lifetime of the director.
        /// </summary>
        private readonly IDatabaseOperations _dbOperations;
        private readonly ILogger<ByteTableDirectorDeployed> _log;
        private readonly NotificationFactory _notificationFactory;
        private readonly INotificationManager _notificationManager;
        private readonly IPanelChangeTracker _panelChangeTracker;
        private readonly IPanelDataManager _panelDataManager;
        private readonly IPanelStateManager _panelStateManager;
        private readonly IRealtimeNotificationReporter _realtimeNotificationReporter;
        private readonly IServiceProvider _serviceProvider;
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
        private readonly ITenantCacheClient _tenantCacheClient;
        private readonly ITimeProvider _timeProvider;
        private readonly IPanelModelManager _panelModelManager;
        private readonly IPathLocator _pathLocator;
        private readonly ByteTableOptions _byteTableOptions;
        private static readonly SemaphoreSlim _panelStateLock = new SemaphoreSlim(1, 1);
        private readonly UserConflictMerger _userConflictMerger;
        private readonly DuplicatePINTableProcessor _duplicatePINTableProcessor;

        /// <summary>
        /// Fixed sizes and markers for the stored table file layout; FILE_EXTENSION is the suffix
        /// every file search here matches.
        /// </summary>
        private const int FILE_HEADER_LENGTH = 16;
        private const int FILE_PACKET_HEADER_LENGTH = 32;
        private const byte FILE_EMPTY_BYTE = 255;
        private const string FILE_EXTENSION = "prt";
        /// <summary>
        /// Root data folder under the web server path.
        /// </summary>
        public string ByteTablePath => Path.Combine(_pathLocator.WebServerPath, "data");

        public ByteTableDirectorDeployed(
                ILogger<ByteTableDirectorDeployed> log,
                IServiceScopeFactory serviceScopeFactory,
                IServiceProvider serviceProvider,
                IDatabaseOperations dbOperations,
                IRealtimeNotificationReporter realtimeNotificationReporter,
                IPanelDataManager panelDataManager,
                IPanelChangeTracker panelChangeTracker,
                IPanelStateManager panelStateManager,
                INotificationManager notificationManager,                
                ITimeProvider timeProvider,                
                NotificationFactory notificationFactory, 
                ITenantCacheClient tenantCacheClient,
                IMultiTenantConfigurationManager multiTenantConfigurationManager,
                IPanelModelManager panelModelManager,
                IPathLocator pathLocator,         
                ByteTableOptions byteTableOptions,
                UserConflictMerger userConflictMerger,
                DuplicatePINTableProcessor duplicatePINTableProcessor)
        {

            _multiTenantConfigurationManager = multiTenantConfigurationManager;
            _notificationFactory = notificationFactory;
            _tenantCacheClient = tenantCacheClient;
            _notificationManager = notificationManager;
            _serviceScopeFactory = serviceScopeFactory;
            _realtimeNotificationReporter = realtimeNotificationReporter;
            _panelChangeTracker = panelChangeTracker;
            _panelStateManager = panelStateManager;
            _panelDataManager = panelDataManager;
            _serviceProvider = serviceProvider;
            _panelModelManager = panelModelManager;
            
            _timeProvider = timeProvider;
            _dbOperations = dbOperations;
            _log = log;
            _pathLocator = pathLocator;
            _byteTableOptions = byteTableOptions;
            _userConflictMerger = userConflictMerger;
            _duplicatePINTableProcessor = duplicatePINTableProcessor;
        }

        /// <summary>
        /// A file is deleted only when its base name is a decimal panel id followed by '_', as the
        /// stored tables are named. For example, panelIds {12} deletes "12_0000.prt" but leaves
        /// "120_0000.prt". An empty panelIds array deletes nothing.
        /// </summary>
        public async Task ClearStoredTables(Guid tenantId, params uint[] panelIds)
        {
            _log.LogDebug("ClearStoredTables called for tenant {0} with panelIds {1}", tenantId, string.Join(",", panelIds.Select(a => a.ToString())));
            await EnsureDirectoryExists(tenantId, async dir =>
            {
                await ExectutePerFile(dir, $"*.{FILE_EXTENSION}", async file =>
                {
                    var fileId = Path.GetFileNameWithoutExtension(file.Name);
                    // The id list is converted to strings again for every file, so matching is
                    // a text comparison of the name's start, not numeric.
                    if (panelIds.Any(a => fileId.StartsWith(a + "_")))
                    {
                        _log.LogDebug("Deleting file - {0} - because it matches a panelIds", file.Name);
                        await DeleteFile(file, false);
                    }
                    else _log.LogDebug("Not deleting file - {0} - because it does not match a panelIds", file.Name);
                });
            });
        }

        /// <summary>
        /// Deletes every stored table file in the tenant's directory, whatever panel it belongs to.
        /// </summary>
        public async Task ClearAllStoredTables(Guid tenantId)
        {
            _log.LogDebug("ClearAllStoredTables called for tenant {0}", tenantId);

            await EnsureDirectoryExists(tenantId, async dir =>
            {
                await ExectutePerFile(dir, $"*.{FILE_EXTENSION}", async file =>
                {
                    await DeleteFile(file, true);
                });
            });
        }

        /// <summary>
        /// Runs in two phases. The first loop claims each panel's context, and the parallel pass
        /// then generates and optionally sends. Pending changes are cleared only after the parallel
        /// pass returns.
        /// </summary>
        public async Task GenerateTablesForPanel(Guid tenantId, bool autoSend, bool forceSend, params HardwarePanel[] panels)
        {
            var updateList = new List<Tuple<HardwarePanel, IPanelUpdateContext>>();
            var notGenerated = new ConcurrentBag<HardwarePanel>();

            foreach (var panel in panels)
            {
                // Panels that are not installed get no context, no generation and no change
                // clearing.
                if (!panel.Installed) continue;

                var cacheEntryLabel = $"ByteTableDirector::PanelCache::{panel.Id}";

                // The context is cached per tenant and panel, so a context still busy from an
                // earlier call is found again here and blocks a new update.
                var context = _tenantCacheClient.GetOrAdd(tenantId, cacheEntryLabel,
                        () => ActivatorUtilities.CreateInstance<PanelUpdateContext>(_serviceProvider,
                                panel.PanelMacAddress, panel.Id, panel.FirmwareOutOfDate)
                    );

                // These flags are refreshed on every call because a cached context may hold values
                // from an earlier request.
                context.FirmwareUpToDate = !panel.FirmwareOutOfDate;
                context.ForceSend = forceSend;

                bool canUpdate;
                await _panelStateLock.WaitAsync();
                try
                {
                    canUpdate = context.CanUpdate;
                    if (canUpdate) await context.SetGenerating();
                }
                finally
                {
                    _panelStateLock.Release();
                }

                // A busy panel is only reported to the live view and left out of updateList; it is
                // not queued for later.
                if (!canUpdate)
                {
                    notGenerated.Add(panel);
                    await _realtimeNotificationReporter.TableUpdateStatus(tenantId, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress,
                            string.Format(ByteTables.TableUpdateProcess_Generate_PanelBusy, context.State), true, false);                    
                }
                else
                {
                    // The context is marked generating before any table work starts, so it reads
                    // as busy until the finally block below completes it.
                    updateList.Add(new Tuple<HardwarePanel, IPanelUpdateContext>(panel, context));                    
                }
            }            

            // A configured value of -1 means one slot per processor; for example, 8 logical
            // processors give a batch size of 8.
            var batchSize = _byteTableOptions.UpdateBatchSize;
            if (batchSize == -1) batchSize = Environment.ProcessorCount;

            // Sorting by UpdatePriority descending lets higher-priority panels start first.
            await AsyncHelpers.ForEachAsync(updateList.OrderByDescending(a => a.Item1.UpdatePriority), batchSize, async panel =>
            {
                // The work runs on a thread-pool thread, whose priority is changed below. That
                // thread is reset to Normal in finally because pool threads are reused by
                // unrelated work.
                await Task.Run(async () =>
                {
                    var priorityThread = Thread.CurrentThread;
                    try
                    {
                        try
                        {
                            // ADA-2593 - Adjust the thread priority for table generation according to the panel's update priority
                            if (panel.Item1.UpdatePriority > Controllers.Gen1.Abstract.PanelUpdatePriority.Normal)
                                Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;
                            else if (panel.Item1.UpdatePriority < Controllers.Gen1.Abstract.PanelUpdatePriority.Normal)
                                Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;

                            var panelModel = await _panelModelManager.FindPanelModel(panel.Item1.PanelModel);

                            // The table version number is derived from the current time from the
                            // injected time provider.
                            var tablesCreated = await StartTableGeneration(tenantId, GenerateVersionNumber(_timeProvider.Now()), panel.Item2, panel.Item1, panelModel);
                            if (!tablesCreated) notGenerated.Add(panel.Item1);

                            // Sending needs both autoSend and a successful generation. An offline
                            // panel, with no Gen1 session found, is completed and reported as a
                            // failed send.
                            if (autoSend & tablesCreated)
                            {
                                var panelSession = await _panelStateManager.FindPanel<IGen1PanelSession>(tenantId, panel.Item1.PanelMacAddress);
                                if (panelSession != null)
                                {
                                    await SendStoredTables(tenantId, forceSend, panelSession);
                                }
                                else
                                {
                                    await panel.Item2.SetComplete();
                                    await _realtimeNotificationReporter.TableUpdateStatus(tenantId, panel.Item1.CustomerId, panel.Item1.PartitionId, panel.Item1.PanelMacAddress, ByteTables.TableUpdateProcess_Comm_SendFailedPanelOffline, true, false);
                                }
                            }
                            else
                            {
                                // This branch runs when autoSend is false or no tables were
                                // created. Tables made without sending stay stored for the panel's
                                // next login; only a failed generation without autoSend removes the
                                // panel's stored files, whose names start with the panel id.
                                if (!autoSend && !tablesCreated) await ClearStoredTables(tenantId, (uint) panel.Item1.Id);                                    
                                await panel.Item2.SetComplete();                                
                            }
                        }
                        catch (Exception ex)
                        {
                            _log.LogError(ex, "Byte Table Error");
                            // The error is logged and rethrown, so it reaches ForEachAsync; the
                            // finally block still runs first.
                            throw ex;
                        }
                    }
                    finally
                    {
                        // ADA-2593
                        priorityThread.Priority = ThreadPriority.Normal;
                        // The context is always marked complete here, even after a successful send
                        // or an earlier SetComplete, so it never stays in the generating state.
                        await panel.Item2.SetComplete();
                    }
                });
            });



            // Change clearing is skipped entirely when no change tracker was supplied.
            if (_panelChangeTracker != null) // ADA-2909 - In some circumstances the Panel Change tracker can be null
            {
                // Distinct customer and partition pairs are taken from installed panels, so a
                // partition with several panels is checked and cleared once.
                var partIds = panels.Where(a => a.Installed).Select(a => new { a.CustomerId, PartitionId = a.PartitionId }).Distinct()
                    .Where(a => !notGenerated.Any(n => n.CustomerId == a.CustomerId && n.PartitionId == a.PartitionId));

                foreach (var pId in partIds)
                    if (await _panelChangeTracker.ChangesPending(tenantId, pId.PartitionId))
                        await _panelChangeTracker.ClearChanges(tenantId, pId.CustomerId, pId.PartitionId);
            }
        }

        /// <summary>
        /// Uses the same cache key format as generation and sending. If no entry exists for the
        /// panel, nothing happens.
        /// </summary>
        public async Task ClearUpdatingState(Guid tenantId, uint panelId)
        {
            var cacheEntryLabel = $"ByteTableDirector::PanelCache::{panelId}";

            var cacheEntry = _tenantCacheClient.Get<IPanelUpdateContext>(tenantId, cacheEntryLabel);
            if (cacheEntry != null)
                await cacheEntry.SetComplete();
        }

        /// <summary>
        /// Works on copies of the panel's table files in a temporary directory, so the stored files
        /// are not altered by duplicate-PIN and conflict processing. Returns null if the processing
        /// branch never runs.
        /// </summary>
        public async Task<PanelTableVersionInfo> GetLatestTableVersions(Guid tenantId, uint panelId)
        {
            _log.LogDebug("GetLatestTableVersions called for Tenant {0} and panel {1}", tenantId, panelId);
            PanelTableVersionInfo verInfo = null;

            await EnsureDirectoryExists(tenantId, async dir =>
            {
                DirectoryInfo temp;
                // The lock file name combines the class and method names, so concurrent version
                // lookups in the same tenant directory are serialized.
                using (var session = await dir.LockFile($".{GetType().Name}_{nameof(GetLatestTableVersions)}"))
                {
                    await LoadTempDirectory(dir, async (tempDir, setupComplete) =>
                    {
                        // On the setup pass each matching file is copied into the temp directory,
                        // and the update-sent flag is set on the copy. On the later pass the
                        // copies are processed and read.
                        if (!setupComplete)
                        {
                            // The per-file callback does its work synchronously and returns an
                            // already completed task.
                            ExectutePerFile(dir, $"{panelId}*.{FILE_EXTENSION}", tableFile =>
                            {
                                var tablePath = Path.Combine(tempDir.FullName, tableFile.Name);
                                // File.Copy is called without overwrite, so it throws if the temp
                                // directory already holds a file with that name.
                                File.Copy(tableFile.FullName, tablePath);
                                ChangeUpdateSentFlagIfFileVersionNumberIs(DateTimeOffset.MinValue, tablePath, true);
                                return Task.CompletedTask;
                            });
                        }
                        else
                        {
                            // Extract just the PinTable
                            var pTableInfo = new FileInfo(Path.Combine(tempDir.FullName, $"{panelId}_0000.prt"));
                            if (pTableInfo.Exists)
                                await _duplicatePINTableProcessor.ProcessDuplicatePINTable(pTableInfo);

                            // Conflict processing is limited to this single panel id.
                            await _userConflictMerger.ProcessUserConflicts(this, tempDir, new List<int> { (int)panelId });

                            // Load the temp dir's version data
                            verInfo = new PanelTableVersionInfo((int)panelId, tempDir);
                        }
                    });

                    // The temp directory reference is taken while the lock is held. It is deleted
                    // only after the lock is released.
                    temp = session.SyncObject;
                }

                if (temp.Exists) Directory.Delete(temp.FullName, true);
            });

            return verInfo;
        }

        /// <summary>
        /// Each panel gets a fresh context that replaces any cached one. CanSend is therefore
        /// judged on the new context, not on one left busy by generation.
        /// </summary>
        public async Task SendStoredTables(Guid tenantId, bool forceSend, params IGen1PanelSession[] panels)
        {
            foreach (var panel in panels)
            {
                // The third argument is the inverse of FirmwareCurrent, matching the out-of-date
                // flag passed during generation.
                IPanelUpdateContext context = ActivatorUtilities.CreateInstance<PanelUpdateContext>(_serviceProvider, panel.MacAddress, (int)panel.PanelId, !panel.FirmwareCurrent);
                context.ForceSend = forceSend;

                var cacheEntryLabel = $"ByteTableDirector::PanelCache::{panel.PanelId}";
                _tenantCacheClient.Set(tenantId, cacheEntryLabel, context);

                // A panel with old firmware is cancelled and reported before any send is
                // attempted.
                if (!panel.FirmwareCurrent)
                {
                    await context.Cancel();
                    await _realtimeNotificationReporter.TableUpdateStatus(tenantId, panel.CustomerId, panel.PartitionId, panel.MacAddress, ByteTables.TableUpdateProcess_Comm_SendFailedPanelOutOfDate, true, false);
                }
                else if (!context.CanSend)
                {
                    await _realtimeNotificationReporter.TableUpdateStatus(tenantId, panel.CustomerId, panel.PartitionId, panel.MacAddress, string.Format(ByteTables.TableUpdateProcess_Send_PanelBusy, context.State), true, false);
                }
                else
                {
                    await context.SetSending();
                    try
                    {
                        // The panel family picks the ordered table list to send. A PRS panel that
                        // is none of door, elevator or IO gets no send and no status report.
                        if (panel.Is().ELEV64())
                        {
                            await _realtimeNotificationReporter.TableUpdateStatus(panel.TenantId, panel.CustomerId, panel.PartitionId, panel.MacAddress.ToUpper(), ByteTables.TableUpdateProcess_Comm_SendingData, false, false);
                            await SendUpdateRequestToPanel(context, panel, GetElevatorPanelTablesToUpdateInOrder(), forceSend);
                        }
                        else if (panel.Is().IO64())
                        {
                            await _realtimeNotificationReporter.TableUpdateStatus(panel.TenantId, panel.CustomerId, panel.PartitionId, panel.MacAddress.ToUpper(), ByteTables.TableUpdateProcess_Comm_SendingData, false, false);
                            await SendUpdateRequestToPanel(context, panel, GetIOPanelTablesToUpdateInOrder(), forceSend);
                        }
                        else if (panel.Is().ODMSeries())
                        {
                            await _realtimeNotificationReporter.TableUpdateStatus(panel.TenantId, panel.CustomerId, panel.PartitionId, panel.MacAddress.ToUpper(), ByteTables.TableUpdateProcess_Comm_SendingData, false, false);
                            await SendUpdateRequestToPanel(context, panel, GetDoorPanelTablesToUpdateInOrder(), forceSend);
                        }
                        else if (panel.Is().PRS())
                        {
                            if (panel.Is().Door())
                            {
                                await _realtimeNotificationReporter.TableUpdateStatus(panel.TenantId, panel.CustomerId, panel.PartitionId, panel.MacAddress.ToUpper(), ByteTables.TableUpdateProcess_Comm_SendingData, false, false);
                                await SendUpdateRequestToPanel(context, panel, GetPRSDoorPanelTablesToUpdateInOrder(), forceSend);
                            }
                            else if (panel.Is().Elevator())
                            {
                                await _realtimeNotificationReporter.TableUpdateStatus(panel.TenantId, panel.CustomerId, panel.PartitionId, panel.MacAddress.ToUpper(), ByteTables.TableUpdateProcess_Comm_SendingData, false, false);
                                await SendUpdateRequestToPanel(context, panel, GetPRSElevatorPanelTablesToUpdateInOrder(), forceSend);
                            }
                            else if (panel.Is().IO())
                            {
                                await _realtimeNotificationReporter.TableUpdateStatus(panel.TenantId, panel.CustomerId, panel.PartitionId, panel.MacAddress.ToUpper(), ByteTables.TableUpdateProcess_Comm_SendingData, false, false);
                                await SendUpdateRequestToPanel(context, panel, GetPRSIOPanelTablesToUpdateInOrder(), forceSend);
                            }
                        }
                        else
                        {
                            await _realtimeNotificationReporter.TableUpdateStatus(panel.TenantId, panel.CustomerId, panel.PartitionId, panel.MacAddress, ByteTables.TableUpdateProcess_Comm_SendFailedPanelOutOfDate, true, false);                        
                            await context.Cancel();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are logged and the context cancelled without rethrowing, so the
                        // loop goes on to the next panel.
                        _log.LogError(ex, "Exception raised by request to update panel {0}", panel.MacAddress);
                        await context.Cancel();
                    }
                }
            }
        }
    }
}
