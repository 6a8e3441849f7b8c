/*
 * Stores one user time zone entry for a customer: a day of week, an hour and minute, a mode and a
 * panel, with each value checked by the data-annotation attributes on its property. A customer and
 * an index together identify an entry.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using ProtectorNet.Lang;
using ProtectorNet.Controllers.Gen1.Abstract;

using ProtectorNet.Controllers.Gen1.ByteTables;

namespace ProtectorNet.ByteTable
{
    [DataContract]
    public class ELE8UserTimeZoneTable : ITimezoneSpan
    {
        /// <summary>
        /// Always returns an empty list, so the attributes on the properties are the only checks.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            return new List<ValidationResult>();
        }

        /// <summary>
        /// CustomerId and Index form the composite key; the Column orders put CustomerId first and
        /// Index second.
        /// </summary>
        [Key]
        [Column(Order = 1)]
        [Range(1, int.MaxValue)]
        [Required(ErrorMessageResourceType = typeof(Validation),
                ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public int CustomerId { get; set; }

        /// <summary>
        /// The range is inclusive, so each customer can have up to 255 entries, indexed 0 to 254.
        /// </summary>
        [Key]
        [Column(Order = 2)]
        [Required(ErrorMessageResourceType = typeof(Validation),
                ErrorMessageResourceName = "AttributeRequired")]
        [Range(0d, 254d)]
        [DataMember]
        public int Index { get; set; }

        /// <summary>
        /// The value must match a defined System.DayOfWeek member, from 0 for Sunday to 6 for
        /// Saturday.
        /// </summary>
        [Column(Order = 3)]
        [Required(ErrorMessageResourceType = typeof(Validation),
                ErrorMessageResourceName = "AttributeRequired")]
        [EnumDataType(typeof(System.DayOfWeek))]
        [DataMember]
        public int DayOfWeek { get; set; }

        [Range(1, int.MaxValue)]
        [Required(ErrorMessageResourceType = typeof(Validation),
                ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public int PanelId { get; set; }
        
        /// <summary>
        /// Hour and Min give a time of day, so Hour 13 and Min 5 mean 13:05, and Hour 24 fails the
        /// range check.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation),
                ErrorMessageResourceName = "AttributeRequired")]
        [Range(0, 23, ErrorMessageResourceType = typeof(Validation),
                ErrorMessageResourceName = "AttributeRange")]
        [DataMember]
        public int Hour { get; set; }
        
        [Required(ErrorMessageResourceType = typeof(Validation),
                ErrorMessageResourceName = "AttributeRequired")]
        [Range(0, 59, ErrorMessageResourceType = typeof(Validation),
                ErrorMessageResourceName = "AttributeRange")]
        [DataMember]
        public int Min { get; set; }
        
        /// <summary>
        /// Stored as an int but must match a defined UserTimeZoneMode value.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation),
                ErrorMessageResourceName = "AttributeRequired")]
        [EnumDataType(typeof(UserTimeZoneMode))]
        [DataMember]
        public int Mode { get; set; }
    }
}
