/*
 * Named, soft-deletable group of doors within one partition. Holidays are linked to it through
 * HolidayDoorGroupAssignment rows. It holds its doors and those assignment rows as virtual
 * navigation collections, and both constructors create the collections empty. Edits are tagged as
 * access-point panel changes, not the immediate kind that Holiday uses. Members is a serialized
 * count that is not stored in the database.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;
using ProtectorNet.PanelChangeTracker;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using CommonValidators;
using Newtonsoft.Json;
using ProtectorNet.ModelBinder;

namespace ProtectorNet.Db
{
    [DataContract]
    public class HolidayDoorGroup : IAmVersioned, ISoftDeletable, IActor, IBelongToAPartition, IAffectPanelChanges
    {
        /// <summary>
        /// AccessPoint differs from the ImmediateAccessPoint used by Holiday and by the assignment
        /// and time span entities.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.AccessPoint;

        [Key]
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// Same rules as a holiday name: 2 to 60 characters, and no listed symbol or comma.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(60, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [FieldDescription(typeof(InputInfo), "HolidayDoorGroup_Name_Description")]
        [PlaceHolder(typeof(InputInfo), "HolidayDoorGroup_Name_PlaceHolder")]
        [Display(Name = "HolidayDoorGroup_Name_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Name { get; set; }

        /// <summary>
        /// Optional, up to 255 characters. The comma is allowed here, unlike in Name.
        /// </summary>
        [StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~')]
        [FieldDescription(typeof(InputInfo), "HolidayDoorGroup_Description_Description")]
        [PlaceHolder(typeof(InputInfo), "HolidayDoorGroup_Description_PlaceHolder")]
        [Display(Name = "HolidayDoorGroup_Description_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Description { get; set; }

        /// <summary>
        /// True exactly when DeletedOn has a value. It is not mapped.
        /// </summary>
        [NotMapped]
        [Bindable(false)]
        public bool Deleted => !DeletedOn.HasValue ? false : true;

        /// <summary>
        /// Unlike Holiday.DeletedOn, this one is serialized, so clients can see when a group was
        /// soft-deleted.
        /// </summary>
        [DataMember]
        [Bindable(false)]
        public DateTime? DeletedOn { get; set; }

        [ConcurrencyCheck]
        [Timestamp]
        public byte[] TimeStamp { get; set; }


        /// <summary>
        /// Virtual, so Entity Framework can lazy-load the doors when proxies are enabled.
        /// </summary>
        public virtual ICollection<Door> Doors { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public virtual Partition Partition { get; set; }

        /// <summary>
        /// Required partition key. The constructors leave it at 0, so it must be set before saving.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DisplayName("Partition")]
        [ForeignKey("Partition")]
        [DataMember]
        public int PartitionId { get; set; }

        /// <summary>
        /// Join rows that tie this group to holidays and holiday time zones.
        /// </summary>
        public virtual ICollection<HolidayDoorGroupAssignment> HolidayDoorGroupAssignments { get; set; }

        public HolidayDoorGroup(string name, string description = null)
        {
            Name = name;
            Description = description;
            Doors = new List<Door>();
            HolidayDoorGroupAssignments = new List<HolidayDoorGroupAssignment>();
        }


        /// <summary>
        /// Not mapped and never computed in this class, so it stays 0 unless a caller fills it in
        /// before serializing.
        /// </summary>
        [NotMapped]
        [DataMember]
        public int Members { get; set; }

        public HolidayDoorGroup()
        {
            Doors = new List<Door>();
            HolidayDoorGroupAssignments = new List<HolidayDoorGroupAssignment>();
        }
    }   
}
