/*
 * Records one holiday time-zone entry for elevator floors: within time-zone Index, at Hour:Min,
 * the given Mode applies. The row is serialized through its DataMember properties and checked only
 * by annotations, since Validate returns no results. Index, Hour and Min are the ordered composite
 * key columns, and the collection separately rejects rows that repeat that triple.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;

namespace ProtectorNet.ByteTable
{
    [DataContract]
    public class PRSEFloorHolidayTimeZoneTable : IValidatableObject
    {
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var validationResults = new List<ValidationResult>();

            return validationResults;
        }


        #region Required

        /// <summary>
        /// CustomerId is also marked as a key but has no Column order, unlike the three time
        /// fields.
        /// </summary>
        [Key]
        [Range(1, int.MaxValue)]
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int CustomerId { get; set; }


        [Range(1, int.MaxValue)]
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int PanelId { get; set; }

        /// <summary>
        /// Validation allows 0–49, but the holiday formatter writes only indexes 0 through 15 and
        /// skips the rest.
        /// </summary>
        [Key]
        [Column(Order = 2)]
        [Range(0d, 49d)]
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public long Index { get; set; }

        [Key]
        [Column(Order = 3)]
        [Range(0, 23, ErrorMessageResourceName = nameof(Validation.AttributeRange), ErrorMessageResourceType = typeof(Validation))]
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int Hour { get; set; }

        [Key]
        [Column(Order = 4)]
        [Range(0, 59, ErrorMessageResourceName = nameof(Validation.AttributeRange), ErrorMessageResourceType = typeof(Validation))]
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int Min { get; set; }

        /// <summary>
        /// Stored as an int, but EnumDataType rejects any value that is not a defined member of
        /// FloorTimeZoneMode.
        /// </summary>
        [EnumDataType(typeof(FloorTimeZoneMode))]
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int Mode { get; set; }

        #endregion

    }
}
