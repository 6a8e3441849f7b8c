/*
 * Defines a customer-owned rule group with a validated name and description, linked to
 * administrators many-to-many through RuleGroupAdministrator rows. Deleting a group sets DeletedOn
 * instead of removing the row, and Deleted is derived from DeletedOn when it is read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using CommonValidators;
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;

namespace ProtectorNet.Db
{
    [DataContract]
    public class RuleGroup : ISoftDeletable, IBelongToACustomer
    {
        [DataMember]
        [Key]
        public int Id { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Validation),
            ErrorMessageResourceName = "AttributeRequired")]
        [StringLength(60,
            ErrorMessageResourceType = typeof(Validation),
            ErrorMessageResourceName = "AttributeStringLength")]
        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '\"', '~' ,',' })]
        [SupportsModelBinding]
        [Bindable(true)]
        public string Name { get; set; }

        [DataMember]
        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '\"', '~' })]
        [StringLength(255,
            ErrorMessageResourceType = typeof(Validation),
            ErrorMessageResourceName = "AttributeStringLength")]
        [SupportsModelBinding]
        [Bindable(true)]
        public string Description { get; set; }

        [DataMember]
        [Bindable(false)]
        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// Computed from DeletedOn on each read and neither stored nor serialized; a null DeletedOn
        /// means the group is live.
        /// </summary>
        [NotMapped]
        [IgnoreDataMember]
        [Bindable(false)]
        public bool Deleted => DeletedOn.HasValue;

        /// <summary>
        /// PartitionId and CustomerId carry no DataMember, so data-contract serialization omits
        /// them; their foreign keys to Partition and Customer follow the Id-suffix naming
        /// convention.
        /// </summary>
        public int PartitionId { get; set; }
        public virtual Partition Partition { get; set; }

        public int CustomerId { get; set; }
        public virtual Customer Customer { get; set; }

        /// <summary>
        /// Neither serializer includes this collection, so administrator membership is read or
        /// changed through the RuleGroupAdministrator rows.
        /// </summary>
        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        public ICollection<RuleGroupAdministrator> Administrators { get; set; }
    }
}
