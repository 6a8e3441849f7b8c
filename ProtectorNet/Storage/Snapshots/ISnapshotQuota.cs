/*
 * The snapshot space a customer may use, in bytes; zero means no limit.
 */
using ProtectorNet.Db;

namespace ProtectorNet.Storage.Snapshots;

public interface ISnapshotQuota
{
    long GetEffectiveLimit(Customer customer);
}
