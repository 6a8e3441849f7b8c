/*
 * Describes one dated door time zone as a database entity, tied to one Door and one Partition,
 * with a start and stop moment and a door mode. Attributes drive storage, serialization, UI labels
 * and help text, model binding and panel-change tracking. The start and stop order is checked
 * twice: by the paired date validators on the two properties and again by Validate. The mode is
 * exposed both as an enum and as an int, and both read and write one private field. Records carry
 * a row-version stamp for optimistic concurrency, and DeletedOn marks soft deletion.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using ProtectorNet.CommonActors;
using System.ComponentModel.DataAnnotations;
using CommonValidators;
using ProtectorNet.ModelBinder;
using Lang = ProtectorNet.Lang;
using Newtonsoft.Json;
using ProtectorNet.PanelChangeTracker;

using Ctrl = ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Db
{
    public class DoorOneTimeRunTimeZone : ISoftDeletable, IAmVersioned, IValidatableObject, IActor, IBelongToAPartition, IAffectPanelChanges
    {
        /// <summary>
        /// Returns an empty list when the record is valid, otherwise one localized error. Equal
        /// times pass because the test is strictly greater-than. For example, start 10:00 and stop
        /// 09:00 on the same day yields one error, while 10:00 to 10:00 yields none.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> validationResult = new();

            // DateTime comparison uses the full date and time and ignores Kind, so both values
            // must be in the same time basis for this check to mean anything.
            if (StartTime > StopTime) validationResult.Add(new ValidationResult(Lang.Validation.StartCannotBeGreaterThanStop));

            return validationResult;
        }

        #region Affect Changes
        /// <summary>
        /// Computed on every read, and kept out of the database, DataContract serialization and
        /// Json.NET output. Combining all three flags means that creating, editing or deleting one
        /// of these records all count as changes for panels.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.Creation
                                            | PanelChangeAffectsMethod.Modification
                                            | PanelChangeAffectsMethod.Deletion;

        #endregion

        #region Navigation Properties (Foreign Key)
        /// <summary>
        /// Virtual so that EF can lazy-load it through a proxy. It is excluded from both
        /// serializers, so a serialized record carries only PartitionId and not the related
        /// Partition.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual Partition Partition { get; set; }

        #endregion

        #region Foreign Key
        /// <summary>
        /// Linked to the Partition navigation through ForeignKey, so EF stores the relation in this
        /// column.
        /// </summary>
        [Required(ErrorMessageResourceName =
                                  nameof(ProtectorNet.Lang.Validation.AttributeRequired),
                           ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation))]
        [DisplayName(nameof(Partition))]
        [ForeignKey(nameof(Partition))]
        [DataMember(IsRequired = false)]
        public int PartitionId { get; set; }

        #endregion

        #region Automatically Generated Properties
        /// <summary>
        /// Primary key. IsRequired = false lets a client omit it on create.
        /// </summary>
        [Key]
        [DataMember(IsRequired = false)]
        public int Id { get; set; }

        #endregion

        #region Modifible Properties
        /// <summary>
        /// Must be 2 to 60 characters and may not contain any of the listed characters. For
        /// example, "A" fails the length check and "Front, Lobby" fails because of the comma. It
        /// carries IgnorePanelChange.
        /// </summary>
        [Required(ErrorMessageResourceName =
                                  nameof(ProtectorNet.Lang.Validation.AttributeRequired),
                           ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation))]
        [StringLength(60,
                MinimumLength = 2,
                ErrorMessageResourceName = nameof(ProtectorNet.Lang.Validation.AttributeStringLength),
                ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation))]
        [DataMember(IsRequired = false)]
        [MayNotContainValidatorAttribute(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '\"', '~', ',' })]
        [FieldDescription(typeof(ProtectorNet.Lang.InputInfo), nameof(ProtectorNet.Lang.InputInfo.OneTimeRunTimeZone_Name_Description))]
        [PlaceHolder(typeof(ProtectorNet.Lang.InputInfo), nameof(ProtectorNet.Lang.InputInfo.OneTimeRunTimeZone_Name_PlaceHolder))]
        [Display(ResourceType = typeof(ProtectorNet.Lang.InputInfo), Name = nameof(ProtectorNet.Lang.InputInfo.OneTimeRunTimeZone_Name_Label))]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Name { get; set; }

        /// <summary>
        /// Optional, with no Required and no minimum length, and capped at 255 characters. Its
        /// forbidden set matches Name's except that a comma is allowed here.
        /// </summary>
        [StringLength(255,
                ErrorMessageResourceName = nameof(ProtectorNet.Lang.Validation.AttributeStringLength),
                ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation))]
        [DataMember(IsRequired = false)]
        [MayNotContainValidatorAttribute(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '\"', '~' })]
        [FieldDescription(typeof(ProtectorNet.Lang.InputInfo), nameof(ProtectorNet.Lang.InputInfo.OneTimeRunTimeZone_Description_Description))]
        [PlaceHolder(typeof(ProtectorNet.Lang.InputInfo), nameof(ProtectorNet.Lang.InputInfo.OneTimeRunTimeZone_Description_PlaceHolder))]
        [Display(ResourceType = typeof(ProtectorNet.Lang.InputInfo), Name = nameof(ProtectorNet.Lang.InputInfo.OneTimeRunTimeZone_Description_Label))]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Description { get; set; }
        #endregion

        #region Concurrency Management
        /// <summary>
        /// Row version set by the database. EF includes it in the WHERE clause of updates and
        /// deletes, so a stale value affects no rows and EF raises a concurrency exception. It is
        /// hidden from both serializers.
        /// </summary>
        [ConcurrencyCheck]
        [Timestamp]
        [IgnoreDataMember]
        [JsonIgnore]
        [IgnorePanelChange]
        public byte[] TimeStamp { get; set; }

        #endregion

        #region Non Automatically Generated Propeties
        /// <summary>
        /// The attribute validator compares this value against StopTime at property level. Validate
        /// repeats the same rule at object level.
        /// </summary>
        [Required(ErrorMessageResourceName =
                                  nameof(ProtectorNet.Lang.Validation.AttributeRequired),
                           ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation))]
        [DataMember(IsRequired = false)]
        [FieldDescription(typeof(ProtectorNet.Lang.InputInfo), nameof(ProtectorNet.Lang.InputInfo.OneTimeRunTimeZone_StartTime_Description))]
        [PlaceHolder(typeof(ProtectorNet.Lang.InputInfo), nameof(ProtectorNet.Lang.InputInfo.OneTimeRunTimeZone_StartTime_PlaceHolder))]
        [Display(ResourceType = typeof(ProtectorNet.Lang.InputInfo), Name = nameof(ProtectorNet.Lang.InputInfo.OneTimeRunTimeZone_StartTime_Label))]
        [DateLessThenValidator(nameof(StopTime), ErrorMessageResourceType = typeof(Lang.InputInfo))]
        public DateTime StartTime { get; set; }

        [Required(ErrorMessageResourceName =
                                  nameof(ProtectorNet.Lang.Validation.AttributeRequired),
                           ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation))]
        [DataMember(IsRequired = false)]
        [FieldDescription(typeof(ProtectorNet.Lang.InputInfo), nameof(ProtectorNet.Lang.InputInfo.OneTimeRunTimeZone_StopTime_Description))]
        [PlaceHolder(typeof(ProtectorNet.Lang.InputInfo), nameof(ProtectorNet.Lang.InputInfo.OneTimeRunTimeZone_StopTime_PlaceHolder))]
        [Display(ResourceType = typeof(ProtectorNet.Lang.InputInfo), Name = nameof(ProtectorNet.Lang.InputInfo.OneTimeRunTimeZone_StopTime_Label))]
        [DateGreaterThenValidator(nameof(StartTime), ErrorMessageResourceType = typeof(Lang.InputInfo))]
        public DateTime StopTime { get; set; }

        /// <summary>
        /// Not mapped: this is an enum view over timeSpanState. Casting an int with no matching
        /// enum member yields an unnamed enum value rather than an exception.
        /// </summary>
        [NotMapped]
        [DataMember(IsRequired = false)]
        [FieldDescription(typeof(ProtectorNet.Lang.InputInfo), nameof(ProtectorNet.Lang.InputInfo.OneTimeRunTimeZone_TimeSpanState_Description))]
        [PlaceHolder(typeof(ProtectorNet.Lang.InputInfo), nameof(ProtectorNet.Lang.InputInfo.OneTimeRunTimeZone_TimeSpanState_PlaceHolder))]
        [Display(ResourceType = typeof(ProtectorNet.Lang.InputInfo), Name = nameof(ProtectorNet.Lang.InputInfo.OneTimeRunTimeZone_TimeSpanState_Label))]
        [SupportsModelBinding]
        public Ctrl.DoorTimeZoneMode TimeSpanState
        {
            get => (Ctrl.DoorTimeZoneMode)timeSpanState;
            set => timeSpanState = (int)value;
        }

        /// <summary>
        /// Shared backing store, so setting TimeSpanState changes TimeSpanStateVal and the reverse.
        /// </summary>
        private int timeSpanState;

        /// <summary>
        /// The persisted form of the mode, stored in a column named TimeSpanState even though the
        /// enum property of that name is not mapped. The setter is protected, so outside code
        /// changes the mode through TimeSpanState. For example, assigning an enum member whose
        /// value is 2 makes this return 2.
        /// </summary>
        [Required(ErrorMessageResourceName =
                                  nameof(ProtectorNet.Lang.Validation.AttributeRequired),
                           ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation))]
        [DisplayName(nameof(TimeSpanState))]
        [Column(nameof(TimeSpanState))]
        [DataMember(IsRequired = false)]
        [FieldDescription(typeof(ProtectorNet.Lang.InputInfo), nameof(ProtectorNet.Lang.InputInfo.OneTimeRunTimeZone_TimeSpanState_Description))]
        [PlaceHolder(typeof(ProtectorNet.Lang.InputInfo), nameof(ProtectorNet.Lang.InputInfo.OneTimeRunTimeZone_TimeSpanState_PlaceHolder))]
        [Display(ResourceType = typeof(ProtectorNet.Lang.InputInfo), Name = nameof(ProtectorNet.Lang.InputInfo.OneTimeRunTimeZone_TimeSpanState_Label))]
        [SupportsModelBinding]
        public int TimeSpanStateVal
        {
            get => timeSpanState;
            protected set => timeSpanState = value;
        }
        #endregion

        #region Navigation Properties (Foreign Key)
        /// <summary>
        /// Bindable(false) marks it as not to be bound from input; the door is chosen through
        /// DoorId.
        /// </summary>
        [Bindable(false)]
        public virtual Door Door { get; set; }
        #endregion

        #region Foreign Key
        /// <summary>
        /// Foreign key to the Door navigation; required, and also marked Bindable(false).
        /// </summary>
        [DisplayName(nameof(Door))]
        [ForeignKey(nameof(Door))]
        [DataMember(IsRequired = false)]
        [Bindable(false)]
        [Required(ErrorMessageResourceName =
                                  nameof(ProtectorNet.Lang.Validation.AttributeRequired),
                           ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation))]
        [FieldDescription(typeof(ProtectorNet.Lang.InputInfo), nameof(ProtectorNet.Lang.InputInfo.OneTimeRunTimeZone_DoorId_Description))]
        [PlaceHolder(typeof(ProtectorNet.Lang.InputInfo), nameof(ProtectorNet.Lang.InputInfo.OneTimeRunTimeZone_DoorId_PlaceHolder))]
        [Display(ResourceType = typeof(ProtectorNet.Lang.InputInfo), Name = nameof(ProtectorNet.Lang.InputInfo.OneTimeRunTimeZone_DoorId_Label))]
        public int DoorId { get; set; }
        #endregion

        #region Soft Delete
        /// <summary>
        /// Null means the record is live; a value means it has been soft-deleted.
        /// </summary>
        /// <summary>
        /// The one-time runs made by one request (several doors or dates) share this id; null for a run of its own.
        /// </summary>
        [DataMember(IsRequired = false)]
        public Guid? GroupId { get; set; }

        /// <summary>
        /// Deletion is recorded by setting this timestamp rather than removing the row.
        /// </summary>
        [DataMember(IsRequired = false)]
        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// Derived only, with no setter. To restore a record, clear DeletedOn.
        /// </summary>
        public bool Deleted => DeletedOn.HasValue;

        #endregion
    }
}
