/*
 * Manages the byte table files stored for each panel in a tenant's directory: it deletes them,
 * reports the newest one, generates new ones and sends stored ones to connected panels. Each
 * panel's progress is held in an update context cached per tenant under the key
 * "ByteTableDirector::PanelCache::{panelId}". GenerateTablesForPanel, SendStoredTables and
 * ClearUpdatingState all read or replace that context. GenerateTablesForPanel first claims each
 * panel one at a time under a static lock. It then generates tables in parallel batches ordered by
 * priority and can hand off to SendStoredTables. SendStoredTables picks a table order from the
 * panel type.
 */
using System.Linq;
using Dapper;
using Microsoft.Extensions.Logging;
using ProtectorNet.ACE.DataManager;
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Database.SQL;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Notifications;
using PanelModelHelpers = ProtectorNet.Controllers.Gen1.Abstract.PanelModelHelpers;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.Utilities;
using System.Security.Cryptography;
using ProtectorNet.Licensing.Abstract;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.NetworkingHeleprs;


namespace ProtectorNet.ByteTable;



public partial class ByteTableDirectorDeployed : IByteTableDirector
{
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
    /// <summary>
    /// Because this semaphore is static with a count of one, it covers every instance of the class.
    /// It makes the CanUpdate check and the SetGenerating call one step, so two overlapping calls
    /// cannot both claim the same panel.
    /// </summary>
    private static readonly SemaphoreSlim _panelStateLock = new SemaphoreSlim(1, 1);

    private const int FILE_HEADER_LENGTH = 16;
    private const int FILE_PACKET_HEADER_LENGTH = 32;
    private const byte FILE_EMPTY_BYTE = 255;
    /// <summary>
    /// Builds the "*.prt" pattern that ClearAllStoredTables uses to find every stored table file of
    /// a tenant.
    /// </summary>
    private const string FILE_EXTENSION = "prt";

    /// <summary>
    /// The path is recomputed on every read by joining the locator's web server path with a "data"
    /// folder.
    /// </summary>
    public string ByteTablePath => Path.Combine(_pathLocator.WebServerPath, "data");

    /// <summary>
    /// Only stores the injected dependencies; nothing is checked for null, so a missing dependency
    /// fails only when it is first used.
    /// </summary>
    public ByteTableDirectorDeployed(ILogger<ByteTableDirectorDeployed> log,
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
        ITenantCacheClient tenantCacheClient, IMultiTenantConfigurationManager multiTenantConfigurationManager,
        IPanelModelManager panelModelManager,
        IPathLocator pathLocator,
        ByteTableOptions byteTableOptions)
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
    }

    /// <summary>
    /// Deletes the stored files of each given panel within the tenant directory supplied by
    /// EnsureDirectoryExists. An empty panelIds array only logs and runs the callback with nothing
    /// to delete.
    /// </summary>
    public async Task ClearStoredTables(Guid tenantId, params uint[] panelIds)
    {
        // Panel ids are joined with commas for the log; for ids 3 and 7 it logs "3,7".
        _log.LogDebug("ClearStoredTables called for tenant {0} with panelIds {1}", tenantId, string.Join(",", panelIds.Select(a => a.ToString())));

        await EnsureDirectoryExists(
            tenantId,
            async dir =>
            {
                foreach (uint panelId in panelIds)
                {
                    // Unlike GetLatestTableVersions, this does not re-check ToPanelFileId, so
                    // every file the panel filter matches is deleted.
                    await ExectutePerFile(dir, panelId.ToPanelFileFilter(), async (file) =>
                    {
                        await DeleteFile(file);
                    });
                }
            }
        );
    }

    public async Task ClearAllStoredTables(Guid tenantId)
    {
        _log.LogDebug("ClearAllStoredTables called for tenant {0}", tenantId);
        await EnsureDirectoryExists(
            tenantId, async (dir) =>
            {
                // Matches every file with the table extension regardless of panel, and passes true
                // to DeleteFile, which ClearStoredTables does not.
                await ExectutePerFile(dir, $"*.{FILE_EXTENSION}", async (file) =>
                {
                    await DeleteFile(file, true);
                });
            }
        );
    }

    /// <summary>
    /// Runs in three phases. First, installed panels are claimed one by one through their cached
    /// contexts. Next, the claimed panels are generated, and optionally sent, in parallel batches.
    /// Last, pending changes are cleared for each customer and partition that had no failures.
    /// </summary>
    public async Task GenerateTablesForPanel(Guid tenantId, bool autoSend, params ProtectorNet.Db.HardwarePanel[] panels)
    {
        IEnumerable<int>? allowedPanels = null;

        List<Tuple<ProtectorNet.Db.HardwarePanel, IPanelUpdateContext>> updateList = new List<Tuple<ProtectorNet.Db.HardwarePanel, IPanelUpdateContext>>();
        // A concurrent bag is used because the batch workers add panels from parallel tasks. Any
        // panel in it keeps its partition's pending changes from being cleared.
        var notGenerated = new System.Collections.Concurrent.ConcurrentBag<ProtectorNet.Db.HardwarePanel>();
        foreach (ProtectorNet.Db.HardwarePanel panel in panels)
        {
            // Uninstalled panels are skipped without a status report or a context. The Installed
            // filter in the final step also leaves them out.
            if (!panel.Installed)
            {
                continue;
            }
            if (allowedPanels != null && !allowedPanels.Contains(panel.Id))
            {
                await _realtimeNotificationReporter.TableUpdateStatus(
                    tenantId, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress,
                    ProtectorNet.Lang.ByteTables.TableUpdateProcess_InsufficientLicense,
                    true, false
                );
            }
            else
            {
                string cacheEntryLabel = $"ByteTableDirector::PanelCache::{panel.Id}";
                // GetOrAdd returns the existing context when there is one, so a panel still busy
                // from an earlier call is seen as busy. A new context gets the MAC address and id
                // as extra constructor arguments.
                PanelUpdateContext context = _tenantCacheClient.GetOrAdd<PanelUpdateContext>(tenantId, cacheEntryLabel, () =>
                    ActivatorUtilities.CreateInstance<PanelUpdateContext>(_serviceProvider, panel.PanelMacAddress, panel.Id));

                bool canUpdate;
                await _panelStateLock.WaitAsync();
                try
                {
                    canUpdate = context.CanUpdate;
                    if (canUpdate) await context.SetGenerating();
                }
                finally
                {
                    // Releasing in finally matters because the lock is static. If SetGenerating
                    // threw while the lock was held, every later generation call in the process
                    // would block.
                    _panelStateLock.Release();
                }

                // A busy panel is reported with its current context state and recorded in
                // notGenerated. No tables are generated for it.
                if (!canUpdate)
                {
                    notGenerated.Add(panel);
                    await _realtimeNotificationReporter.TableUpdateStatus(
                        tenantId, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress,
                        string.Format(ProtectorNet.Lang.ByteTables.TableUpdateProcess_Generate_PanelBusy, context.State),
                        true, false
                    );
                }
                else
                {
                    updateList.Add(new Tuple<ProtectorNet.Db.HardwarePanel, IPanelUpdateContext>(panel, context));
                }
            }
        }

        int batchSize = _byteTableOptions.UpdateBatchSize;
        // A configured value of -1 means one concurrent panel per processor; on an 8-core machine,
        // 8 panels run at once.
        if (batchSize == -1) batchSize = Environment.ProcessorCount;

        // Panels are handed to ForEachAsync ordered by UpdatePriority, highest first.
        await ProtectorNet.Utilities.AsyncHelpers.ForEachAsync(
            updateList.OrderByDescending(a => a.Item1.UpdatePriority),
            batchSize,
            async panel =>
            {
                await Task.Run(async () =>
                {
                    // The thread is captured before any await because the code after an await may
                    // resume on another thread. The finally block resets this captured thread,
                    // which may no longer be the current one.
                    Thread priorityThread = Thread.CurrentThread;
                    try
                    {
                        // Runs inside Task.Run so the priority change lands on a thread-pool
                        // thread; the finally block puts that same thread back to Normal,
                        // otherwise later unrelated work would inherit the
                        // raised or lowered priority.
                        if ((int)panel.Item1.UpdatePriority > 0) Thread.CurrentThread.Priority = ThreadPriority.AboveNormal; else if ((int)panel.Item1.UpdatePriority < 0) Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
                        IPanelModel panelModel = await _panelModelManager.FindPanelModel(panel.Item1.PanelModel);
                        // The table version number comes from the current time of the time
                        // provider. A false result marks the panel as not generated, so its
                        // partition's pending changes are kept.
                        bool tablesCreated = await StartTableGeneration(tenantId, GenerateVersionNumber(_timeProvider.Now()), panel.Item2, panel.Item1, panelModel);
                        if (!tablesCreated) notGenerated.Add(panel.Item1);
                        if (autoSend && tablesCreated)
                        {
                            // A live session is looked up by MAC address. SendStoredTables then
                            // stores a fresh context under the same cache key, so the context in
                            // panel.Item2 is no longer the cached one while sending.
                            IGen1PanelSession panelSession = await _panelStateManager.FindPanel<IGen1PanelSession>(tenantId, panel.Item1.PanelMacAddress);
                            if (panelSession != null)
                            {
                                await SendStoredTables(tenantId, panelSession);
                            }
                            else
                            {
                                // When the panel is offline, the context is completed and a send
                                // failure is reported; the freshly generated files stay on disk.
                                await panel.Item2.SetComplete();
                                await _realtimeNotificationReporter.TableUpdateStatus(
                                    tenantId, panel.Item1.CustomerId, panel.Item1.PartitionId, panel.Item1.PanelMacAddress,
                                    ProtectorNet.Lang.ByteTables.TableUpdateProcess_Comm_SendFailedPanelOffline,
                                    true, false
                                );
                            }
                        }
                        else
                        {
                        // When tables are not auto-sent, the stored files stay for the panel's
                        // next login and are deleted only when generation failed; when autoSend
                        // was requested but generation failed, stored files are kept.
                        if (!autoSend && !tablesCreated) await ClearStoredTables(tenantId, (uint)panel.Item1.Id);
                        await panel.Item2.SetComplete();

                        }
                    }
                    catch (Exception ex)
                    {
                        _log.LogError(ex, "Byte Table Error");
                        // The exception is logged and rethrown, so it surfaces from the Task.Run
                        // that the batch body awaits.
                        throw ex;
                    }
                    finally
                    {
                        priorityThread.Priority = ThreadPriority.Normal;
                        // SetComplete runs on every path, including an exception, so a context is
                        // never left generating. On paths that already completed it, it runs a
                        // second time.
                        await panel.Item2.SetComplete();
                    }
                });
            }
        );

        // Pending changes are cleared once per distinct customer and partition of the installed
        // panels, after all batches finish, except where a panel was skipped as busy or got no
        // tables.
        if (_panelChangeTracker != null)
        {
            // The query is lazy and runs only after all batches finish, so notGenerated is
            // complete by then. Anonymous types compare by value, so Distinct merges equal pairs.
            // For example, take panels A(c1,p1), B(c1,p1) and C(c1,p2) where B was busy: the pairs
            // are (c1,p1) and (c1,p2), and (c1,p1) is dropped, so only p2 is cleared.
            var partIds = panels.Where(a => a.Installed).Select(a => new { CustomerId = a.CustomerId, PartitionId = a.PartitionId }).Distinct()
                .Where(a => !notGenerated.Any(n => n.CustomerId == a.CustomerId && n.PartitionId == a.PartitionId));
            // ChangesPending is checked with the partition id alone, while ClearChanges also
            // receives the customer id.
            foreach (var pId in partIds)
                if (await _panelChangeTracker.ChangesPending(tenantId, pId.PartitionId))
                    await _panelChangeTracker.ClearChanges(tenantId, pId.CustomerId, pId.PartitionId);
        }
    }

    /// <summary>
    /// Looks up the same cache key used during generation and sending; if no context is cached,
    /// nothing happens.
    /// </summary>
    public async Task ClearUpdatingState(Guid tenantId, uint panelId)
    {
        string cacheEntryLabel = $"ByteTableDirector::PanelCache::{panelId}";
        IPanelUpdateContext? cacheEntry = _tenantCacheClient.Get<IPanelUpdateContext>(tenantId, cacheEntryLabel);
        if (cacheEntry != null) await cacheEntry.SetComplete();
    }

    /// <summary>
    /// Scans the panel's stored files and keeps the newest timestamp decoded from their names. It
    /// returns null when no matching file exists. Both properties receive the same DateTime; for
    /// files stamped 10:00 and 11:00, both end up as 11:00.
    /// </summary>
    public async Task<PanelTableVersionInfo> GetLatestTableVersions(Guid tenantId, uint panelId)
    {
        _log.LogDebug("GetLatestTableVersions called for Tenant {0} and panel {1}", tenantId, panelId);
        PanelTableVersionInfo verInfo = null;

        await EnsureDirectoryExists(
            tenantId, async (dir) =>
            {
                // The callback does no asynchronous work, so it updates the captured verInfo and
                // returns a completed task.
                await ExectutePerFile(dir, panelId.ToPanelFileFilter(), (file) =>
                {
                    // Files that pass the filter but decode to another panel id are ignored.
                    if (file.Name.ToPanelFileId() == panelId)
                    {
                        DateTime timestamp = DecodeFileName(file.Name);
                        if (verInfo == null)
                        {
                            verInfo = new PanelTableVersionInfo()
                            {
                                LatestTimestampDateTime = timestamp,
                                DateTimeTicks = timestamp
                            };
                        }
                        else
                        {
                            if (timestamp > verInfo.LatestTimestampDateTime)
                            {
                                verInfo.LatestTimestampDateTime = timestamp;
                                verInfo.DateTimeTicks = timestamp;
                            }
                        }
                    }

                    return Task.CompletedTask;
                });
            }
        );

        return verInfo;
    }

    /// <summary>
    /// Each session is processed in turn. A failure on one panel is logged and cancelled, and the
    /// loop moves on to the next.
    /// </summary>
    public async Task SendStoredTables(Guid tenantId, params IGen1PanelSession[] panels)
    {
        foreach (IGen1PanelSession panel in panels)
        {
            // A new context always replaces the cached one for this panel, so any state left there
            // by an earlier call is discarded before CanSend is read.
            IPanelUpdateContext context = ActivatorUtilities.CreateInstance<PanelUpdateContext>(_serviceProvider, panel.MacAddress, (int)panel.PanelId);
            string cacheEntryLabel = $"ByteTableDirector::PanelCache::{panel.PanelId}";
            _tenantCacheClient.Set<IPanelUpdateContext>(tenantId, cacheEntryLabel, context);

            // Panels with out-of-date firmware are cancelled and reported without any send
            // attempt.
            if (!panel.FirmwareCurrent)
            {
                await context.Cancel();

                await _realtimeNotificationReporter.TableUpdateStatus(
                    tenantId,
                    panel.CustomerId, panel.PartitionId, panel.MacAddress,
                    ProtectorNet.Lang.ByteTables.TableUpdateProcess_Comm_SendFailedPanelOutOfDate,
                    true, false
                );
                continue;
            }
           else if (!context.CanSend)
            {
                await _realtimeNotificationReporter.TableUpdateStatus(
                    tenantId,
                    panel.CustomerId, panel.PartitionId, panel.MacAddress,
                    string.Format(ProtectorNet.Lang.ByteTables.TableUpdateProcess_Send_PanelBusy, context.State),
                    true, false
                );
                continue;
            }

            // SetSending runs before the try block, so an exception it throws is not caught here
            // and leaves the loop.
            await context.SetSending();
            try
            {
                // Each recognised panel type reports SendingData with panel.TenantId and an
                // uppercased MAC address, then sends its own ordered table list. A PRS panel that
                // matches none of Door, Elevator or IO gets no report and no send.
                if (panel.Is().ELEV64())
                {
                    await _realtimeNotificationReporter.TableUpdateStatus(
                        panel.TenantId, panel.CustomerId, panel.PartitionId, panel.MacAddress.ToUpper(),
                        ProtectorNet.Lang.ByteTables.TableUpdateProcess_Comm_SendingData,
                        false, false
                    );
                    await SendUpdateRequestToPanel(context, panel, GetElevatorPanelTablesToUpdateInOrder());
                }
                else if (panel.Is().IO64())
                {
                    await _realtimeNotificationReporter.TableUpdateStatus(
                        panel.TenantId, panel.CustomerId, panel.PartitionId, panel.MacAddress.ToUpper(),
                        ProtectorNet.Lang.ByteTables.TableUpdateProcess_Comm_SendingData,
                        false, false
                    );
                    await SendUpdateRequestToPanel(context, panel, GetIOPanelTablesToUpdateInOrder());
                }
                else if (panel.Is().ODMSeries())
                {
                    await _realtimeNotificationReporter.TableUpdateStatus(
                        panel.TenantId, panel.CustomerId, panel.PartitionId, panel.MacAddress.ToUpper(),
                        ProtectorNet.Lang.ByteTables.TableUpdateProcess_Comm_SendingData,
                        false, false
                    );
                    await SendUpdateRequestToPanel(context, panel, GetDoorPanelTablesToUpdateInOrder());
                }
                else if (panel.Is().PRS())
                {
                    if (panel.Is().Door())
                    {
                        await _realtimeNotificationReporter.TableUpdateStatus(
                            panel.TenantId, panel.CustomerId, panel.PartitionId, panel.MacAddress.ToUpper(),
                            ProtectorNet.Lang.ByteTables.TableUpdateProcess_Comm_SendingData,
                            false, false
                        );
                        await SendUpdateRequestToPanel(context, panel, GetPRSDoorPanelTablesToUpdateInOrder());
                    }
                    else if (panel.Is().Elevator())
                    {
                        await _realtimeNotificationReporter.TableUpdateStatus(
                            panel.TenantId, panel.CustomerId, panel.PartitionId, panel.MacAddress.ToUpper(),
                            ProtectorNet.Lang.ByteTables.TableUpdateProcess_Comm_SendingData,
                            false, false
                        );
                        await SendUpdateRequestToPanel(context, panel, GetPRSElevatorPanelTablesToUpdateInOrder());
                    }
                    else if (panel.Is().IO())
                    {
                        await _realtimeNotificationReporter.TableUpdateStatus(
                            panel.TenantId, panel.CustomerId, panel.PartitionId, panel.MacAddress.ToUpper(),
                            ProtectorNet.Lang.ByteTables.TableUpdateProcess_Comm_SendingData,
                            false, false
                        );
                        await SendUpdateRequestToPanel(context, panel, GetPRSIOPanelTablesToUpdateInOrder());
                    }
                }
                else
                {
                    // A panel of any other type is reported as out of date, using the MAC address
                    // as given, and its context is cancelled.
                    await _realtimeNotificationReporter.TableUpdateStatus(
                        panel.TenantId, panel.CustomerId, panel.PartitionId, panel.MacAddress,
                        ProtectorNet.Lang.ByteTables.TableUpdateProcess_Comm_SendFailedPanelOutOfDate,
                        true, false
                    );
                    await context.Cancel();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Exception raised by request to update panel {0}", panel.MacAddress);
                // A failed send cancels that panel's context instead of rethrowing, unlike the
                // generation path.
                await context.Cancel();
            }
        }
    }
}
