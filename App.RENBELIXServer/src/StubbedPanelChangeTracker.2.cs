/*
 * No-op panel change tracker: every partition is reported as having pending changes, and clearing
 * or marking changes does nothing.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.PanelChangeTracker;
using System;
using System.Threading.Tasks;

namespace App.RENBELIXServer
{
    public class StubbedPanelChangeTracker : IPanelChangeTracker
    {
        public Task<bool> ChangesPending(Guid tenantId, int partitionId)
        {
            // Returns true for any tenant and partition id.
            return Task.FromResult(true);
        }

        public Task ClearChanges(Guid tenantId, int customerId, int partitionId)
        {
            return Task.CompletedTask;
        }

        public Task MarkAsChanged(Guid tenantId, ITrackablePartition partition)
        {
            return Task.CompletedTask;
        }
    }
}
