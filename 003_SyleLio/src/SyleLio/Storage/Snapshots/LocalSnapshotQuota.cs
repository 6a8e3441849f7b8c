/*
 * Uses the customer's own snapshot space limit with no further cap.
 */
using SyleLio.Db;

namespace SyleLio.Storage.Snapshots;

public class LocalSnapshotQuota : ISnapshotQuota
{
    public long GetEffectiveLimit(Customer customer) => customer.SnapshotSpaceLimit;
}
