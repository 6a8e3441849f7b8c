using ProtectorNet.Lang;
using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// Output Holiday Time Zone Table has the following items: Customer Id, Panel Id, Index, Hour, Min, Mode
    ///     Index value must be within 0 - 49
    ///     Hour value 0 - 23
    ///     Min value 0 - 59
    ///     PanelId should be greater than zero
    ///     CustomerId should be greater than zero
    /// </summary>
    [DataContract]
    public class IO64OutputHolidayTimeZoneTable : IValidatableObject
    {
        /// <summary>
        /// Standard validation. No particular overrides are applied here
        /// </summary>
        /// <param name="validationContext"></param>
        /// <returns></returns>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> validationResults = new List<ValidationResult>();

            return validationResults;
        }

        #region DB requirements

        /// <summary>
        /// CustomerId, Index, Hour and Min together form the key, so each time within an index is
        /// unique.
        /// </summary>
        [Key]
        [Range(1, Int32.MaxValue)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int CustomerId { get; set; }

        [Range(1, Int32.MaxValue)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int PanelId { get; set; }

        [Key]
        [Column(Order = 2)]
        [Range(0d, 49d)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public long Index { get; set; }

        [Key]
        [Column(Order = 3)]
        [Range(0, 23, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int Hour { get; set; }

        [Key]
        [Column(Order = 4)]
        [Range(0, 59, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int Min { get; set; }

        /// <summary>
        /// Mode must be a value defined in OutputTimeZoneMode. It is written as a single byte.
        /// </summary>
        [EnumDataType(typeof(OutputTimeZoneMode))]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int Mode { get; set; }

        #endregion
    }
}
