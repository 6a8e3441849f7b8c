/*
 * Records one administrator change for the audit trail: when and from which address it happened,
 * the target object and an optional child object (type, id and name), the kind of activity with
 * its parameters, and the change text. Every entry belongs to a customer and an administrator,
 * while a partition is optional. ParentId and Parent let an entry hang under another entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using ProtectorNet.CommonActors;

namespace ProtectorNet.Db
{
    [DataContract]
    public class AdministrativeActivity 
    {
        [Key]
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public DateTime ChangedOn { get; set; }

        [DataMember]
        public string IpAddress { get; set; }

        [DataMember]
        public string TargetType { get; set; }

        [DataMember]
        public int TargetId { get; set; }

        [DataMember]
        public string TargetName { get; set; }

        [DataMember]
        public string ChildType { get; set; }

        [DataMember]
        public int? ChildId { get; set; }

        [DataMember]
        public string ChildName { get; set; }

        [DataMember]
        public ActivityType ActivityType { get; set; }

        [DataMember]
        public string ActivityParams { get; set; }

        /// <summary>
        /// The DefaultValue attribute is metadata only, because nothing in this class applies it,
        /// and the property stays nullable.
        /// </summary>
        [DataMember]
        [DefaultValue(AdminLogSourceType.Administrator)]
        public AdminLogSourceType? Source { get; set; }

        [DataMember]
        public string Changes { get; set; }

        /// <summary>
        /// Null for an entry that has no parent entry.
        /// </summary>
        [DataMember]
        public long? ParentId { get; set; }

        [DataMember]
        public AdministrativeActivity Parent { get; set; }

        public virtual List<AdministrativeActivity> Related { get; set; }

        [DataMember]
        [ForeignKey("Customer")]
        public int CustomerId { get; set; }

        public virtual Customer Customer { get; set; }

        [DataMember]
        [ForeignKey("Partition")]
        public int? PartitionId { get; set; }

        public virtual Partition Partition { get; set; }

        [DataMember]
        [ForeignKey("Administrator")]
        public int AdministratorId { get; set; }

        public virtual Administrator Administrator { get; set; }
    }
}
