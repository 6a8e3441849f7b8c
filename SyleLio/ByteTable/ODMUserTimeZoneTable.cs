/*
 * Describes one time zone entry. For a customer, a time zone Index and a day of week, it holds a
 * time of day (Hour, Min) and a Mode for one panel. CustomerId and Index form the key, in the
 * sequence set by Column order, and the checks come only from the attributes because Validate
 * returns no results.
 */
using ProtectorNet.Lang;
using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using ProtectorNet.Db;

using ProtectorNet.Controllers.Gen1.ByteTables;

namespace ProtectorNet.ByteTable
{
    [DataContract]
    public class ODMUserTimeZoneTable : ITimezoneSpan
    {
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            return new List<ValidationResult>();
        }

        [Key]
        [Column(Order = 1)]
        [Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [Range(1, Int32.MaxValue)]
		[DataMember]
		public int CustomerId { get; set; }


        /// <summary>
        /// In the formatter's byte image, Index selects a 224-byte block made of seven 32-byte day
        /// slots, so 254 is the highest block.
        /// </summary>
        [Key]
		[Column(Order = 2)]
		[Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
		[Range(0d, 254d)]
		[DataMember]
		public int Index { get; set; }

        /// <summary>
        /// EnumDataType checks the int against System.DayOfWeek, so only 0 (Sunday) through 6
        /// (Saturday) pass.
        /// </summary>
        [Column(Order = 3)]
		[Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
		[EnumDataType(typeof(DayOfWeek))]
		[DataMember]
		public int DayOfWeek { get; set; }

		[Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
		[Range(1, Int32.MaxValue)]
		[DataMember]
		public int PanelId { get; set; }

		/// <summary>
		/// The formatter stores Hour and Min as single bytes, so both must stay within these
		/// ranges.
		/// </summary>
		[Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
		[Range(0, 23, ErrorMessageResourceName = nameof(Lang.Validation.AttributeRange), ErrorMessageResourceType = typeof(Validation))]
		[DataMember]
		public int Hour { get; set; }

		[Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
		[Range(0, 59, ErrorMessageResourceName = nameof(Lang.Validation.AttributeRange), ErrorMessageResourceType = typeof(Validation))]
		[DataMember]
		public int Min { get; set; }

		/// <summary>
		/// Mode must be a defined UserTimeZoneMode value, and the formatter writes it as the third
		/// byte of each entry.
		/// </summary>
		[Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
		[EnumDataType(typeof(UserTimeZoneMode))]
		[DataMember]
		public int Mode { get; set; }
	}
}
