/*
 * Entity for an access privilege group that belongs to one partition and optionally one holiday
 * group. Its user, reader, floor, engage lock and lockset assignments live in separate collections
 * that are excluded from JSON and data-contract output. Deletion is soft: DeletedOn holds the time
 * and Deleted is derived from it. This works with the ServiceExtensionHelpers filters. Tags feed
 * TagFilter, and TimeStamp lets Entity Framework detect concurrent edits.
 */
using System.Collections.Generic;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CommonValidators;
using Newtonsoft.Json;
using ProtectorNet.CommonActors;
using ProtectorNet.Utilities;
using ProtectorNet.PanelChangeTracker;
using System.Runtime.Serialization;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;

namespace ProtectorNet.Db
{
    [DataContract]
    public class AccessPrivilegeGroup : IDisplayable, ISoftDeletable, IActor, IBelongToAPartition, IAffectPanelChanges, ITagged
    {
        /// <summary>
        /// Sets the Partition and HolidayTimeZoneGroup navigations rather than their id properties;
        /// Entity Framework fills PartitionId and HolidayTimeZoneGroupId from them when the group
        /// is saved.
        /// </summary>
        public AccessPrivilegeGroup(Partition partition, HolidayUserGroup holidayGroup, string name, string description = null)
        {
            Name = name;
            Description = description;
            Partition = partition;
            HolidayTimeZoneGroup = holidayGroup;
            Users = new List<AccessPrivilegeGroupUsers>();
            ReadersAssigned = new List<APGReaderAssignment>();
            FloorsAssigned = new List<APGFloorAssignment>();
            GroupSource = ObjectSource.Local;
        }

        /// <summary>
        /// Used when Entity Framework or a serializer creates the object. Like the other
        /// constructor it starts Users, ReadersAssigned and FloorsAssigned as empty lists.
        /// EngageLocksAssigned and LocksetAssigned stay null until they are loaded or assigned.
        /// </summary>
        public AccessPrivilegeGroup()
        {
            Users = new List<AccessPrivilegeGroupUsers>();
            ReadersAssigned = new List<APGReaderAssignment>();
            FloorsAssigned = new List<APGFloorAssignment>();
            GroupSource = ObjectSource.Local;
        }

        /// <summary>
        /// sourced from
        /// <br> <see cref="ObjectSource.Local"/> </br>
        /// <br> <see cref="ObjectSource.LDAP"/></br>
        /// <br> <see cref="ObjectSource.MSGraph"/></br>
        /// </summary>
        [DataMember]
        [IgnorePanelChange]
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
        
        [DataMember] public string EntraID { get; set; }
        
        [DataMember] public string EntraDeltaLink { get; set; }
        
        [DataMember] public DateTime LastEntraSync { get; set; }
        
        [DataMember]
        [SupportsModelBinding]
        public bool Disabled { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [Bindable(false)]
        public bool Deleted
        {
            get
            {
                if (DeletedOn == null)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Set by DoSoftDelete; any non-null value makes FilterSoftDeleted drop the group from
        /// queries.
        /// </summary>
        [DataMember]
        [Bindable(false)]
        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// Membership rows rather than User objects, one AccessPrivilegeGroupUsers per user;
        /// excluded from JSON and data-contract output.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public ICollection<AccessPrivilegeGroupUsers> Users { get; set; }

        [DataMember] [Key] public int Id { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DisplayName("Partition")]
        [ForeignKey("Partition")]
        [DataMember]
        public int PartitionId { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public virtual Partition Partition { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public ICollection<APGReaderAssignment> ReadersAssigned { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public ICollection<APGFloorAssignment> FloorsAssigned { get; set; }
        [IgnoreDataMember]
        [JsonIgnore]
        public ICollection<APGEngageLockAssignment> EngageLocksAssigned { get; set; }
        [IgnoreDataMember]
        [JsonIgnore]
        public ICollection<APGLocksetAssignment> LocksetAssigned { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public HolidayUserGroup HolidayTimeZoneGroup { get; set; }

        [DisplayName("Holiday Group")]
        [ForeignKey("HolidayTimeZoneGroup")]
        [DataMember]
        [FieldDescription(typeof(InputInfo), "AccessPrivilegeGroup_HolidayTimeZoneGroupId_Description")]
        [Display(Name = "AccessPrivilegeGroup_HolidayTimeZoneGroupId_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        //optional for BC
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int? HolidayTimeZoneGroupId { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(60, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [MayNotContainValidator('^', '&', '*', '<', '>', '+', '=', ';', '"', '~')]
        [FieldDescription(typeof(InputInfo), "AccessPrivilegeGroup_Name_Description")]
        [PlaceHolder(typeof(InputInfo), "AccessPrivilegeGroup_Name_PlaceHolder")]
        [Display(Name = "AccessPrivilegeGroup_Name_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding][IgnorePanelChange]
        public string Name { get; set; }

        [DataMember]
        [StringLength(255, ErrorMessageResourceName = "AttributeStringLength",
            ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator('^', '&', '*', '<', '>', '+', '=', ';', '"', '~')]
        [FieldDescription(typeof(InputInfo), "AccessPrivilegeGroup_Description_Description")]
        [PlaceHolder(typeof(InputInfo), "AccessPrivilegeGroup_Description_PlaceHolder")]
        [Display(Name = "AccessPrivilegeGroup_Description_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding][IgnorePanelChange]
        public string Description { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.AllChanges;

        [IgnoreDataMember]
        [JsonIgnore]
        public List<Tag> Tags { get; set; } = new List<Tag>();

        [Timestamp]
        [ConcurrencyCheck]
        public byte[] TimeStamp { get; set; }
    }
}
