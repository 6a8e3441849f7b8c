/*
 * Customer-defined extra fields for user records, each optionally tied to a partition, plus the
 * list of named options that belongs to a field. A field is soft-deleted through DeletedOn, from
 * which Deleted is derived, and it is guarded by a row version. FieldOptions is serialized
 * together with its field, while FieldValues and the navigation back-references are not. Each
 * option points back to its field through DescriptionFieldId.
 */
using ProtectorNet.CommonActors;
using CommonValidators;
using ProtectorNet.ModelBinder;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    /// <summary>
    /// Settings such as Mandatory, Type, SortOrder and the two Appears flags are all bindable, so
    /// they can be edited through model binding together with the name and format.
    /// </summary>
    [DataContract]
    public class UserDescriptionField : ISoftDeletable, IActor, IBelongToACustomer
    {
        /// <summary>
        /// The parameterless constructor is protected, so code outside derived types has to use the
        /// overload that supplies the customer and name. Both constructors create the two
        /// collections so they never start null.
        /// </summary>
        protected UserDescriptionField()
        {
            FieldValues = new List<UserDescriptionFieldValue>();
            FieldOptions = new List<UserDescriptionFieldOption>();

        }
        public UserDescriptionField(int customerId, string name)
        {
            CustomerId = customerId;
            Name = name;
            FieldValues = new List<UserDescriptionFieldValue>();
            FieldOptions = new List<UserDescriptionFieldOption>();

        }
        [Key]
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// Required rejects empty or whitespace-only names, and the maximum is 60 characters with
        /// no separate minimum. The forbidden set differs from User names: '?' is barred here,
        /// while parentheses, ':' and '`' are allowed.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [StringLength(60, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [FieldDescription(typeof(Lang.InputInfo), "UserDescriptionField_Name_Description"), PlaceHolder(typeof(Lang.InputInfo), "UserDescriptionField_Name_PlaceHolder")]
        [Display(Name = "UserDescriptionField_Name_Label", ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public string Name { get; set; }

        /// <summary>
        /// FormatString is optional and may be null, with at most 128 characters when present.
        /// </summary>
        [StringLength(128, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        [FieldDescription(typeof(Lang.InputInfo), "UserDescriptionField_FormatString_Description"), PlaceHolder(typeof(Lang.InputInfo), "UserDescriptionField_FormatString_PlaceHolder")]
        [Display(Name = "UserDescriptionField_FormatString_Label", ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public string FormatString { get; set; }

        [DataMember]
        [FieldDescription(typeof(Lang.InputInfo), "UserDescriptionField_Mandatory_Description")]
        [Display(Name = "UserDescriptionField_Mandatory_Label", ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public bool Mandatory { get; set; }

        [DataMember]
        [FieldDescription(typeof(Lang.InputInfo), "UserDescriptionField_Type_Description")]
        [SupportsModelBinding]
        public UserDescriptionType Type { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public int SortOrder { get; set; }

        [DataMember]
        [FieldDescription(typeof(Lang.InputInfo), "UserDescriptionField_AppearsInMonitoring_Description")]
        [Display(Name = "UserDescriptionField_AppearsInMonitoring_Label", ResourceType = typeof(Lang.InputInfo))]
        [SupportsModelBinding]
        public bool AppearsInMonitoring { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public bool AppearsInUsersPage { get; set; }

        /// <summary>
        /// Computed from DeletedOn on every read, with no stored column and no serialized value.
        /// </summary>
        [NotMapped]
        [IgnoreDataMember]
        [JsonIgnore]
        public bool Deleted
        {
            get
            {
                if (DeletedOn == null)
                    return false;
                else
                    return true;
            }
        }

        [DataMember]
        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// Row version for optimistic concurrency: saving a field that changed after it was read
        /// fails.
        /// </summary>
        [ConcurrencyCheck]
        [Timestamp]
        public byte[] TimeStamp { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public string MappedToLDAPField { get; set; }

        /// <summary>
        /// Required cannot fail on a non-nullable int, so this marks the owning customer for
        /// metadata rather than catching a missing value.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation)), DisplayName("Customer")]
        [ForeignKey("Customer")]
        [DataMember]
        public int CustomerId { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public virtual Customer Customer { get; set; }

        /// <summary>
        /// Nullable, so a field may belong to no partition at all and then applies without a
        /// partition link.
        /// </summary>
        [DataMember]
        [SupportsModelBinding]
        public int? PartitionId { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public virtual Partition Partition { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public virtual ICollection<UserDescriptionFieldValue> FieldValues { get; set; }
        /// <summary>
        /// Unlike FieldValues, the options are a data member and travel with the field when it is
        /// serialized.
        /// </summary>
        [DataMember]
        public virtual ICollection<UserDescriptionFieldOption> FieldOptions { get; set; }

    }

    /// <summary>
    /// One selectable value of a description field, linked to that field only through
    /// DescriptionFieldId.
    /// </summary>
    [DataContract]
    public class UserDescriptionFieldOption : IActor
    {
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [ForeignKey("DescriptionField")]
        public int DescriptionFieldId { get; set; }


        /// <summary>
        /// The back-reference is not serialized, so a serialized option carries only the id of its
        /// field.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual UserDescriptionField DescriptionField { get; set; }


        [Key]
        [DataMember]
        public int Id { get; set; }


        /// <summary>
        /// The option label is required, so empty or whitespace text fails, and it is limited to
        /// 256 characters.
        /// </summary>
        [DataMember]
        [StringLength(256, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Lang.Validation))]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        public string Name { get; set; }
    }
}
