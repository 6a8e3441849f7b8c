/*
 * Holds one period of an input time zone: its index, a start hour and minute, and a mode, tied to
 * a customer and a panel. Validate adds no results, so the attributes carry every rule. The key
 * spans CustomerId, Index, Hour and Min, and PanelId is not part of it.
 */
using System.Collections.Generic;
using System;
using ProtectorNet.ByteTools;
using ProtectorNet.Controllers;
using ProtectorNet.Db;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using System.Collections;
using ProtectorNet.Controllers.Gen1.Abstract;
using validation = ProtectorNet.Lang.Validation;
using ProtectorNet.Lockset.Schlage.Common;

namespace ProtectorNet.ByteTable
{
    [DataContract]
    public class IO64InputHolidayTimeZoneTable : IValidatableObject
    {
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            return new List<ValidationResult>();
        }

        [Key]
        [Range(1, Int32.MaxValue)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(validation))]
        [DataMember]
        public int CustomerId { get; set; }

        [Range(1, Int32.MaxValue)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(validation))]
        [DataMember]
        public int PanelId { get; set; }

        /// <summary>
        /// Index is accepted from 0 to 49, but the formatter writes only rows whose Index is below
        /// 16.
        /// </summary>
        [Key]
        [Column(Order = 2)]
        [Range(0d, 49d)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(validation))]
        [DataMember]
        public long Index { get; set; }

        /// <summary>
        /// Hour 0 to 23 and Min 0 to 59 each fit in the single byte the formatter writes for them.
        /// </summary>
        [Key]
        [Column(Order = 3)]
        [Range(0, 23, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(validation))]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(validation))]
        [DataMember]
        public int Hour { get; set; }

        [Key]
        [Column(Order = 4)]
        [Range(0, 59, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(validation))]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(validation))]
        [DataMember]
        public int Min { get; set; }

        /// <summary>
        /// EnumDataType rejects integers that are not defined InputTimeZoneMode values; the value
        /// is later cast to one byte.
        /// </summary>
        [EnumDataType(typeof(InputTimeZoneMode))]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(validation))]
        [DataMember]
        public int Mode { get; set; }
    }
}
