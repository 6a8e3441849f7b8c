/*
 * Defines a customer-owned, soft-deletable group that ties administrators to a set of privileges.
 * Name and Description are validated and bindable, while CreatedOn and DeletedOn are marked not
 * bindable. Unlike RuleGroup, its Administrators collection is serialized, while Privileges,
 * Customer and CustomerId are not.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.ModelBinder;
using CommonValidators;

namespace ProtectorNet.Db
{
    [DataContract]
    public class SecurityGroup : ISoftDeletable, IBelongToACustomer, IActor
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
        [MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '\"', '~', ',' })]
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

        /// <summary>
        /// Non-nullable, so every group holds a creation time; Bindable(false) marks it as a
        /// property that is not filled from bound input.
        /// </summary>
        [DataMember]
        [Bindable(false)]
        public DateTime CreatedOn { get; set; }

        [DataMember]
        [Bindable(false)]
        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// Derived from DeletedOn on every read and never stored or serialized.
        /// </summary>
        [NotMapped]
        [IgnoreDataMember]
        [Bindable(false)]
        public bool Deleted => DeletedOn.HasValue;

        // Do this privileges represent an inclusive set to add
        // This is for fast assignment of privs when creating a security group
        [DataMember]
        [SupportsModelBinding]
        public bool InclusivePermissionAdd { get; set; }

        /// <summary>
        /// CustomerId has no DataMember, so a serialized group neither shows nor accepts its owner.
        /// </summary>
        public int CustomerId { get; set; }
        public virtual Customer Customer { get; set; }

        /// <summary>
        /// Serialized as join rows that carry both ids. Each row hides its navigation properties,
        /// so serializing the group does not loop back into it.
        /// </summary>
        [DataMember]
        public ICollection<SecurityGroupAdministrator> Administrators { get; set; }
        /// <summary>
        /// No DataMember, so privileges are left out of data-contract output.
        /// </summary>
        public ICollection<Privilege> Privileges { get; set; }

    }
}
