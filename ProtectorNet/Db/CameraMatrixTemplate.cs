/*
 * Stores a named camera-grid layout as text, owned by an administrator, with a Global flag and
 * soft deletion through DeletedOn.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;

namespace ProtectorNet.Db
{
    [DataContract]
    public class CameraMatrixTemplate : IActor, ISoftDeletable
    {
        [DataMember]
        public string Template { get; set; }

        [DataMember]
        public bool Global { get; set; }

        [Key]
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// Required, 1 to 60 characters; besides the symbols blocked on other names, parentheses
        /// and colons are refused here, while question marks are allowed.
        /// </summary>
        [StringLength(60, MinimumLength = 1, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof (Validation))]
        [DataMember]
        [CommonValidators.MayNotContainValidator(new[] { '#', '$', '%', '^', '&', '*', '(', ')', '@', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '"', '~', ',' })]
        [Required( ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof (Validation))]
        public string Name { get; set; }

        [DataMember]

        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// Derived from DeletedOn and neither stored nor serialized.
        /// </summary>
        [NotMapped]
        [IgnoreDataMember]
        [JsonIgnore]
        [Bindable(false)]
        public bool Deleted => this.DeletedOn.HasValue;

        /// <summary>
        /// Required key of the owning administrator; the navigation below is hidden from JSON and
        /// data contract output, so clients see only this key.
        /// </summary>
        [DataMember]
        [Required(
            ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [ForeignKey("Administrator")]
        [Bindable(false)]
        public int AdministratorId { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [Bindable(false)]
        public virtual Administrator Administrator { get; set; }
    }
}
