/*
 * Describes one text element on a badge template canvas, soft-deleted through DeletedOn, with its
 * offsets, the canvas size they refer to and its styling. Font size, family, colour and decoration
 * are free strings that are not checked here. With no template id property, EF Core ties each row
 * to PhotoBadgeTemplate.Texts through a shadow key.
 */
using ProtectorNet.CommonActors;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    public class PhotoBadgeTemplateText : ISoftDeletable
    {
        [DataMember]
        public DateTime? DeletedOn { get; set; }

        [NotMapped]
        [IgnoreDataMember]
        public bool Deleted { get => DeletedOn.HasValue; }

        public int Id { get; set; }

        public string Value { get; set; }

        public double OffsetLeft { get; set; }

        public double OffsetTop { get; set; }

        public string FontSize { get; set; }

        public string FontFamily { get; set; }

        public string FontColor { get; set; }

        public string TextDecoration { get; set; }

        public double CanvasHeight { get; set; }

        public double CanvasWidth { get; set; }

        public bool DynamicText { get; set; }

        public string Class { get; set; }

    }
}
