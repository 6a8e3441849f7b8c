/*
 * Models a holiday floor group, stored per partition with soft deletion and a concurrency
 * time-stamp. Each group links to holidays and floor group time zones through
 * HolidayFloorGroupAssignment rows, and it also tracks its floors. Both constructors create an
 * empty assignment list, so new groups can take assignments at once. Members is a count carried
 * only in serialized output.
 */
using CommonValidators;
using Newtonsoft.Json;
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.PanelChangeTracker;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    [DataContract]
    public class HolidayFloorGroup : IAmVersioned, ISoftDeletable, IActor, IBelongToAPartition, IAffectPanelChanges
    {
        /// <summary>
        /// A constant category for the panel change tracker; it is neither stored nor serialized.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.BothDoorsTimeZones;

        /// <summary>
        /// System's defined identifier
        /// </summary>
        [DataMember]
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// Name of the Holiday Floor Group.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [StringLength(60, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeStringLength", MinimumLength = 2)]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [FieldDescription(typeof(InputInfo), "HolidayFloorGroup_Name_Description")]
        [PlaceHolder(typeof(InputInfo), "HolidayFloorGroup_Name_PlaceHolder")]
        [Display(ResourceType = typeof(InputInfo), Name = "HolidayFloorGroup_Name_Label")]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Name { get; set; }

        /// <summary>
        /// Arbitrary description of the Holiday Floor Group.
        /// </summary>
        [DataMember]
        [StringLength(255, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeStringLength")]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~')]
        [FieldDescription(typeof(InputInfo), "HolidayFloorGroup_Description_Description")]
        [PlaceHolder(typeof(InputInfo), "HolidayFloorGroup_Description_PlaceHolder")]
        [Display(ResourceType = typeof(InputInfo), Name = "HolidayFloorGroup_Description_Label")]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Description { get; set; }

        /// <summary>
        /// Whether the object is soft-deleted.
        /// </summary>
        [NotMapped]
        [Bindable(false)]
        public bool Deleted => DeletedOn.HasValue;

        /// <summary>
        /// Date/time stamp of when was this instance flagged as soft-deleted.
        /// </summary>
        [DataMember]
        [Bindable(false)]
        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// Time-stamp, automatically updated to latest time upon any modification under "this" object instance. 
        /// </summary>
        [ConcurrencyCheck]
        [Timestamp]
        public byte[] TimeStamp { get; set; }

        /// <summary>
        /// Partition
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual Partition Partition { get; set; }

        /// <summary>
        /// Required foreign key behind Partition; it is serialized in place of the navigation.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DisplayName("Partition")]
        [ForeignKey("Partition")]
        [DataMember]
        public int PartitionId { get; set; }

        /// <summary>
        /// Has no DataMember, so data-contract serialization of the group leaves the assignments
        /// out.
        /// </summary>
        public virtual ICollection<HolidayFloorGroupAssignment> HolidayFloorGroupAssignments { get; set; }

        /// <summary>
        /// Floors that use this group; excluded from serialized output.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual ICollection<Floor> Floors { get; set; }

        /// <summary>
        /// Description is optional and defaults to null; the attribute validators, not this
        /// constructor, enforce the name rules.
        /// </summary>
        public HolidayFloorGroup(string name, string description = null)
        {
            Name = name;
            Description = description;
            HolidayFloorGroupAssignments = new List<HolidayFloorGroupAssignment>();
        }

        /// <summary>
        /// Not stored in the database but serialized; nothing here computes it, so it stays 0
        /// unless a caller assigns it.
        /// </summary>
        [NotMapped]
        [DataMember]
        public int Members { get; set; }

        /// <summary>
        /// Unlike the door time zone's hidden constructor, this public one also creates the
        /// assignment list.
        /// </summary>
        public HolidayFloorGroup()
        {
            HolidayFloorGroupAssignments = new List<HolidayFloorGroupAssignment>();
        }
    }
}
