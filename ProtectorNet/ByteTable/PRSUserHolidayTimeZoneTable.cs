/*
 * Describes one user holiday time zone entry as a data-contract row whose checks come from
 * attributes. Validate adds no results, so the range, required and enum attributes are all that
 * constrain a row.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.ByteTable
{
    [DataContract]
    public class PRSUserHolidayTimeZoneTable : IValidatableObject
    {
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            return new List<ValidationResult>();
        }

        /// <summary>
        /// CustomerId and Index form the composite key, in that column order. PanelId is not part
        /// of the key.
        /// </summary>
        [Key]
        [Column(Order = 1)]
        [Range(1, Int32.MaxValue)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        public int CustomerId { get; set; }

        [Range(1, Int32.MaxValue)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        public int PanelId { get; set; }

        /// <summary>
        /// Index 0 to 49 selects one of the fifty 16-byte slots the formatter writes. The formatter
        /// also skips values of 50 or more.
        /// </summary>
        [Key]
        [Column(Order = 2)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [Range(0, 49)]
        [DataMember]
        public int Index { get; set; }

        [Range(0, 23, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation))]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        public int Hour { get; set; }

        [Range(0, 59, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation))]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        public int Min { get; set; }

        /// <summary>
        /// Mode must be a defined UserTimeZoneMode value. The formatter writes it as a single byte.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [EnumDataType(typeof(UserTimeZoneMode))]
        [DataMember]
        public int Mode { get; set; }
    }
}
