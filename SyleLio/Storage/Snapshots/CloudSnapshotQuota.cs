/*
 * Combines the customer's snapshot space limit with the configured cloud limit, where zero on
 * either side means that side sets no limit.
 */
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;

namespace ProtectorNet.Storage.Snapshots;

public class CloudSnapshotQuota : ISnapshotQuota
{
    private readonly CloudOptions _cloudOptions;

    public CloudSnapshotQuota(CloudOptions cloudOptions)
    {
        _cloudOptions = cloudOptions;
    }

    public long GetEffectiveLimit(Customer customer)
    {
        if (_cloudOptions.SnapshotSpaceLimit == 0) return customer.SnapshotSpaceLimit;
        if (customer.SnapshotSpaceLimit == 0) return _cloudOptions.SnapshotSpaceLimit;
        // When both limits are non-zero the smaller one wins, so a customer limit of 500 and a
        // cloud limit of 200 give 200.
        return Math.Min(customer.SnapshotSpaceLimit, _cloudOptions.SnapshotSpaceLimit);
    }
}
