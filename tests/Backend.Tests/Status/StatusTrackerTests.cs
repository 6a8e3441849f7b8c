/*
 * Checks the tracker's per-tenant entity lookup and its change reporting. Two alarm panels are
 * added through GetOrAdd and the first one's connection is set online. The test then reads the one
 * StatusChanged event, the panel's new health, a partition filter over the category's entities and
 * the panel's queued state updates.
 */
using Microsoft.Extensions.Logging.Abstractions;
using ProtectorNet.Alarm.Abstract.Status;
using ProtectorNet.DateHelpers;
using ProtectorNet.Health.Abstract;
using ProtectorNet.StatusManager;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.StatusManager.Abstract.Enums;

namespace Backend.Tests.Status
{
    // The status metadata cache loads once per process; trackers made in parallel would load it twice.
    [Collection("Status metadata")]
    public class StatusTrackerTests
    {
        [Fact]
        public void TrackerRecordsAStatusChangeAndReportsItPerPartition()
        {
            var tracker = new LocalStatusTracker(NullLogger<LocalStatusTracker>.Instance);
            var features = new DeviceFeatureCache(null, null, NullLogger<DeviceFeatureCache>.Instance);
            var tenant = Guid.NewGuid();
            var changes = new List<StatusChangedEventArgs>();
            // The handler is attached before any entity exists, so every event from the adds or
            // from the change below is collected.
            tracker.StatusChanged += (_, e) => changes.Add(e);

            var panel = (AlarmPanelStatusEntity)tracker.GetOrAdd(tenant, StatusEntityCategory.AlarmPanel, 7,
                _ => new AlarmPanelStatusEntity(tenant, 7, 3, "alarm-7", "RENBELIX", new LocalTimeProvider(), features));
            tracker.GetOrAdd(tenant, StatusEntityCategory.AlarmPanel, 8,
                _ => new AlarmPanelStatusEntity(tenant, 8, 4, "alarm-8", "RENBELIX", new LocalTimeProvider(), features));
            // A panel of unknown connection is a warning until it comes online.
            Assert.Equal(HealthStatus.Warning, panel.Health);

            panel.Connection = ConnectionStatus.Online;

            // Single fails if the adds raised events too, so only the connection change may
            // report.
            var change = Assert.Single(changes);
            Assert.Equal("Connection", change.StateId);
            Assert.Equal("Online", change.StateValue);
            Assert.Equal(HealthStatus.Healthy, panel.Health);
            // The panels were made with partitions 3 and 4, so filtering on 3 leaves the first
            // panel alone.
            var inPartition = tracker.GetEntitiesByCategory(tenant, StatusEntityCategory.AlarmPanel).Where(e => e.PartitionId == 3);
            Assert.Same(panel, Assert.Single(inPartition));
            var updates = panel.DequeueState(out var firstUpdate);
            Assert.NotNull(firstUpdate);
            Assert.Equal("Online", updates["Connection"].Value);
        }
    }
}
