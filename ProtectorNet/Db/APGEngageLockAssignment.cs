/*
 * Assigns an engage lock, identified by its short serial number, to an access privilege group
 * under a user time zone, with soft deletion through DeletedOn. Its partition is looked up from
 * the access privilege group by id.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.CommonActors;
using ProtectorNet.PanelChangeTracker;
using System.Runtime.Serialization;

namespace ProtectorNet.Db;

[DataContract]
public class APGEngageLockAssignment: ISoftDeletable, IAffectPanelChanges, IBelongToAPartitionIndirectly
{
    #region ISoftDeletable
    [DataMember]
    public DateTime? DeletedOn { get; set; }

    [NotMapped]
    [IgnoreDataMember]
    public bool Deleted
    {
        get
        {
            // Deleted is derived purely from DeletedOn, so setting DeletedOn is the only way to
            // mark the row deleted. Deleted itself is NotMapped and is not serialized.
            if(DeletedOn == null)
                return false;
            return true;
        }
    }
    #endregion

    #region IAfffectPanelChanges
    [IgnoreDataMember]
    [NotMapped]
    public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.OnAnyChanges;
        
    #endregion

    /// <summary>
    /// Id has no DataMember, so data-contract serialization leaves it out.
    /// </summary>
    public int Id { get; set; }

    [DataMember]
    public int UserTimeZoneId { get; set; }
    [DataMember]
    public int AccessPrivilegeGroupId { get; set; }

    [DataMember]
    public string EngageLockSerialNumberShort { get; set; }

    public async Task<int> GetPartitionId(MainDatabaseContext dbContext)
    {
        // Returns 0 when no group matches AccessPrivilegeGroupId.
        return await dbContext.AccessPrivilegeGroups.Where(e => e.Id == AccessPrivilegeGroupId).Select(e => e.PartitionId).FirstOrDefaultAsync();
    }

}
