/*
 * Uses the customer's own snapshot space limit with no further cap.
 */
using ProtectorNet.Db;

namespace ProtectorNet.Storage.Snapshots;

public class LocalSnapshotQuota : ISnapshotQuota
{
    public long GetEffectiveLimit(Customer customer) => customer.SnapshotSpaceLimit;
}
