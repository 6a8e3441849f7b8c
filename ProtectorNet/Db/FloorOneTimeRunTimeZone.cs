/*
 * Stores a one-time schedule entry for one floor: a start and stop moment, a floor mode held as an
 * integer, and the partition it belongs to. Validation rejects a start later than the stop, while
 * equal moments pass. The mode lives in one private int that two properties share, one as the enum
 * and one as the stored column, so a write through either is seen by both. Deletion sets DeletedOn
 * instead of removing the row, and Deleted reads from it.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using CommonValidators;
using Newtonsoft.Json;
using ProtectorNet.PanelChangeTracker;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.Design;
using System.Runtime.Serialization;
using ProtectorNet.ModelBinder;

namespace ProtectorNet.Db
{
    public class FloorOneTimeRunTimeZone : IAmVersioned,
        ISoftDeletable,
        IValidatableObject,
        IActor,
        IBelongToAPartition,
        IAffectPanelChanges
    {
        /// <summary>
        /// Single backing store for TimeSpanState and TimeSpanStateVal, so the enum view and the
        /// mapped column can never disagree.
        /// </summary>
        private int timeSpanState;

        /// <summary>
        /// Only the order of the two moments is checked here, apart from the attribute rules on
        /// each property. Example: start 10:00 and stop 09:00 give one error, while start and stop
        /// both at 10:00 give none, and an empty list means valid.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();

            if(StartTime > StopTime)
                results.Add(new ValidationResult(Lang.Validation.StartCannotBeGreaterThanStop));

            return results;
        }

        /// <summary>
        /// A change to a one-time run is reported as touching every floor in its partition, not
        /// only the floor it names; the attributes keep this computed value out of serialization
        /// and the database.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.AllFloorsInPartition;

        [IgnoreDataMember]
        [JsonIgnore]
        public virtual Partition Partition { get; set; }

        /// <summary>
        /// Foreign key for Partition; the navigation itself is hidden from serialization, so
        /// clients see and send only this id.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired" , ErrorMessageResourceType = typeof(Lang.Validation))]
        [DisplayName("Partition")]
        [ForeignKey("Partition")]
        [DataMember]
        public int PartitionId { get; set; }

        [Key]
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// Name is 2 to 60 characters and, unlike Description, may not contain a comma.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired" , ErrorMessageResourceType = typeof(Lang.Validation))]
        [StringLength(60, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [FieldDescription(typeof(Lang.InputInfo), "OneTimeRunTimeZone_Name_Description")]
        [PlaceHolder(typeof(Lang.InputInfo), "OneTimeRunTimeZone_Name_PlaceHolder")]
        [Display(Name = "OneTimeRunTimeZone_Name_Label", ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public String Name { get;  set; }


        [DataMember]
        [StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Lang.Validation))]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~')]
        [FieldDescription(typeof(Lang.InputInfo), "OneTimeRunTimeZone_Description_Description")]
        [PlaceHolder(typeof(Lang.InputInfo), "OneTimeRunTimeZone_Description_PlaceHolder")]
        [Display(Name = "OneTimeRunTimeZone_Description_Label", ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public String Description { get; set; }

        /// <summary>
        /// Concurrency token kept by the database: Entity Framework compares it on update, so
        /// saving a stale copy fails instead of overwriting a newer save. It is kept out of both
        /// serializers.
        /// </summary>
        [ConcurrencyCheck]
        [Timestamp]
        [IgnoreDataMember]
        [JsonIgnore]
        public byte[] TimeStamp { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired" , ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        [FieldDescription(typeof(Lang.InputInfo), "OneTimeRunTimeZone_StartTime_Description")]
        [PlaceHolder(typeof(Lang.InputInfo), "OneTimeRunTimeZone_StartTime_PlaceHolder")]
        [Display(Name = "OneTimeRunTimeZone_StartTime_Label", ResourceType = typeof(Lang.InputInfo))]
        [DateLessThenValidator("StopTime", ErrorMessageResourceType = typeof(Lang.InputInfo))]
        public DateTime StartTime { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired" , ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        [FieldDescription(typeof(Lang.InputInfo), "OneTimeRunTimeZone_StopTime_Description")]
        [PlaceHolder(typeof(Lang.InputInfo), "OneTimeRunTimeZone_StopTime_PlaceHolder")]
        [Display(Name = "OneTimeRunTimeZone_StopTime_Label", ResourceType = typeof(Lang.InputInfo))]
        [DateGreaterThenValidator("StartTime", ErrorMessageResourceType = typeof(Lang.InputInfo))]
        public DateTime StopTime { get; set; }

        /// <summary>
        /// Enum view of the mode for callers and model binding; it is not a column itself, and the
        /// value reaches the database through TimeSpanStateVal.
        /// </summary>
        [NotMapped]
        [DataMember]
        [FieldDescription(typeof(Lang.InputInfo), "OneTimeRunTimeZone_TimeSpanState_Description")]
        [PlaceHolder(typeof(Lang.InputInfo), "OneTimeRunTimeZone_TimeSpanState_PlaceHolder")]
        [Display(Name = "OneTimeRunTimeZone_TimeSpanState_Label", ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public FloorTimeZoneMode TimeSpanState
        {
            get { return (FloorTimeZoneMode)timeSpanState; }
            set { timeSpanState = (int)value; }
        }

        /// <summary>
        /// Integer column named TimeSpanState that the database reads and writes; its setter is
        /// protected, so outside code changes the mode through the enum property instead.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired" , ErrorMessageResourceType = typeof(Lang.Validation))]
        [DisplayName("TimeSpanState")]
        [Column("TimeSpanState")]
        [DataMember]
        [FieldDescription(typeof(Lang.InputInfo), "OneTimeRunTimeZone_TimeSpanState_Description")]
        [PlaceHolder(typeof(Lang.InputInfo), "OneTimeRunTimeZone_TimeSpanState_PlaceHolder")]
        [Display(Name = "OneTimeRunTimeZone_TimeSpanState_Label", ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public Int32 TimeSpanStateVal
        {
            get { return timeSpanState; }
            protected set { timeSpanState = value; }
        }
        
        /// <summary>
        /// The one-time runs made by one request (several floors or dates) share this id; null for a run of its own.
        /// </summary>
        [DataMember]
        public Guid? GroupId { get; set; }

        /// <summary>
        /// Soft-delete marker: a row with any DeletedOn value counts as deleted, and Deleted is
        /// derived from it, so there is no separate flag to keep in step.
        /// </summary>
        [DataMember]
        public DateTime? DeletedOn { get; set; }

        public bool Deleted => DeletedOn.HasValue;

        [Bindable(false)]
        public virtual Floor Floor { get; set; }

        /// <summary>
        /// Required floor this run applies to; both this id and the Floor navigation are marked as
        /// not bindable.
        /// </summary>
        [DisplayName("Floor")]
        [ForeignKey("Floor")]
        [DataMember]
        [Bindable(false)]
        [Required(ErrorMessageResourceName = "AttributeRequired" , ErrorMessageResourceType = typeof(Lang.Validation))]
        [FieldDescription(typeof(Lang.InputInfo), "OneTimeRunTimeZone_FloorId_Description")]
        [PlaceHolder(typeof(Lang.InputInfo), "OneTimeRunTimeZone_FloorId_PlaceHolder")]
        [Display(Name = "OneTimeRunTimeZone_FloorId_Label", ResourceType = typeof(Lang.InputInfo))]
        public Int32 FloorId { get; set; }
    }
}
