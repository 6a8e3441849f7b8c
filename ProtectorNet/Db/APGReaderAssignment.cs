/*
 * Links a reader to an access privilege group under a user time zone, and keeps a foreign key and
 * a navigation for each relation. Any change counts as a panel change. The partition comes from
 * the group, either through the loaded navigation in AssignedPartitions or through a database
 * query in GetPartitionId.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using ProtectorNet.PanelChangeTracker;
using System.Runtime.Serialization;

namespace ProtectorNet.Db;


public class APGReaderAssignment : IAffectPanelChanges, IBelongToAPartitionIndirectly
{
    [IgnoreDataMember]
    [JsonIgnore]
    public UserTimeZone UserTimeZone { get; set; }

    [DisplayName("User TimeZone")]
    [ForeignKey("UserTimeZone")]
    [DataMember]
    public int UserTimeZoneId { get; set; }

    [IgnoreDataMember]
    [JsonIgnore]
    public AccessPrivilegeGroup AccessPrivilegeGroup { get; set; }

    [DisplayName("Access Privilege Group")]
    [ForeignKey("AccessPrivilegeGroup")]
    [DataMember]
    public int AccessPrivilegeGroupId { get; set; }

    /// <summary>
    /// Reader is serialized with the assignment, while the time zone and group navigations are
    /// excluded from JSON and data contracts.
    /// </summary>
    [DataMember]
    public Reader Reader { get; set; }
        
    [DisplayName("Reader")]
    [ForeignKey("Reader")]
    [DataMember]
    public int ReaderId { get; set; }

    /// <summary>
    /// The partitions the assignment counts in: its group's partition, once the group is loaded.
    /// </summary>
    [IgnoreDataMember]
    [JsonIgnore]
    [NotMapped]
    public List<int> AssignedPartitions => AccessPrivilegeGroup == null ? new List<int>() : new List<int> { AccessPrivilegeGroup.PartitionId };

    #region IAfffectPanelChanges
    [IgnoreDataMember]
    [JsonIgnore]
    [NotMapped]
    public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.OnAnyChanges;
        
    #endregion

    public async Task<int> GetPartitionId(MainDatabaseContext dbContext)
    {
        // Reads PartitionId straight from the database, so it still works when
        // AccessPrivilegeGroup is not loaded; in that case AssignedPartitions yields an empty
        // list, and a group with PartitionId 4 would give [4]. Returns 0 when no group matches.
        return await dbContext.AccessPrivilegeGroups.Where(a => a.Id == AccessPrivilegeGroupId).Select(a => a.PartitionId).FirstOrDefaultAsync();
    }
}
