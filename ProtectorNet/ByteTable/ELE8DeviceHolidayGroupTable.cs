/*
 * Describes one holiday entry in an ELE8 device holiday group: its panel, its group and slot
 * position, its calendar date and an optional time zone index. The attribute ranges carry all the
 * checks, and Validate adds no rule of its own.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using ProtectorNet.Lang;

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// Only Id, CustomerId and PanelId carry [DataMember], so a data-contract serializer writes
    /// just those three. The position, date and time zone values are left out.
    /// </summary>
    [DataContract]
    public class ELE8DeviceHolidayGroupTable : IValidatableObject
    {
        /* ELE8DeviceHolidayGroupTable does not need Tenant Id as it does not have a Site Id */
        [Key]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int Id { get; set; }

        [Range(1, int.MaxValue)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int CustomerId { get; set; }

        [Range(1, int.MaxValue)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int PanelId { get; set; }

        /// <summary>
        /// Groups 0–7 and slots 0–49 match the formatter's 8 groups of 50 eight-byte slots. Values
        /// outside these ranges fail validation here and are skipped when formatting.
        /// </summary>
        [Range(0d, 7d)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int GroupIndex { get; set; }

        [Range(0d, 49d)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int LocalIndex { get; set; }

        /// <summary>
        /// The formatter keeps only the low byte of the year, so 2009 is sent as 217.
        /// </summary>
        [Range(2000, 2099, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int Year { get; set; }

        [Range(1, 12, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int Month { get; set; }

        /// <summary>
        /// The day is checked on its own, so a date such as 31 February passes.
        /// </summary>
        [Range(1, 31 , ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int Date { get; set; }

        /// <summary>
        /// A null value is written to the panel as time zone 0.
        /// </summary>
        [Range(0d, 49d)]
        public int? TimeZoneIndex { get; set; }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();

            return results;
        }
    }
}
