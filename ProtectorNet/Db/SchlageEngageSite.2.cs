/*
 * Describes an Engage site bound to one partition. It carries the account and key details linked
 * to the site and the list of devices found for it. The row is soft-deleted through DeletedOn, and
 * every property except Deleted and the Partition navigation is marked as a data member.
 */
using CommonValidators;
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    [DataContract]
    public class SchlageEngageSite : IActor, ISoftDeletable, IBelongToAPartition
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
        public string Name { get; set; }

        [DataMember]
        public DateTime? DeletedOn { get; set; }

        [NotMapped]
        [IgnoreDataMember]
        public bool Deleted => DeletedOn.HasValue;

        /// <summary>
        /// The ForeignKey attribute ties this id to the Partition navigation property below.
        /// </summary>
        [DataMember]
        [ForeignKey("Partition")]
        public int PartitionId { get; set; }

        /// <summary>
        /// SiteId is a separate value from the Id key and is not used as the primary key.
        /// </summary>
        [DataMember]
        public int SiteId { get; set; }
      
        /// <summary>
        /// Stored and serialized as its own string; nothing in this class keeps it equal to the
        /// partition's name, so changing PartitionId does not update it.
        /// </summary>
        [DataMember]
        public string PartitionName { get; set; }
        public virtual Partition Partition { get; set; }

        //Unique client api key
        [DataMember]
        public string SiteKey { get; set; }

        //converted key to Base64
        [DataMember]
        public string Base64SiteKey { get; set; }
        
        [DataMember]
        public string SerialNumber { get; set; }

        //email of user account linked to site key
        [DataMember]
        public string Email { get; set; }

        //password of account linked to site key
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// Marked as a data member, so a serialized site carries its full device list.
        /// </summary>
        [DataMember]
        public List<SchlageDevice> Devices { get; set; }
    }
}
