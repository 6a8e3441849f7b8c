/*
 * Holds one dated holiday entry for a customer's holiday group, keyed by CustomerId, GroupIndex
 * and HolidayNum together, with validation rules carried by data annotation attributes. A
 * validator reads those attributes field by field, and Validate adds nothing further.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;

namespace ProtectorNet.ByteTable
{
    [DataContract]
    public class ELE8UserHolidayGroupTable : IValidatableObject
    {
        /// <summary>
        /// Returns a new empty list on each call, so Month and Date are each checked only against
        /// their own ranges.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            return new List<ValidationResult>();
        }

        /// <summary>
        /// First part of the composite key. The range starts at 1, which rejects the default value
        /// 0.
        /// </summary>
        [Key]
        [Column(Order = 1)]
        [Range(1, int.MaxValue)]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public int CustomerId { get; set; }

        /// <summary>
        /// Second key part. Values 0 to 49 give 50 group slots, and the range is compared as
        /// doubles.
        /// </summary>
        [Key]
        [Column(Order = 2)]
        [Range(0d, 49d)]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public int GroupIndex { get; set; }

        /// <summary>
        /// Third key part. A row is identified by its CustomerId, GroupIndex and HolidayNum
        /// combination.
        /// </summary>
        [Key]
        [Column(Order = 3)]
        [Range(0d, 49d)]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public int HolidayNum { get; set; }

        /// <summary>
        /// Not part of the key, but it must still be at least 1.
        /// </summary>
        [Range(1, int.MaxValue)]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public int PanelId { get; set; }

        /// <summary>
        /// Year, Month, Date and TimeZoneIndex carry DataMember, so a DataContract serializer
        /// includes them.
        /// </summary>
        [Range(2000, 2099, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRange")]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public int Year { get; set; }

        /// <summary>
        /// Only Year, Month and Date use the AttributeRange resource message, while the other
        /// ranges use the default message.
        /// </summary>
        [Range(1, 12, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRange")]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public int Month { get; set; }

        [Range(1, 31, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRange")]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public int Date { get; set; }

        [Range(0d, 49d)]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public int TimeZoneIndex { get; set; }

        /// <summary>
        /// Every int starts at 0, so Year, Month, Date, CustomerId and PanelId fail their ranges
        /// until they are assigned.
        /// </summary>
        public ELE8UserHolidayGroupTable()
        {

        }
    }
}
