/*
 * Describes a photo badge template: one named, described, partition-owned and soft-deletable
 * design whose Images and Texts lists hold the elements placed on it. The template and both child
 * lists serialize under DataContract, while the Partition navigation does not. Name keeps the same
 * 60-character and forbidden-punctuation rules as PhotoBadgeImage, and Description is required.
 * PartitionName is its own stored value and is not read from Partition in this class.
 */
using ProtectorNet.CommonActors;
using CommonValidators;
using ProtectorNet.ModelBinder;
using ProtectorNet.Lang;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    [DataContract]
    public class PhotoBadgeTemplate : IActor, ISoftDeletable, IBelongToAPartition
    {
        [DataMember]
        [Key]
        public int Id { get; set; }

        [DataMember]
        [StringLength(60, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeStringLength))]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [SupportsModelBinding]
        public string Name { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [SupportsModelBinding]
        public string Description { get; set; }

        [DataMember]
        public DateTime? DeletedOn { get; set; }

        [NotMapped]
        [IgnoreDataMember]
        public bool Deleted { get => DeletedOn.HasValue; }

        /// <summary>
        /// Unlike PhotoBadgeImage, the partition id is serialized here along with the template.
        /// </summary>
        [ForeignKey(nameof(Partition))]
        [DataMember]
        public int PartitionId { get; set; }

        [DataMember]
        public string PartitionName { get; set; }

        public virtual Partition Partition { get; set; }

        [DataMember]
        public string FrontOrBack { get; set; }

        [DataMember]
        public string TemplateImage { get; set; }

        /// <summary>
        /// PhotoBadgeTemplateImage declares PhotoBadgeTemplateId as its link back, while
        /// PhotoBadgeTemplateText has no such property, so EF Core links the texts through a shadow
        /// key by convention.
        /// </summary>
        [DataMember]
        public List<PhotoBadgeTemplateImage> Images { get; set; }

        [DataMember]
        public List<PhotoBadgeTemplateText> Texts { get; set; }

        [DataMember]
        public string Hash { get; set; }

        [DataMember]
        public string Fill { get; set; }

        /// <summary>
        /// DefaultValue only documents the default; a new instance is already false because that is
        /// the default of bool.
        /// </summary>
        [DefaultValue(false)]
        [DataMember]
        public bool Portrait { get; set; } //determines is badge is landscape or portrait (orientation)
    }
}
