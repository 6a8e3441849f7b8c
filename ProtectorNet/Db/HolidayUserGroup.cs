/*
 * Describes a holiday user group within a partition: a named set with a customer number,
 * referenced by access privilege groups. Holidays are tied to the group through
 * HolidayUserGroupAssignment rows, each of which also names a time zone. Rows are soft-deleted by
 * setting DeletedOn, and Activate revives a deleted group with a new name and description.
 * TimeStamp gives optimistic concurrency on updates, and Members is serialized but never stored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using ProtectorNet.CommonActors;

using CommonValidators;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.PanelChangeTracker;
using Validation = ProtectorNet.Lang.Validation;

namespace ProtectorNet.Db
{
    [DataContract]
    public class HolidayUserGroup : IDisplayable, ISoftDeletable, IAmVersioned, IActor, IBelongToAPartition, IAffectPanelChanges
    {
        /// <summary>
        /// Public limit of 50 holidays per group.
        /// </summary>
        public const int MaxHolidays = 50;

        /// <summary>
        /// Precondition: the group must be soft-deleted, otherwise InvalidOperationException is
        /// thrown. Clearing DeletedOn makes Deleted false again, and the same instance is returned
        /// for chaining.
        /// </summary>
        public HolidayUserGroup Activate(string name, string description)
        {
            if(DeletedOn == null)
                throw new InvalidOperationException("Holiday User Group Already Active");
            Name = name;
            Description = description;
            DeletedOn = null;
            return this;
        }
        /// <summary>
        /// Changes to the group propagate to its dependents, the opposite direction from the
        /// assignment rows, which report AffectChangesAndMaster.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.AffectChangesAndSlaves;
        [DataMember]
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// Limited to 0–255 by the Range attribute.
        /// </summary>
        [DataMember]
        [FieldDescription(typeof(InputInfo), "HolidayUserGroup_CustomerIdentifier_Description")]
        [PlaceHolder(typeof(InputInfo), "HolidayUserGroup_CustomerIdentifier_PlaceHolder")]
        [Display(Name="HolidayUserGroup_CustomerIdentifier_Label",ResourceType = typeof(InputInfo))]
        [Range(0, 255, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int CustomerIdentifier { get; set; }


        /// <summary>
        /// At most 60 characters, with the same forbidden characters as Description plus the comma;
        /// edits are excluded from panel change tracking.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(60,
            ErrorMessageResourceName = "AttributeStringLength",
            ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [FieldDescription(typeof(InputInfo), "HolidayUserGroup_Name_Description")]
        [PlaceHolder(typeof(InputInfo), "HolidayUserGroup_Name_PlaceHolder")]
        [Display(Name="HolidayUserGroup_Name_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Name { get; set; }
        
        [DataMember]
        [StringLength(maximumLength: 255, ErrorMessageResourceName = "AttributeStringLength",
            ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~' })]
        [FieldDescription(typeof(InputInfo), "HolidayUserGroup_Description_Description")]
        [PlaceHolder(typeof(InputInfo), "HolidayUserGroup_Description_PlaceHolder")]
        [Display(Name="HolidayUserGroup_Description_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Description { get; set; }
        
        /// <summary>
        /// Derived from DeletedOn and not mapped, so it has no column of its own.
        /// </summary>
        [NotMapped]
        [Bindable(false)]
        public bool Deleted
        {
            get { return DeletedOn.HasValue; }
        }

        [Bindable(false)]
        [DataMember]
        public DateTime? DeletedOn { get; set; }
        
        /// <summary>
        /// Row version used by EF Core as a concurrency token, so a stale update of the group fails
        /// instead of overwriting newer data.
        /// </summary>
        [ConcurrencyCheck]
        [Timestamp]
        [IgnorePanelChange]
        public byte[] TimeStamp { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public virtual Partition Partition { get; set; }
        [DisplayName("Partition")]
        [ForeignKey("Partition")]
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int PartitionId { get; set; }
        
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual ICollection<AccessPrivilegeGroup> Groups { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public virtual ICollection<HolidayUserGroupAssignment> HolidayAssignments { get; set; }


        /// <summary>
        /// PartitionId is not set here and stays 0 until it is assigned.
        /// </summary>
        public HolidayUserGroup(int customerIdentfier, string name, string description = null)
        {
            CustomerIdentifier = customerIdentfier;
            Name = name;
            Description = description;
        }

        /// <summary>
        /// Not mapped, so it is never loaded from or saved to the database; it exists only in
        /// memory and in the serialized data contract.
        /// </summary>
        [NotMapped]
        [DataMember]
        public int Members { get; set; }

        public HolidayUserGroup() { }

    }

}
