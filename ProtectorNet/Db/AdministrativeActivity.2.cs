/*
 * Entity for one logged administrative action: when and from which IP address it happened, which
 * administrator did it, and the target and optional child object, each named by type, id and name.
 * It also holds string parameters and change text. Activities link to a parent through ParentId
 * and Parent, and list others in Related.
 */
using ProtectorNet.CommonActors;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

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

        [DataMember]
        public string Changes { get; set; }


        /// <summary>
        /// Null for a top-level activity. Parent is a DataMember, so a serialized activity carries
        /// its parent object as well, unlike Related.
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


        /// <summary>
        /// Nullable, so an activity may have no partition, while CustomerId and AdministratorId are
        /// plain ints and always hold a value.
        /// </summary>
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
