/*
 * Links a floor to an access privilege group under a user time zone, and holds each relation as
 * both a foreign key and a navigation. Any change to the row counts as a panel change, and its
 * partition is taken from the access privilege group.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using ProtectorNet.PanelChangeTracker;
using System.Runtime.Serialization;

namespace ProtectorNet.Db;


public class APGFloorAssignment : IAffectPanelChanges, IBelongToAPartitionIndirectly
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
    /// Unlike the time zone and group navigations, Floor has no JsonIgnore or IgnoreDataMember, so
    /// it is serialized alongside FloorId.
    /// </summary>
    [DataMember]
    public Floor Floor { get; set; }
        
    [DisplayName("Floor")]
    [ForeignKey("Floor")]
    [DataMember]
    public int FloorId { get; set; }

    #region IAfffectPanelChanges
    [IgnoreDataMember]
    [JsonIgnore]
    [NotMapped]
    public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.OnAnyChanges;

    #endregion
    public async Task<int> GetPartitionId(MainDatabaseContext dbContext)
    {
        // Queries by id instead of using the navigation, so it works when AccessPrivilegeGroup is
        // not loaded. It returns 0 when no group matches.
        return await dbContext.AccessPrivilegeGroups.Where(a => a.Id == AccessPrivilegeGroupId).Select(a => a.PartitionId).FirstOrDefaultAsync();
    }
}
