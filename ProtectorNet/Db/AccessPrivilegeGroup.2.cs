/*
 * Entity classes for access privilege groups: the group itself, the join rows linking users to a
 * group, and a row type mapped to vwAccessPrivillegeGroupMembersView. AccessPrivilegeGroupUsers
 * stores only the two foreign keys and their navigations, so it finds its partition by looking up
 * its group's PartitionId. Both the group and its user rows report PanelChangeAffectsMethod.Users
 * through AffectsChanges. Navigation properties and collections are marked IgnoreDataMember and
 * left out of DataContract output.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.PanelChangeTracker;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using CommonValidators;
using ProtectorNet.ModelBinder;
using ProtectorNet.Lang;

namespace ProtectorNet.Db {
    [DataContract]
    public class AccessPrivilegeGroupUsers : IAffectPanelChanges, IBelongToAPartitionIndirectly {
        /// <summary>
        /// NotMapped, so it is computed on each read and never stored.
        /// </summary>
        [NotMapped]
        [IgnoreDataMember]
        public PanelChangeTracker.PanelChangeAffectsMethod AffectsChanges => PanelChangeTracker.PanelChangeAffectsMethod.Users;

        [DataMember]
        [Column("User_Id")]
        public int UserId { get; set; }
        [IgnoreDataMember]
        public virtual User User { get; set; }

        [DataMember]
        [Column("AccessPrivilegeGroup_Id")]
        public int AccessPrivilegeGroupId { get; set; }
        [IgnoreDataMember]
        public virtual AccessPrivilegeGroup AccessPrivilegeGroup { get; set; }

        /// <summary>
        /// Queries only the group's PartitionId for the row whose Id equals AccessPrivilegeGroupId.
        /// If no group matches, FirstOrDefaultAsync yields 0, the default int, rather than
        /// throwing.
        /// </summary>
        public async Task<int> GetPartitionId(MainDatabaseContext dbContext)  {
            return await dbContext.AccessPrivilegeGroups.Where(e=>e.Id==AccessPrivilegeGroupId).Select(e=>e.PartitionId).FirstOrDefaultAsync();
        }
    }

    [DataContract]
    public class AccessPrivilegeGroup : IDisplayable,
        ISoftDeletable,
        IActor,
        IBelongToAPartition
        ,IAffectPanelChanges

    {
        [NotMapped]
        [IgnoreDataMember]
        [JsonIgnore]
        public PanelChangeTracker.PanelChangeAffectsMethod AffectsChanges => PanelChangeTracker.PanelChangeAffectsMethod.Users;
        [DataMember]
        [Key]
        public int Id { get; set; }

		/// <summary>
		/// Required, 2 to 60 characters, and checked by MayNotContainValidator with the listed
		/// characters; error messages come from the Validation resources.
		/// </summary>
		[Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
		[StringLength(60,MinimumLength = 2, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeStringLength))]
        [DataMember]
        [MayNotContainValidator('^','&','*','<','>','+','=',';','"','~')]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.AccessPrivilegeGroup_Name_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.AccessPrivilegeGroup_Name_PlaceHolder))]
        [Display(Name = nameof(InputInfo.AccessPrivilegeGroup_Name_Label), ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Name { get; set; }

        [DataMember]
		[StringLength(255, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeStringLength))]
        [MayNotContainValidator('^', '&', '*', '<', '>', '+', '=', ';', '"', '~')]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.AccessPrivilegeGroup_Description_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.AccessPrivilegeGroup_Description_PlaceHolder))]
        [Display(Name = nameof(InputInfo.AccessPrivilegeGroup_Description_Label), ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Description { get; set; }

        /// <summary>
        /// Getter-only and derived from DeletedOn on every read: true once DeletedOn holds any
        /// value, false while it is null. With no setter, EF Core does not map it as a column by
        /// convention.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [Bindable(false)]
        public bool Deleted { get { 
            if(DeletedOn.HasValue)
                    return true;
                return false;
            } }

        
        [DataMember]
        [Bindable(false)]
        public DateTime? DeletedOn { get; set; }


        /// <summary>
        /// Both constructors set this to ObjectSource.Local; the LDAP fields below are nullable and
        /// stay null unless assigned.
        /// </summary>
        [IgnorePanelChange]
        [DataMember]
        public ObjectSource GroupSource { get; set; }

        [DataMember]
        [IgnorePanelChange]
        public Guid? LDAPId { get; set; }

        [DataMember]
        [IgnorePanelChange]
        public string LDAPPath { get; set; }

        [DataMember]
        [IgnorePanelChange]
        public DateTime? LastSync { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public DateTime? StartedOn { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public DateTime? ExpiresOn { get; set; }

        [DataMember]
        public DateTime LastEditedOn { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public ICollection<AccessPrivilegeGroupUsers> Users { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public virtual Partition Partition { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [DisplayName("Partition")]
        [ForeignKey("Partition")]
        public int PartitionId { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public ICollection<APGReaderAssignment> ReadersAssigned { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public ICollection<APGFloorAssignment> FloorsAssigned { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public HolidayUserGroup HolidayTimeZoneGroup { get; set; }

        /// <summary>
        /// Declared int? yet also Required, so the column allows null while validation rejects a
        /// missing value.
        /// </summary>
        [DisplayName("Holiday Group")]
        [ForeignKey("HolidayTimeZoneGroup")]
        [DataMember]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.AccessPrivilegeGroup_HolidayTimeZoneGroupId_Description))]
        [Display(Name = nameof(InputInfo.AccessPrivilegeGroup_HolidayTimeZoneGroupId_Label), ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        public int? HolidayTimeZoneGroupId { get; set; }


        /// <summary>
        /// EF Core row version. Timestamp has the database supply the value, and ConcurrencyCheck
        /// adds it to update and delete conditions, so saving a row changed since it was read fails
        /// with a concurrency exception instead of overwriting.
        /// </summary>
        [ConcurrencyCheck]
        [Timestamp]
        public byte[] TimeStamp { get; set; }


        /// <summary>
        /// Sets only the Partition and HolidayTimeZoneGroup navigation objects, not PartitionId or
        /// HolidayTimeZoneGroupId; EF Core fills those keys from the navigations when the tracked
        /// entity is saved. The three collections start empty so items can be added at once.
        /// </summary>
        public AccessPrivilegeGroup(Partition partition, HolidayUserGroup holidayGroup, string name, string description = null)
        {
            this.Name = name;
            this.Description = description;
            this.Partition = partition;
            this.HolidayTimeZoneGroup = holidayGroup;
            Users = new List<AccessPrivilegeGroupUsers>();
            ReadersAssigned = new List<APGReaderAssignment>();
            FloorsAssigned = new List<APGFloorAssignment>();
            GroupSource = ObjectSource.Local;
        }

        /// <summary>
        /// Same collection and GroupSource setup as the other constructor, leaving name,
        /// description and navigations unset.
        /// </summary>
        public AccessPrivilegeGroup()
        {
            Users = new List<AccessPrivilegeGroupUsers>();
            ReadersAssigned = new List<APGReaderAssignment>();
            FloorsAssigned = new List<APGFloorAssignment>();
            GroupSource = ObjectSource.Local;
        }


  
    }

    /// <summary>
    /// Each row carries a user id, a reader id and an access group id, with no navigation
    /// properties.
    /// </summary>
    [DataContract]
    [Table("vwAccessPrivillegeGroupMembersView")]
    public class AccessPrivillegeGroupMembersView
    {
        [DataMember]
        public int UserId { get; set; }
        [DataMember]
        public int ReaderId { get; set; }

        [DataMember]
        public int AccessGroupId { get; set; }
    }
}
