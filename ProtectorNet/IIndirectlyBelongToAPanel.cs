/*
 * Reaches a panel through an intermediate parent: T belongs to panel P, which belongs to a
 * partition.
 */
using ProtectorNet.Db;

namespace ProtectorNet
{
    public interface IIndirectlyBelongToAPanel<T, P> where T : IBelongToPanel<P> where P : IBelongToAPartition
    {
        T Parent { get; set; }
    }
}
