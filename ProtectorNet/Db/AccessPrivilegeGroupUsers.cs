/*
 * Join entity that links one user to one access privilege group. It adds a flag, IgnoreSending.
 * GetPartitionId finds the partition through the group's id with its own query, so it works even
 * when the AccessPrivilegeGroup navigation was never loaded.
 */
using Microsoft.EntityFrameworkCore;
using ProtectorNet.PanelChangeTracker;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    [DataContract]
    public class AccessPrivilegeGroupUsers : IAffectPanelChanges, IBelongToAPartitionIndirectly
    {
        [IgnoreDataMember]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.AllChanges;

        [DataMember]
        [Column("User_Id")]
        public int UserId { get; set; }

        [IgnoreDataMember]
        public virtual User User { get; set; }
        
        [DataMember]
        [Column("AccessPrivilegeGroup_Id")]
        public int AccessPrivilegeGroupId { get; set; }

        [DataMember]
        public bool IgnoreSending { get; set; } = false;

        [IgnoreDataMember]
        public virtual AccessPrivilegeGroup AccessPrivilegeGroup { get; set; }

        public async Task<int> GetPartitionId(MainDatabaseContext dbContext)
        {
            // Selects only PartitionId from the matching group; when no group has that id,
            // FirstOrDefaultAsync yields 0 rather than throwing.
            return await dbContext.AccessPrivilegeGroups.Where(e => e.Id == AccessPrivilegeGroupId).Select(e => e.PartitionId).FirstOrDefaultAsync();
        }

    }
}
