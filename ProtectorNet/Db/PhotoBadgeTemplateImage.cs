/*
 * Describes one image placed on a badge template canvas, mapped to the PhotoBadgeTemplateImage
 * table and soft-deleted through DeletedOn. Its offsets are stored together with the canvas size
 * they were measured against, while ImgHeight and ImgWidth hold the image size as whole numbers.
 */
using ProtectorNet.CommonActors;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    [Table("PhotoBadgeTemplateImage")]

    public class PhotoBadgeTemplateImage : ISoftDeletable
    {
        [DataMember]
        public DateTime? DeletedOn { get; set; }

        [NotMapped]
        [IgnoreDataMember]
        public bool Deleted { get => DeletedOn.HasValue; }

        /// <summary>
        /// Foreign key to the owning PhotoBadgeTemplate, matched to the template's Images list by
        /// EF Core naming convention.
        /// </summary>
        public int PhotoBadgeTemplateId { get; set; }

        public int Id { get; set; }

        public string Src { get; set; }

        public double OffsetLeft { get; set; }

        public double OffsetTop { get; set; }

        public int ImgHeight { get; set; }

        public int ImgWidth { get; set; }

        public double CanvasHeight { get; set; }

        public double CanvasWidth { get; set; }

        public bool Background { get; set; }

        public bool DynamicImage { get; set; }

        public bool Cover { get; set; }

        public string Filter { get; set; }
    }
}
