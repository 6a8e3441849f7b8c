/*
 * For entities whose partition id is looked up asynchronously through a MainDatabaseContext.
 */
using ProtectorNet.Db;
using System.Threading.Tasks;

namespace ProtectorNet
{
    public interface IBelongToAPartitionIndirectly
    {
        Task<int> GetPartitionId(MainDatabaseContext dbContext);
    }
}
