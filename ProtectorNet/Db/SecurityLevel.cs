/*
 * Models a numbered security level for one customer, with a name, description, disabled flag and
 * door mode. The door mode lives in one private int exposed by two properties. DoorState gives it
 * as the DoorTimeZoneMode enum for code, and DoorStateVal gives it as the int mapped to the
 * DoorState column and serialized. A rowversion TimeStamp guards concurrent updates.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.ModelBinder;
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;
using System.Runtime.Serialization;
using System.ComponentModel;
using ProtectorNet.Controllers.Gen1.Abstract;
using CommonValidators;

/* THIS ENTITY IS SYNCHRONIZED FROM THE INP
 */

namespace ProtectorNet.Db
{
    [Serializable]
    public class SecurityLevel : IDisplayable, IActor, IBelongToACustomer
    {

        /// <summary>
        /// Single backing store for both DoorState and DoorStateVal, so a write through either one
        /// is seen by the other.
        /// </summary>
        int doorState;

        public SecurityLevel() { }

        /// <summary>
        /// The disabled parameter defaults to true, so a level built with only the first four
        /// arguments starts disabled, although the Disabled property's DefaultValue is false.
        /// </summary>
        public SecurityLevel(int level, string name, string desription, DoorTimeZoneMode mode, bool disabled = true)
        {
            Level = level;
            Name = name;
            Description = desription;
            DoorState = mode;
            Disabled = disabled;
        }
        [DataMember]
        [Range(0,15,
            ErrorMessageResourceType = typeof(Validation),
            ErrorMessageResourceName = "AttributeRange")]
        [FieldDescription(typeof(InputInfo), "SecurityLevel_Level_Description")]
        [PlaceHolder(typeof(InputInfo), "SecurityLevel_Level_PlaceHolder")]
        [Display(Name = "SecurityLevel_Level_Label", ResourceType = typeof(InputInfo))]
        public int Level { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation),
            ErrorMessageResourceName = "AttributeRequired")]
        [DefaultValue(false)]
        [FieldDescription(typeof(InputInfo), "SecurityLevel_Disabled_Description")]
        [PlaceHolder(typeof(InputInfo), "SecurityLevel_Disabled_PlaceHolder")]
        [Display(Name = "SecurityLevel_Disabled_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public bool Disabled { get; set; }

        /// <summary>
        /// The database sets this rowversion on every write. An update whose TimeStamp no longer
        /// matches the stored one fails with a concurrency error instead of overwriting the other
        /// change.
        /// </summary>
        [ConcurrencyCheck]
        [Timestamp]
        public byte[] TimeStamp { get; set; }

        /// <summary>
        /// Neither mapped nor serialized; it only casts the stored int, so any int in the column
        /// converts, including one with no named DoorTimeZoneMode member.
        /// </summary>
        [NotMapped]
        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        public DoorTimeZoneMode DoorState
        {
            get => (DoorTimeZoneMode)doorState;
            set => doorState = (int)value;
        }

        /// <summary>
        /// Carries the column mapping and the serialized value. The setter is protected, so other
        /// code changes the mode through DoorState; for example, setting DoorState to a mode whose
        /// value is 2 makes DoorStateVal read 2.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation),
            ErrorMessageResourceName = "AttributeRequired")]
        [DisplayName("DoorState")]
        [Column("DoorState")]
        [DataMember]
        [SupportsModelBinding]
        public int DoorStateVal
        {
            get { return (doorState); }
            protected set { doorState = value; }
        }

        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        [Bindable(false)]
        public virtual Customer Customer { get; set; }

        /// <summary>
        /// Serialized but not bindable, so the owner is set by code rather than from bound input.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation),
            ErrorMessageResourceName = "AttributeRequired")]
        [DisplayName("Customer")]
        [ForeignKey("Customer")]
        [DataMember]
        [Bindable(false)]
        public int CustomerId { get; set; }

        [Key]
        [DataMember]
        public int Id { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation),
            ErrorMessageResourceName = "AttributeRequired")]
        [StringLength(32,
            ErrorMessageResourceType = typeof(Validation),
            ErrorMessageResourceName = "AttributeStringLength")]
        [DataMember]
        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '\"', '~', ',' })]
        [FieldDescription(typeof(InputInfo), "SecurityLevel_Name_Description")]
        [PlaceHolder(typeof(InputInfo), "SecurityLevel_Name_PlaceHolder")]
        [Display(Name = "SecurityLevel_Name_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public string Name { get; set; }

        [StringLength(255,
            ErrorMessageResourceType = typeof(Validation),
            ErrorMessageResourceName = "AttributeStringLength")]
        [DataMember]
        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '\"', '~' })]
        [FieldDescription(typeof(InputInfo), "SecurityLevel_Description_Description")]
        [PlaceHolder(typeof(InputInfo), "SecurityLevel_Description_PlaceHolder")]
        [Display(Name = "SecurityLevel_Description_Label", ResourceType = typeof(InputInfo))]
        [SupportsModelBinding]
        public string Description { get; set; }

    }
}
