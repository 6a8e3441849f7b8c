/*
 * Stores one push subscription for an administrator: the endpoint, public key and auth values used
 * to deliver pushes, plus a device label and creation time. The three delivery values are required
 * and excluded from both data-contract and Newtonsoft JSON output, so serialized copies carry only
 * label, state, time and owner id. Soft deletion is recorded in DeletedOn, with Deleted computed
 * from it.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using ProtectorNet.Lang;
using System.Text.Json;

namespace ProtectorNet.Db
{
    [DataContract]
    [Table("AdministratorPushSubscriptions")]
    public class AdministratorPushSubscription : ProtectorNet.CommonActors.ISoftDeletable
    {
        [DataMember]
        [Key]
        [Bindable(false)]
        public int Id { get; set; }
        /// <summary>
        /// Independent of soft deletion; a subscription can be disabled without being deleted, or
        /// the reverse.
        /// </summary>
        [DataMember]
        [ProtectorNet.ModelBinder.SupportsModelBinding]
        public bool Disabled { get; set; }
        /// <summary>
        /// Length must be 2–100 and none of the listed characters may appear.
        /// </summary>
        [DataMember]
        [StringLength(100, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [CommonValidators.MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '(', ')', '@', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '"', '~', ',' })]
        [ProtectorNet.ModelBinder.SupportsModelBinding]
        public string Device { get; set; }
        [DataMember]
        public DateTime CreatedOn { get; set; }
        [IgnoreDataMember]
        [JsonIgnore]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public string Endpoint { get; set; }
        [IgnoreDataMember]
        [JsonIgnore]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public string PublicKey { get; set; }
        [IgnoreDataMember]
        [JsonIgnore]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public string Auth { get; set; }
        [DataMember]
        [Required]
        [ForeignKey("Administrator")]
        public int AdministratorId { get; set; }
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual Administrator Administrator { get; set; }
        [Bindable(false)]
        public DateTime? DeletedOn { get; set; }
        /// <summary>
        /// True for any DeletedOn value; DeletedOn itself is outside the data contract, so
        /// receivers see neither.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        [Bindable(false)]
        public bool Deleted { get { return DeletedOn != null ? true : false; } }
    }
}
