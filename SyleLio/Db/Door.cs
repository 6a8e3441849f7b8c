using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using ProtectorNet.CommonActors;
using CommonValidators;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.ModelBinder;
using ProtectorNet.Utilities;

namespace ProtectorNet.Db
{
    /// <summary>
    ///     Represents an individual door. Each door can have a custom unlock time and any number
    ///     of cameras. There are two possible layouts for how the door is wired up:
    ///     <code>
    ///         Reader/Strike -> Port1 -> Panel -> Port3 -> Exit (RDG)
    ///         Reader/Strike -> Port2
    ///     </code>
    ///     OR
    ///     <code>
    ///         Reader/Strike -> Port1 -> Panel
    ///         Reader/Strike -> Port2 -> Panel -> Port3 -> Exit (RDG)
    ///     </code>
    /// </summary>
    [Serializable]
    [DataContract]
    public class Door : DoorBase, ISupportDefaultValues, IValidatableObject
    {
        /// <summary>
        /// Margin in milliseconds that UnlockTime must exceed the opener delay plus the opener
        /// unlock time by. It is also passed into the timing error message.
        /// </summary>
        public const uint MinDiffBetweenUnlockTimeAndHandicapTime = 100;

        #region Serialized Properties

        /// <summary>
        ///     Indicates whether or not APB is enabled for this door.
        /// </summary>
        [DataMember]
        [Display(Name = "Door_EnableAPB_Label", ResourceType = typeof(Lang.InputInfo))]
        [PlaceHolder(typeof(Lang.InputInfo), "Door_EnableAPB_PlaceHolder")]
        [FieldDescription(typeof(Lang.InputInfo), "Door_EnableAPB_Description")]
        [SupportsModelBinding]
        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Lang.Validation))]
        public bool EnableAPB
        {
            get; set;
        }

        /// <summary>
        ///     Indicates whether to generate location reports.
        /// </summary>
        [DataMember]
        [Display(Name = "Door_APBReportUserLocation_Label", ResourceType = typeof(Lang.InputInfo))]
        [PlaceHolder(typeof(Lang.InputInfo), "Door_APBReportUserLocation_PlaceHolder")]
        [FieldDescription(typeof(Lang.InputInfo), "Door_APBReportUserLocation_Description")]
        [SupportsModelBinding]
        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Lang.Validation))]
        public bool APBReportUserLocation
        {
            get; set;
        }

        /// <summary>
        ///     Indicates whether or not to use the settings from the site.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Lang.Validation))]
        [SupportsModelBinding]
        public bool OverrideSiteAPBSettings
        {
            get; set;
        }

        /// <summary>
        ///     Indicates whether or not APB ignores the door contact.
        /// </summary>
        [DataMember]
        [Display(Name = "Door_APBIgnoreDoorContact_Label", ResourceType = typeof(Lang.InputInfo))]
        [PlaceHolder(typeof(Lang.InputInfo), "Door_AAPBIgnoreDoorContact_PlaceHolder")]
        [FieldDescription(typeof(Lang.InputInfo), "Door_APBIgnoreDoorContact_Description")]
        [SupportsModelBinding]
        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Lang.Validation))]
        public bool APBIgnoreDoorContact
        {
            get; set;
        }

        /// <summary>
        ///     Indicates whether immediately sets or only sets if the user is not opening the door.
        /// </summary>
        [DataMember]
        [Display(Name = "Door_APBSoft_Label", ResourceType = typeof(Lang.InputInfo))]
        [PlaceHolder(typeof(Lang.InputInfo), "Door_APBSoft_PlaceHolder")]
        [FieldDescription(typeof(Lang.InputInfo), "Door_APBSoft_Description")]
        [SupportsModelBinding]
        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Lang.Validation))]
        public bool APBSoft
        {
            get; set;
        }

        /// <summary>
        ///     Indicates whether or not to exclude security personnel from APB.
        /// </summary>
        [DataMember]
        [Display(Name = "Door_APBExcludeSecurity_Label", ResourceType = typeof(Lang.InputInfo))]
        [PlaceHolder(typeof(Lang.InputInfo), "Door_APBExcludeSecurity_PlaceHolder")]
        [FieldDescription(typeof(Lang.InputInfo), "Door_APBExcludeSecurity_Description")]
        [SupportsModelBinding]
        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Lang.Validation))]
        public bool APBExcludeSecurity
        {
            get; set;
        }

        /// <summary>
        ///     Indicates whether or not to exclude supervisors from APB.
        /// </summary>
        [DataMember]
        [Display(Name = "Door_APBExcludeSupervisorLabel", ResourceType = typeof(Lang.InputInfo))]
        [PlaceHolder(typeof(Lang.InputInfo), "Door_APBExcludeSupervisor_PlaceHolder")]
        [FieldDescription(typeof(Lang.InputInfo), "Door_APBExcludeSupervisor_Description")]
        [SupportsModelBinding]
        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Lang.Validation))]
        public bool APBExcludeSupervisor
        {
            get; set;
        }

        /// <summary>
        ///     The unlock time used for the automatic door opener.
        /// </summary>
        [DataMember]
        [Display(Name = "Door_HandicapUnlockTime_Label", ResourceType = typeof(Lang.InputInfo))]
        [PlaceHolder(typeof(Lang.InputInfo), "Door_HandicapUnlockTime_PlaceHolder")]
        [FieldDescription(typeof(Lang.InputInfo), "Door_HandicapUnlockTime_Description")]
        [DefaultValue(500)]
        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Lang.Validation))]
        [Range(100, 20 * 1000, ErrorMessageResourceName = "AttributeRange",
            ErrorMessageResourceType = typeof(Lang.Validation))]
        [UnitType(UnitTypes.Milliseconds, 100, 100)]
        [SupportsModelBinding]
        public int HandicapUnlockTime
        {
            // Stored in milliseconds from 100 to 20000, set in steps of 100. The default is 500.
            get; set;
        }

        /// <summary>
        ///     Indicates whether or not the first card used to perform a dual credential unlock action
        ///     must be from a user with supervisor privileges.
        /// </summary>
        [DataMember]
        [Display(Name = "Door_DualCredentialFirstCardMustBeSupervisor_Label", ResourceType = typeof(Lang.InputInfo))]
        [PlaceHolder(typeof(Lang.InputInfo), "Door_DualCredentialFirstCardMustBeSupervisor_PlaceHolder")]
        [FieldDescription(typeof(Lang.InputInfo), "Door_DualCredentialFirstCardMustBeSupervisor_Description")]
        [DefaultValue(false)]
        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Lang.Validation))]
        [SupportsModelBinding]
        public bool DualCredentialFirstCardMustBeSupervisor
        {
            get; set;
        }

        /// <summary>
        ///     Indicates whether or not the buzzer or prealarm will sound while the door is forced open.
        /// </summary>
        [DataMember]
        [Display(Name = "Door_PlaySoundOnDoorOpen_Label", ResourceType = typeof(Lang.InputInfo))]
        [PlaceHolder(typeof(Lang.InputInfo), "Door_PlaySoundOnDoorOpen_PlaceHolder")]
        [FieldDescription(typeof(Lang.InputInfo), "Door_PlaySoundOnDoorOpen_Description")]
        [DefaultValue(false)]
        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Lang.Validation))]
        [SupportsModelBinding]
        public bool PlaySoundOnDoorOpen
        {
            get; set;
        }

        /// <summary>
        ///     Inhibit SDU for this door when an Alarm Control Area this module is assigned to is turned off.
        /// </summary>
        [DataMember]
        [DefaultValue(true)]
        [Description("Door_ComplyWithAlarmControl_Description")]
        [SupportsModelBinding]
        public bool ComplyWithAlarmControl
        {
            get; set;
        }

        #endregion

        #region Extended Properties

        /// <summary>
        /// The Aperio lock connected to this door
        /// </summary>
        [DataMember]
        [DefaultValue(null)]
        [Display(Name = "Door_AperioAddress_Label", ResourceType = typeof(Lang.InputInfo))]
        [PlaceHolder(typeof(Lang.InputInfo), "Door_AperioAddress_PlaceHolder")]
        [FieldDescription(typeof(Lang.InputInfo), "Door_AperioAddress_Description")]
        [SupportsModelBinding]
        public byte? AperioAddress
        {
            // Null means no Aperio lock is linked. The constructors store 0 unless an address is
            // given.
            get; set;
        }

        #region Client Options

        /// <summary>
        ///     Indicates whether or not this door has an automatic door opener.
        /// </summary>
        [DataMember]
        [DefaultValue(false)]
        [Display(Name = "Door_HandicapOpenerExists_Label", ResourceType = typeof(Lang.InputInfo))]
        [PlaceHolder(typeof(Lang.InputInfo), "Door_HandicapOpenerExists_PlaceHolder")]
        [FieldDescription(typeof(Lang.InputInfo), "Door_HandicapOpenerExists_Description")]
        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Lang.Validation))]
        [SupportsModelBinding]
        public bool HandicapOpenerExists
        {
            get; set;
        }

        /// <summary>
        ///     Indicates whether or not the automatic door opener will open after a card read.
        /// </summary>
        [DataMember]
        [DefaultValue(true)]
        [Display(Name = "Door_AutoOpenerNotOpenedByCard_Label", ResourceType = typeof(Lang.InputInfo))]
        [PlaceHolder(typeof(Lang.InputInfo), "Door_AutoOpenerNotOpenedByCard_PlaceHolder")]
        [FieldDescription(typeof(Lang.InputInfo), "Door_AutoOpenerNotOpenedByCard_Description")]
        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Lang.Validation))]
        [SupportsModelBinding]
        public bool AutoOpenerNotOpenedWithCard
        {
            get; set;
        }

        /// <summary>
        ///     Indicates whether or not the paired door relay must be in a normal position before
        ///     the unlock action is performed.
        /// </summary>
        [DataMember]
        [DefaultValue(false)]
        [Display(Name = "Door_DoNotUnlockIfPairedDoorOpen_Label", ResourceType = typeof(Lang.InputInfo))]
        [PlaceHolder(typeof(Lang.InputInfo), "Door_DoNotUnlockIfPairedDoorOpen_PlaceHolder")]
        [FieldDescription(typeof(Lang.InputInfo), "Door_DoNotUnlockIfPairedDoorOpen_Description")]
        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Lang.Validation))]
        [SupportsModelBinding]
        public bool DoNotUnlockIfPairedDoorOpen
        {
            get; set;
        }

        /// <summary>
        ///     Indicates whether or not the automatic door opener will open after an exit push button
        ///     (connected to the RQE line) is pressed.
        /// </summary>
        [DataMember]
        [DefaultValue(false)]
        [Display(Name = "Door_AutoOpenerOpenWithRex_Label", ResourceType = typeof(Lang.InputInfo))]
        [PlaceHolder(typeof(Lang.InputInfo), "Door_AutoOpenerOpenWithRex_PlaceHolder")]
        [FieldDescription(typeof(Lang.InputInfo), "Door_AutoOpenerOpenWithRex_Description")]
        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Lang.Validation))]
        [SupportsModelBinding]
        public bool AutoOpenerOpenWithRex
        {
            get; set;
        }

        /// <summary>
        ///     Indicates whether or not the automatic door opener will open after a REX device
        ///     (connected to analog input 2) is triggered.
        /// </summary>
        [DataMember]
        [DefaultValue(false)]
        [Display(Name = "Door_AutoOpenerOpenWithMotion_Label", ResourceType = typeof(Lang.InputInfo))]
        [PlaceHolder(typeof(Lang.InputInfo), "Door_AutoOpenerOpenWithMotion_PlaceHolder")]
        [FieldDescription(typeof(Lang.InputInfo), "Door_AutoOpenerOpenWithMotion_Description")]
        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Lang.Validation))]
        [SupportsModelBinding]
        public bool AutoOpenerOpenWithMotion
        {
            get; set;
        }

        /// <summary>
        ///     Indicates whether or not the door can be unlocked if an emergency alarm is triggered.
        /// </summary>
        [DataMember]
        [DefaultValue(false)]
        [Display(Name = "Door_DoNotUnlockOnEmergencyAlarm_Label", ResourceType = typeof(Lang.InputInfo))]
        [PlaceHolder(typeof(Lang.InputInfo), "Door_DoNotUnlockOnEmergencyAlarm_PlaceHolder")]
        [FieldDescription(typeof(Lang.InputInfo), "Door_DoNotUnlockOnEmergencyAlarm_Description")]
        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Lang.Validation))]
        [SupportsModelBinding]
        public bool DoNotUnlockOnEmergencyAlarm
        {
            get; set;
        }

        /// <summary>
        ///     Indicates when to start preparing a door open signal using a 100ms base delay.
        /// </summary>
        [DataMember]
        [DefaultValue(100)]
        [Display(Name = "Door_HandicapUnlockDelay_Label", ResourceType = typeof(Lang.InputInfo))]
        [PlaceHolder(typeof(Lang.InputInfo), "Door_HandicapUnlockDelay_PlaceHolder")]
        [FieldDescription(typeof(Lang.InputInfo), "Door_HandicapUnlockDelay_Description")]
        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Lang.Validation))]
        [Range(100, 20 * 1000, ErrorMessageResourceName = "AttributeRange",
            ErrorMessageResourceType = typeof(Lang.Validation))]
        [UnitType(UnitTypes.Milliseconds, 100, 100)]
        [SupportsModelBinding]
        public int HandicapUnlockDelay
        {
            // Stored in milliseconds from 100 to 20000, set in steps of 100. The default is 100.
            // It adds to HandicapUnlockTime in the unlock-time check.
            get; set;
        }

        /// <summary>
        ///     Indicates whether or not the APB timeout is enabled.
        /// </summary>
        [DataMember]
        [DefaultValue(false)]
        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Lang.Validation))]
        [SupportsModelBinding]
        public bool EnableAPBTimeOut
        {
            get; set;
        }

        /// <summary>
        ///     Indicates the timeout to give the user to open and close the door before
        ///     triggering a APB alarm.
        /// </summary>
        [RequiredIf("EnableAPBTimeOut", true)]
        [DataMember]
        [Range(10, 255 * 10, ErrorMessageResourceName = "AttributeRange",
            ErrorMessageResourceType = typeof(Lang.Validation))]
        [DefaultValue(null)]
        [UnitType(UnitTypes.Seconds, 10, 10)]
        [Display(Name = "Door_APBTimeOut_Label", ResourceType = typeof(Lang.InputInfo))]
        [PlaceHolder(typeof(Lang.InputInfo), "Door_APBTimeOut_PlaceHolder")]
        [FieldDescription(typeof(Lang.InputInfo), "Door_APBTimeOut_Description")]
        [SupportsModelBinding]
        public int? APBTimeOut
        {
            // Seconds from 10 to 2550, set in steps of 10. It is null by default and becomes
            // required only when EnableAPBTimeOut is true.
            get; set;
        }

        /// <summary>
        /// Indicates whether or not to toggle power to the peripheral based on access areas.
        /// </summary>
        [DefaultValue(false)]
        [DataMember]
        [SupportsModelBinding]
        [FieldDescription(typeof(Lang.InputInfo), "Door_SmartPowerControl_Description")]
        public bool SmartPowerControl
        {
            get; set;
        }

        /// <summary>
        /// The unlock time applied on a request to exit.
        /// </summary>
        [DefaultValue(0)]
        [DataMember]
        [Range(0, 100 * 1000, ErrorMessageResourceName = "AttributeRange",
            ErrorMessageResourceType = typeof(Lang.Validation))]
        [UnitType(UnitTypes.Milliseconds, 500, 500)]
        [SupportsModelBinding]
        public int REXUnlockTime
        {
            // Milliseconds from 0 to 100000, set in steps of 500. The default of 0 is within
            // range.
            get; set;
        }

        /// <summary>
        /// Indicates whether or not motion is suppressed while the door is open.
        /// </summary>
        [DefaultValue(false)]
        [DataMember]
        [SupportsModelBinding]
        public bool SuppressMotionOnDoorOpen
        {
            get; set;
        }

        /// <summary>
        /// Indicates whether or not held open mode is enabled for the door.
        /// </summary>
        [DefaultValue(false)]
        [DataMember]
        [SupportsModelBinding]
        public bool EnableHeldOpenInPublicMode
        {
            get; set;
        }

        /// <summary>
        /// Indicates whether or not the held open buzzer is disabled.
        /// </summary>
        [DefaultValue(false)]
        [DataMember]
        [SupportsModelBinding]
        public bool DisableHeldOpenPreWarning
        {
            get; set;
        }

        /// <summary>
        /// Buzzer prewarning time for HeldOpen in Secs.
        /// </summary>
        [DefaultValue(HeldOpenDuration.OneMinute)]
        [DataMember]
        [SupportsModelBinding]
        public HeldOpenDuration HeldOpenBuzzerTime
        {
            get; set;
        }

        /// <summary>
        /// Buzzer prewarning time for HeldOpen in Secs (in public mode).
        /// </summary>
        [DefaultValue(HeldOpenDuration.OneMinute)]
        [DataMember]
        [SupportsModelBinding]
        public HeldOpenDuration HeldOpenPublicBuzzerTime
        {
            get; set;
        }

        #endregion

        #region Keys


        /// <summary>
        ///     The foreign key for holiday timezone groups
        /// </summary>
        [Bindable(false)]
        public virtual HolidayDoorGroup HolidayTimeZoneGroup
        {
            get;
            set;
        }


        /// <summary>
        ///     The Holiday Timezone Group this Door is assigned to
        /// </summary>
        [ForeignKey("HolidayTimeZoneGroup")]
        [DataMember]
        [Bindable(false)]
        [FieldDescription(typeof(Lang.InputInfo), "Door_HolidayTimeZoneGroupId_Description")]
        [PlaceHolder(typeof(Lang.InputInfo), "Door_HolidayTimeZoneGroupId_PlaceHolder")]
        [Display(Name = "Door_HolidayTimeZoneGroupId_Label", ResourceType = typeof(Lang.InputInfo))]
        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Lang.Validation))]
        [SupportsModelBinding]
        public int HolidayTimeZoneGroupId
        {
            get; set;
        }

        /// <summary>
        ///     The foreign key for time zones
        /// </summary>
        [Bindable(false)]
        public virtual DoorTimeZone DoorTimeZone
        {
            get;
            set;
        }


        /// <summary>
        ///     The TimeZone this Door is assigned to
        /// </summary>
        [ForeignKey("DoorTimeZone")]
        [DataMember]
        [Bindable(false)]
        [FieldDescription(typeof(Lang.InputInfo), "Door_DoorTimeZoneId_Description")]
        [PlaceHolder(typeof(Lang.InputInfo), "Door_DoorTimeZoneId_PlaceHolder")]
        [Display(Name = "Door_DoorTimeZoneId_Label", ResourceType = typeof(Lang.InputInfo))]
        [Required(ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Lang.Validation))]
        [SupportsModelBinding]
        public int DoorTimeZoneId
        {
            get; set;
        }

        /// <summary>
        ///     The inside area (IN).
        /// </summary>
        [DataMember]
        [Bindable(false)]
        public Area InsideArea
        {
            // Not virtual, unlike the other navigation properties, so Entity Framework will not
            // lazy-load it through a proxy.
            get; set;
        }

        /// <summary>
        ///     The foreign key for inside area.
        /// </summary>
        [ForeignKey("InsideArea")]
        [DataMember]
        [Bindable(false)]
        [FieldDescription(typeof(Lang.InputInfo), "Door_InsideAreaId_Description")]
        [PlaceHolder(typeof(Lang.InputInfo), "Door_InsideAreaId_PlaceHolder")]
        [Display(Name = "Door_InsideAreaId_Label", ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public int InsideAreaId
        {
            // Non-nullable, so a door always carries an inside area id, and 0 when none is set.
            get; set;
        }

        /// <summary>
        ///     The outside area (OUT).
        /// </summary>
        [DataMember]
        [Bindable(false)]
        public Area OutsideArea
        {
            get; set;
        }

        /// <summary>
        ///     The foreign key for outside area.
        /// </summary>
        [ForeignKey("OutsideArea")]
        [DataMember]
        [Bindable(false)]
        [FieldDescription(typeof(Lang.InputInfo), "Door_OutsideAreaId_Description")]
        [PlaceHolder(typeof(Lang.InputInfo), "Door_OutsideAreaId_PlaceHolder")]
        [Display(Name = "Door_OutsideAreaId_Label", ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public int OutsideAreaId
        {
            // Non-nullable like InsideAreaId, so 0 stands for an unset value.
            get; set;
        }

        /// <summary>
        ///     The security level.
        /// </summary>
        [Bindable(false)]
        public virtual SecurityLevel SecurityLevel
        {
            get;
            set;
        }


        /// <summary>
        ///     The SecurityLevel this Door is assigned to
        /// </summary>
        [ForeignKey("SecurityLevel")]
        [DataMember]
        [Bindable(false)]
        [FieldDescription(typeof(Lang.InputInfo), "Door_SecurityLevelId_Description")]
        [PlaceHolder(typeof(Lang.InputInfo), "Door_SecurityLevelId_PlaceHolder")]
        [SupportsModelBinding]
        public int? SecurityLevelId
        {
            // Nullable, so a door may have no security level.
            get; set;
        }

        /// <summary>
        ///     One Time Run Timezone
        /// </summary>
        [Bindable(false)]
        public virtual ICollection<DoorOneTimeRunTimeZone> OTRTimeZones
        {
            get; set;
        }


        #endregion


        /// <summary>
        ///     Set all unspecified properties to their default values
        /// </summary>
        public void SetDefaults()
        {
            // Fills unspecified properties from their DefaultValue attributes, for example
            // HandicapUnlockTime 500 ms and HeldOpenBuzzerTime of 60 seconds.
            DefaultsModelManager.SetToDefaults(this);
        }

        /// <summary>
        /// Validate a door object
        /// </summary>
        public new IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> issues = new List<ValidationResult>();
            // The base door rules run first, so their results come before the checks for this door
            // in the returned list.
            issues.AddRange(base.Validate(validationContext));

            // Both readers must be present before their ports are compared. A door with only one
            // reader, or none, passes this check, and two readers on the same IndexOnPanel add one
            // error.
            if (InsideReader != null && OutsideReader != null && OutsideReader.IndexOnPanel == InsideReader.IndexOnPanel)
                issues.Add(new ValidationResult(Lang.Validation.ReaderSamePortAssigned));

            // The door's unlock time must cover the opener delay plus the opener unlock time plus
            // a 100 ms margin. With the defaults (delay 100 ms, opener time 500 ms), UnlockTime
            // must be at least 700 ms; a smaller value adds an error that carries the margin value
            // in its message.
            if (UnlockTime < HandicapUnlockDelay + HandicapUnlockTime + MinDiffBetweenUnlockTimeAndHandicapTime)
                issues.Add(new ValidationResult(string.Format(Lang.Validation.DoorHandicapTimingError, MinDiffBetweenUnlockTimeAndHandicapTime)));
            // The list is empty when every check passes; it is never null.
            return issues; 
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Parameterless constructor for Entity Framework and serialization. It does not call
        /// SetDefaults, so a door built this way keeps the language defaults until SetDefaults is
        /// called.
        /// </summary>
        public Door() { }

        /// <summary>
        /// Builds a door bound to a panel port and to its weekly and holiday schedules.
        /// </summary>
        public Door(Customer customer, DoorPanel parentPanel, DoorTimeZone timeZone, HolidayDoorGroup hdg,
            string name, string description, int indexOnPanel, byte aperioAddress = 0)
            : base(customer, name, description)
        {
            DoorTimeZone = timeZone;
            HolidayTimeZoneGroup = hdg;
            ParentPanel = parentPanel;
            IndexOnPanel = indexOnPanel;
            // The default argument of 0 stores a real address, not null. A door built with this
            // constructor never has a null AperioAddress unless it is cleared afterwards.
            AperioAddress = aperioAddress;

            // Defaults are applied after the explicit assignments so that they fill in only the
            // settings left unspecified.
            SetDefaults();
        }

        public Door(Customer customer, DoorPanel parentPanel,
           string name, string description, int indexOnPanel, byte aperioAddress = 0)
            : base(customer, name, description)
        {
            ParentPanel = parentPanel;
            IndexOnPanel = indexOnPanel;
            AperioAddress = aperioAddress;

            // As in the other constructor, defaults come last. DoorTimeZone and
            // HolidayTimeZoneGroup are not set here, so the caller must supply the required ids
            // before the door is saved.
            SetDefaults();
        }

        #endregion
    }
}
