/*
 * Holds one holiday time-zone row for a user on a panel: CustomerId and Index form the composite
 * key, PanelId names the panel, Hour and Min give a time of day, and Mode is checked against
 * UserTimeZoneMode. Checks come from the data-annotation attributes, since Validate adds none of
 * its own.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.ByteTable
{
    [DataContract]
    public class ELE8UserHolidayTimeZoneTable : IValidatableObject
    {
        /// <summary>
        /// Returns an empty list, so object-level validation never rejects a row and only the
        /// property attributes can fail.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> results = new List<ValidationResult>();
            return results;
        }

        /// <summary>
        /// Column Order puts CustomerId first and Index second in the composite key.
        /// </summary>
        [Key]
        [Range(1, Int32.MaxValue)]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [Column(Order = 1)]
        [DataMember]
        public int CustomerId { get; set; }

        /// <summary>
        /// Required never fails on a non-nullable int, so the Range minimum of 1 is what rejects a
        /// default of 0.
        /// </summary>
        [Range(1, Int32.MaxValue)]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [DataMember]
        public int PanelId { get; set; }

        /// <summary>
        /// The bounds are inclusive, so this allows fifty slots, 0 through 49.
        /// </summary>
        [Key]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [Range(0d, 49d)]
        [Column(Order = 2)]
        [DataMember]
        public int Index { get; set; }

        /// <summary>
        /// With Min, this allows times from 00:00 to 23:59.
        /// </summary>
        [Range(0, 23, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [DataMember]
        public int Hour { get; set; }

        [Range(0, 59, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [DataMember]
        public int Min { get; set; }

        /// <summary>
        /// Stored as an int, but the value must be defined in UserTimeZoneMode.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [EnumDataType(typeof(UserTimeZoneMode))]
        [DataMember]
        public int Mode { get; set; }
    }
}
