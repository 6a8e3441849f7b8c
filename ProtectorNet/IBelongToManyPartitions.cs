/*
 * For entities in several partitions, whose ids are read through a MainDatabaseContext.
 */
using ProtectorNet.Db;
using System.Collections.Generic;

namespace ProtectorNet
{
    public interface IBelongToManyPartitions
    {
        IEnumerable<int> GetPartitionIds(MainDatabaseContext dbContext);
    }
}
