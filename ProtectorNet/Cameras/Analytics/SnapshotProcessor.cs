/*
 * Queues snapshots and stores their detected objects in each tenant's database from one background
 * loop. Producers call Enqueue. After Start, ConsumeAsync reads items one at a time in arrival
 * order. It takes objects from the snapshot's own metadata or asks the analytics engine, then
 * saves those scoring above 0.4 against the snapshot record.
 */
#region

using System.Threading.Channels;
using Microsoft.Extensions.Logging;
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.Db;
using ProtectorNet.Db.VMS;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE.Common;

#endregion

namespace ProtectorNet.Cameras.Analytics;

public class SnapshotProcessor
{
    /// <summary>
    /// Unbounded, so Enqueue never waits for room, and the queue keeps growing while detection
    /// falls behind.
    /// </summary>
    private readonly Channel<SnapshotWrapper> _channel = Channel.CreateUnbounded<SnapshotWrapper>();
    private readonly ILogger<SnapshotProcessor> _logger;
    private readonly AnalyticsFactory _analyticsFactory;
    private readonly ITenantDatabaseLocator _tenantDatabaseLocator;
    private CancellationToken _ct;

    public SnapshotProcessor(ILogger<SnapshotProcessor> logger, AnalyticsFactory analyticsFactory, ITenantDatabaseLocator tenantDatabaseLocator)
    {
        _logger = logger;
        _analyticsFactory = analyticsFactory;
        _tenantDatabaseLocator = tenantDatabaseLocator;
    }

    public async Task Start(CancellationToken ct)
    {
        _ct = ct;
        // The consumer runs on its own task and is not awaited, so Start returns at once.
        Task.Factory.StartNew(ConsumeAsync);
    }

    public async Task Enqueue(CameraSnapshot snapshot, ProcessedNotification notification, SnapshotResponse response, int analyticsEngineId)
    {
        await _channel.Writer.WriteAsync(new SnapshotWrapper
        {
            Record = snapshot, Snapshot = response, Notification = notification, AnalyticsEngineId = analyticsEngineId
        });
    }

    private async Task ConsumeAsync()
    {
        // Cancellation ends the wait for an item; it is not checked while one is processed.
        while (!_ct.IsCancellationRequested)
        {
            try
            {
                if (!await _channel.Reader.WaitToReadAsync(_ct))
                {
                    break;
                }

                var snapshot = await _channel.Reader.ReadAsync();
                using var db = await _tenantDatabaseLocator.LocateDatabase(snapshot.Notification.TenantId);
                var detectedObjects = new List<DetectedObject>();
                // Objects supplied with the snapshot take priority, and no engine is contacted for
                // them.
                if (snapshot.Snapshot.Metadata != null)
                {
                    detectedObjects = snapshot.Snapshot.Metadata.Objects;
                }
                else
                {
                    var engine = await _analyticsFactory.GetEngine(snapshot.Notification.TenantId, snapshot.AnalyticsEngineId);

                    // detect objects
                    detectedObjects = await engine.DetectObjects(snapshot.Snapshot);
                    // A null result skips the snapshot without saving anything.
                    if (detectedObjects == null) continue;
                }

                // add to db
                foreach (var obj in detectedObjects.Where(obj => obj.Confidence > 0.4))
                    db.CameraSnapshotMetadata.Add(new CameraSnapshotMetadata
                    {
                        Type = CameraMetadataType.Object,
                        Label = obj.Label,
                        Left = obj.Left, Top = obj.Top, Width = obj.Width, Height = obj.Height,
                        Confidence = obj.Confidence,
                        SnapshotId = snapshot.Record.Id
                    });

                // One save per snapshot writes all of its rows together.
                await db.SaveChangesAsync();
            }
            catch (OperationCanceledException) when (_ct.IsCancellationRequested)
            {
                break;
            }
            catch (Exception ex)
            {
                // The item has already been dequeued, so a failed snapshot is logged and dropped,
                // and the loop moves on to the next one.
                _logger.LogError(ex, "Failed to process snapshot " + ex.Message);
            }
        }
    }
}

/// <summary>
/// Carries what the consumer needs: the record whose Id links the saved rows, the image or
/// metadata, the notification giving the tenant, and the engine id.
/// </summary>
public class SnapshotWrapper
{
    public CameraSnapshot Record { get; set; }
    public SnapshotResponse Snapshot { get; set; }
    public ProcessedNotification Notification { get; set; }
    public int AnalyticsEngineId { get; set; }
}
