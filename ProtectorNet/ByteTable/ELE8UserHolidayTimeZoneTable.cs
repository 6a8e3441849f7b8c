/*
 * Describes one holiday time-zone entry: rows are keyed by CustomerId and Index, Index picks the
 * entry's 16-byte slot in the bank, and the formatter writes Hour, Min and Mode as one byte each.
 * All constraints come from the attributes, because Validate adds no results.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;

namespace ProtectorNet.ByteTable
{
    [DataContract]
    public class ELE8UserHolidayTimeZoneTable : IValidatableObject
    {

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();

            return results;
        }

        /// <summary>
        /// CustomerId is the first part of the composite key with Index. Range rejects 0 and
        /// negative values.
        /// </summary>
        [Key, Column(Order = 1), Range(1, Int32.MaxValue), Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation)), DataMember]
        public Int32 CustomerId { get; set; }

        [Range(1, Int32.MaxValue), Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation)), DataMember]
        public Int32 PanelId { get; set; }

        /// <summary>
        /// The formatter uses Index * 16 as the slot's byte offset, so the highest allowed Index,
        /// 49, maps to offset 784.
        /// </summary>
        [Key, Column(Order = 2), Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation)), Range(0d, 49d), DataMember]
        public Int32 Index { get; set; }

        [Range(0, 23, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation)),
         Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation)), DataMember]
        public Int32 Hour { get; set; }

        [Range(0, 59, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation)),
         Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation)), DataMember]
        public Int32 Min { get; set; }

        /// <summary>
        /// Mode is checked against the UserTimeZoneMode values, and only its low byte reaches the
        /// table.
        /// </summary>
        [
            Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation)),
            EnumDataType(typeof(UserTimeZoneMode)),
            DataMember
        ]
        public Int32 Mode { get; set; }

    }
}
