/*
 * Implements the panel change tracker without any storage. Every partition is always reported as
 * having pending changes, and clearing or marking changes does nothing.
 */
using ProtectorNet.PanelChangeTracker;
using System;
using System.Threading.Tasks;
using ProtectorNet.CommonActors;
namespace App.RENBELIXServer
{
    public class StubbedPanelChangeTracker : IPanelChangeTracker
    {
        public Task<bool> ChangesPending(Guid tenantId, int partitionId)
        {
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
