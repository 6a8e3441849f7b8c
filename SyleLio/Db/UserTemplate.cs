/*
 * Describes a named template text owned by one administrator, with a Global flag, and soft deleted
 * through DeletedOn.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using ProtectorNet.Lang;
using ProtectorNet.CommonActors;
using CommonValidators;

namespace ProtectorNet.Db
{
    [DataContract]
    public class UserTemplate : IActor, ISoftDeletable
    {
        [DataMember]
        public string Template { get; set; }
        [DataMember]
        public bool Global { get; set; }
        [Key]
        [DataMember]
        public int Id { get; set; }
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        [MayNotContainValidator('#', '$', '%', '^', '&', '*', '(', ')', '@', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '"', '~', ',')]
        [StringLength(60, MinimumLength = 1, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeStringLength")]
        public string Name { get; set; }
        /// <summary>
        /// A null DeletedOn means the template is active, and any value marks it deleted and makes
        /// Deleted true.
        /// </summary>
        [DataMember]
        public DateTime? DeletedOn { get; set; }
        [NotMapped]
        [IgnoreDataMember]
        [JsonIgnore]
        [Bindable(false)]
        public bool Deleted => DeletedOn.HasValue;
        /// <summary>
        /// Every template needs an owning administrator, and both the owner id and the navigation
        /// are marked not bindable, while the navigation is also excluded from serialization.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        [ForeignKey("Administrator")]
        [Bindable(false)]
        public int AdministratorId { get; set; }
        [IgnoreDataMember]
        [JsonIgnore]
        [Bindable(false)]
        public virtual Administrator Administrator { get; set; }
    }
}
