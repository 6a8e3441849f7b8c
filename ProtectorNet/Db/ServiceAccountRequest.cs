/*
 * Records a request for a service account. It holds the requester's name, the request's IP
 * address, a callback URL and the wanted permissions or system-admin rights, along with the
 * request's status and timestamps. AdministratorId may stay null, while CustomerId is required but
 * kept out of every serialized form, so it has to be set in code before validation.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using ProtectorNet.CommonActors;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Lang;
using Newtonsoft.Json;
using CommonValidators;

namespace ProtectorNet.Db
{
    [DataContract]
    public class ServiceAccountRequest : IActor
    {
        [Key]
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public ServiceAccountRequestStatus Status { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation),
            ErrorMessageResourceName = "AttributeRequired")]
        [StringLength(255, MinimumLength = 5,
            ErrorMessageResourceType = typeof(Validation),
            ErrorMessageResourceName = "AttributeStringLength")]
        [DataMember]
        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '\"', '~' })]
        public string Name { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation),
            ErrorMessageResourceName = "AttributeRequired")]
        [StringLength(5, MinimumLength = 5,
            ErrorMessageResourceType = typeof(Validation),
            ErrorMessageResourceName = "AttributeStringLength")]
        [DataMember]
        public string Language { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation),
            ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        [IPAddress]
        public string IPAddress { get; set; }

        /// <summary>
        /// Required, but its format is not checked here, so any non-empty string passes.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation),
            ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public string CallbackURL { get; set; }

        [DataMember]
        public bool RequestedSysAdmin { get; set; }

        /// <summary>
        /// Kept as a single string; nothing here splits or checks it.
        /// </summary>
        [DataMember]
        public string RequestedPermissionsCSV { get; set; }

        [DataMember]
        public DateTime RequestedOn { get; set; }

        [DataMember]
        public DateTime UpdatedOn { get; set; }

        /// <summary>
        /// Nullable, so a request can exist with no administrator linked.
        /// </summary>
        [DataMember]
        [ForeignKey("Administrator")]
        public int? AdministratorId { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public virtual Administrator Administrator { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public virtual Customer Customer { get; set; }

        /// <summary>
        /// Hidden from both data-contract and JSON serialization, so clients never send or receive
        /// it, and the Required check passes only once code has filled it.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation),
            ErrorMessageResourceName = "AttributeRequired")]
        [ForeignKey("Customer")]
        [IgnoreDataMember]
        [JsonIgnore]
        public int CustomerId { get; set; }
    }
}
