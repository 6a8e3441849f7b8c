/*
 * Holds one dated entry of an indexed group for a panel: a year, month and day, a group and local
 * index, and optional input and output time-zone indexes. The data-annotation attributes carry
 * every rule, and Validate adds nothing. Only Id, CustomerId and PanelId carry DataMember, so only
 * those three take part in DataContract serialization.
 */
using System.Collections.Generic;
using System;
using ProtectorNet.ByteTools;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Controllers;
using ProtectorNet.Db;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using ProtectorNet.Controllers.Gen1.Abstract;
using validation = ProtectorNet.Lang.Validation;
using ProtectorNet.Lockset.Schlage.Common;

namespace ProtectorNet.ByteTable
{
    [DataContract]
    public class IO64DeviceHolidayGroupTable : IValidatableObject
    {
        /// <summary>
        /// Returns an empty list, so nothing checks fields against each other: Month 2 with Date 31
        /// passes.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            return new List<ValidationResult>();
        }

        [Key]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(validation))]
        [DataMember]
        public int Id { get; set; }

        [Range(1, Int32.MaxValue)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(validation))]
        [DataMember]
        public int CustomerId { get; set; }

        [Range(1, Int32.MaxValue)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(validation))]
        [DataMember]
        public int PanelId { get; set; }

        /// <summary>
        /// RangeAttribute bounds are inclusive, so eight groups (0 to 7) and fifty local slots (0
        /// to 49) are accepted.
        /// </summary>
        [Range(0d, 7d)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(validation))]
        public int GroupIndex { get; set; }

        [Range(0d, 49d)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(validation))]
        public int LocalIndex { get; set; }

        /// <summary>
        /// Year is bounded to 2000 through 2099 inclusive.
        /// </summary>
        [Range(2000, 2099, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(validation))]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(validation))]
        public int Year { get; set; }

        [Range(1, 12, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(validation))]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(validation))]
        public int Month { get; set; }

        [Range(1, 31, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(validation))]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(validation))]
        public int Date { get; set; }

        /// <summary>
        /// RangeAttribute treats null as valid and no Required is present, so leaving either
        /// time-zone index unset passes.
        /// </summary>
        [Range(0d, 49d)]
        public int? InputTimeZoneIndex { get; set; }

        [Range(0d, 49d)]
        public int? OutputTimeZoneIndex { get; set; }
    }
}
