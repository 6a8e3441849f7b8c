/*
 * Holds a named, soft-deletable privilege template owned by one administrator, with its content
 * kept as a single string in Template. Name must be 1 to 60 characters and may not contain the
 * listed punctuation. The Administrator navigation and the computed Deleted flag are kept out of
 * JSON, data contract serialization and model binding.
 */
using ProtectorNet.CommonActors;
using CommonValidators;
using ProtectorNet.ModelBinder;
using ProtectorNet.Lang;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace ProtectorNet.Db
{
    public class PrivilegeTemplate : IActor, ISoftDeletable
    {
        /// <summary>
        /// Stored as one opaque string; this class neither parses nor validates its content.
        /// </summary>
        public string Template { get; set; }

        /// <summary>
        /// Required can never fail on a non-nullable int, so a value of 0 also passes validation;
        /// Bindable(false) stops it from being set through model binding.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [ForeignKey(nameof(Administrator))]
        [Bindable(false)]
        public int AdministratorId { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [Bindable(false)]
        public virtual Administrator Administrator { get; set; }

        [Key]
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [MayNotContainValidator(new char[] { '#', '$', '%', '^', '&', '*', '(', ')', '@', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '"', '~', ',' })]
        [StringLength(60, MinimumLength = 1, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeStringLength))]
        public string Name { get; set; }

        [DataMember]
        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// Derived from DeletedOn only, with no column or serialized field of its own.
        /// </summary>
        [NotMapped]
        [IgnoreDataMember]
        [JsonIgnore]
        [Bindable(false)]
        public bool Deleted { get => DeletedOn.HasValue; }
    }
}
