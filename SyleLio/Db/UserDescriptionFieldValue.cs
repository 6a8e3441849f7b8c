/*
 * Stores the value that one user has for one description field, linked to both through foreign
 * keys. Only the ids and the value are serialized, while the navigation objects are excluded.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using ProtectorNet.Lang;

namespace ProtectorNet.Db
{
    [DataContract]
    public class UserDescriptionFieldValue
    {
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [StringLength(256, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeStringLength")]
        [DataMember]
        public string Value { get; set; }



        /// <summary>
        /// Always the empty string; it has no setter and is not a data member.
        /// </summary>
        public string Name => string.Empty;

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DisplayName("DescriptionField")]
        [ForeignKey("DescriptionField")]
        [DataMember]
        public int DescriptionFieldId { get; set; }
        /// <summary>
        /// Excluded from both DataContract and Newtonsoft serialization, so read DescriptionFieldId
        /// for the link.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual UserDescriptionField DescriptionField { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DisplayName("User")]
        [ForeignKey("User")]
        [DataMember]
        public int UserId { get; set; }
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual User User { get; set; }
    }
}
