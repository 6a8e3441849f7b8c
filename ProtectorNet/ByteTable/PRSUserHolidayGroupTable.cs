/*
 * Holds one holiday date of a holiday group, keyed by customer, group index and holiday number in
 * that column order; the formatter writes Year, Month, Date and TimeZoneIndex as one byte each.
 */
using DataContract = System.Runtime.Serialization.DataContractAttribute;
using DataMember = System.Runtime.Serialization.DataMemberAttribute;
using Column = System.ComponentModel.DataAnnotations.Schema.ColumnAttribute;
using System.ComponentModel.DataAnnotations;
using System;
using ProtectorNet.Controllers;
using System.Collections.Generic;
using ProtectorNet.Lang;

namespace ProtectorNet.ByteTable
{
    [DataContract]
    public class PRSUserHolidayGroupTable : IValidatableObject
    {
        /// <summary>
        /// Returns no results, so only the attribute checks apply; each field is checked on its
        /// own, and a Month of 2 with a Date of 31 passes.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            return new List<ValidationResult>();
        }

        [Key, Column(Order = 1), Range(1, Int32.MaxValue), Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        public int CustomerId { get; set; }

        /// <summary>
        /// The 0 to 49 range caps the group at sector 49 in the formatter, which starts at byte 49
        /// * 256 = 12544.
        /// </summary>
        [Key, Column(Order = 2), Range(0d, 49d), Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        public int GroupIndex { get; set; }

        /// <summary>
        /// Together with GroupIndex this allows 50 holidays in each of 50 groups, matching the
        /// collection cap of 50 * 50 = 2500 rows.
        /// </summary>
        [Key, Column(Order = 3), Range(0d, 49d), Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        public int HolidayNum { get; set; }

        [Range(1, Int32.MaxValue), Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        public int PanelId { get; set; }

        /// <summary>
        /// Only the low byte of the year reaches the panel, so 2000 becomes 208 and 2048 becomes 0.
        /// </summary>
        [Range(2000, 2099, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation)), Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        public int Year { get; set; }

        [Range(1,12, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation)), Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        public int Month { get; set; }

        [Range(1, 31, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation)), Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        public int Date { get; set; }

        [Range(0d, 49d), Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Lang.Validation))]
        [DataMember]
        public int TimeZoneIndex { get; set; }
    }
}
