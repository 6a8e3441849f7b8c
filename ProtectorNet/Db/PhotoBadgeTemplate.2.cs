/*
 * Defines a photo badge template and its parts. The template carries name, description, side,
 * background image, fill, orientation and a hash, and owns lists of positioned image and text
 * elements. All three classes are soft-deletable through DeletedOn, with Deleted computed from it
 * and kept out of both the database and serialization. Each element records its offsets together
 * with the canvas size it was placed on.
 */
using CommonValidators;
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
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

        /// <summary>
        /// Same rule as the badge image name: required, at most 60 characters, none of the listed
        /// characters.
        /// </summary>
        [DataMember]
        [Required(
            ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Validation)
            )]
        [StringLength(
            60,
            ErrorMessageResourceName = "AttributeStringLength",
            ErrorMessageResourceType = typeof(Validation)

          )]
        [MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [SupportsModelBinding]
        public string Name { get; set; }
        /// <summary>
        /// Required, but unlike Name it has no length limit or character filter.
        /// </summary>
        [DataMember]
        [Required(
            ErrorMessageResourceName = "AttributeRequired",
            ErrorMessageResourceType = typeof(Validation)
            )]

        [SupportsModelBinding]
        public string Description { get; set; }

        [DataMember]
        public DateTime? DeletedOn { set; get; }
        [NotMapped]
        [IgnoreDataMember]
        public bool Deleted => DeletedOn.HasValue;

        [DataMember]
        [ForeignKey(nameof(Partition))]
        public int PartitionId { get; set; }
        /// <summary>
        /// Serialized next to PartitionId, while the Partition navigation below has no DataMember
        /// and stays out of the contract.
        /// </summary>
        [DataMember]
        public string PartitionName { get; set; }

        public virtual Partition Partition { get; set; }

        [DataMember]
        public string FrontOrBack { get; set; }
        [DataMember]
        public string TemplateImage { get; set; }
        [DataMember]
        public List<PhotoBadgeTemplateImage> Images {get;set;}
        [DataMember]
        public List<PhotoBadgeTemplateText> Texts {get;set;}
        [DataMember]
        public string Hash { get; set; }
        [DataMember]

        public string Fill { get; set; }
        /// <summary>
        /// DefaultValue only describes the default to code that reads the attribute; it does not
        /// assign it, and a new bool is false anyway.
        /// </summary>
        [DataMember]

        [DefaultValue(false)]
        public bool Portrait { get; set; }
    }

    /// <summary>
    /// The table name is set explicitly to the class name.
    /// </summary>
    [Table(nameof (PhotoBadgeTemplateImage))]
    public class PhotoBadgeTemplateImage : ISoftDeletable
    {

        [DataMember]
        public DateTime? DeletedOn { set; get; }
        [NotMapped]
        [IgnoreDataMember]
        public bool Deleted => DeletedOn.HasValue;
        /// <summary>
        /// Follows the EF naming convention for a foreign key to PhotoBadgeTemplate, tying each
        /// image row to the template that lists it in Images.
        /// </summary>
        public int PhotoBadgeTemplateId { get; set; }
        public int Id { get; set; }
        public string Src { get; set; }
        /// <summary>
        /// Offsets and canvas sizes are doubles, while the image's own height and width are whole
        /// numbers.
        /// </summary>
        public Double OffsetLeft { get; set; }
        public Double OffsetTop { get; set; }
        public int ImgHeight { get; set; }
        public int ImgWidth { get; set; }
        public Double CanvasHeight { get; set; }
        public Double CanvasWidth { get; set; }
        public bool Background { get; set; }
        public bool DynamicImage { get; set; }
        public bool Cover { get; set; }
        public string Filter { get; set; }

    }

    /// <summary>
    /// One text element of a template; its font settings are kept as plain strings, not parsed
    /// values.
    /// </summary>
    public class PhotoBadgeTemplateText : ISoftDeletable
    {

        [DataMember]
        public DateTime? DeletedOn { set; get; }
        [NotMapped]
        [IgnoreDataMember]
        public bool Deleted => DeletedOn.HasValue;
        public int Id { get; set; }
        public string Value { get; set; }
        public Double OffsetLeft { get; set; }
        public Double OffsetTop { get; set; }
        public string FontSize { get; set; }
        public string FontFamily { get; set; }
        public string FontColor { get; set; } 
        public string TextDecoration { get; set; }
        public Double CanvasHeight { get; set; }
        public Double CanvasWidth { get; set; }
        public bool DynamicText { get; set; }
        public string Class { get; set; }
    }


}
