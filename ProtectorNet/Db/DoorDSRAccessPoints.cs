/*
 * Link row pairing a DSR with one of its access points through the DSR_Id and AccessPoint_Id
 * columns, and resolving the partition that row belongs to.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace ProtectorNet.Db
{
    [DataContract]
    public class DoorDSRAccessPoints
    {
        [DataMember]
        [Column("DSR_Id")]
        public int DSRId { get; set; }

        [IgnoreDataMember]
        public virtual AssaDSR DSR { get; set; }

        [DataMember]
        [Column("AccessPoint_Id")]
        public int AccessPointId { get; set; }

        [IgnoreDataMember]
        public virtual DSRAccessPoint DSRAccessPoint { get; set; }

        /// <summary>
        /// Follows AccessPointId to the access point's parent DSR and returns that PartitionId, or
        /// 0 when no access point matches.
        /// </summary>
        public async Task<int> GetPartitionId(MainDatabaseContext dbContext)
        {
            return await dbContext.DSRAccessPoint
                .Where(e => e.Id == AccessPointId)
                .Select(e => e.ParentDSR.PartitionId)
                .FirstOrDefaultAsync();
        }
    }
}
