/*
 * Describes one floor time-zone entry: at a given hour and minute of one weekday, a relay on an
 * elevator expander switches to the mode in TimeSpanState. The attributes carry the range and
 * presence checks used in validation and mark the members for data-contract serialization. The
 * collection and the formatter order entries by Index, DayOfWeek, Hour and Min, and the formatter
 * writes Hour, Min and TimeSpanState as one byte each.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.ByteTable
{
    [DataContract]
    public class ELE8DeviceTimeZoneTable : IValidatableObject
    {
        #region Validation
        /// <summary>
        /// Adds no rules of its own; all checks on a single entry come from the attributes.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            return new List<ValidationResult>();
        }
        #endregion



        #region Ids
        [Key]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int Id { get; set; }
        [Range(1, int.MaxValue)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int CustomerId { get; set; }
        [DataMember]
        [Range(1, int.MaxValue)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int PanelId { get; set; }
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        /// <summary>
        /// This table/panel is for ELEVATOR Expanders.
        /// </summary>
        public int ExpanderIndex
        {
            get; set;
        }

        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int RelayIndex
        {
            get; set;
        }
        #endregion

        #region  DayOfWeek
        /// <summary>
        /// In the formatter the value picks the day's 32-byte slot within the relay's block, and
        /// the generated default schedule fills days 0 to 6.
        /// </summary>
        [EnumDataType(typeof(DayOfWeek))]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        /// <summary>
        /// DayOfWeek
        /// 2 [0-6] 0-Sunday,[1-Monday,[2-Tuesday,[3]-Wednesday,[4]-Thursday,[5]-Friday,[6]-Saturday
        /// </summary>
        public int DayOfWeek { get; set; }
        #endregion



        #region Time
        /// <summary>
        /// Together with Min, this orders entries within a day, and the ranges keep both values
        /// inside one byte when written.
        /// </summary>
        [DataMember]
        [Range(0, 23, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int Hour { get; set; }

        [Range(0, 59, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int Min
        {
            get; set;
        }

        #endregion

        /// <summary>
        /// Time Zone Control Mode
        /// </summary>
        [EnumDataType(typeof(FloorTimeZoneMode))]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int TimeSpanState { get; set; }

        /// <summary>
        /// Computed from ExpanderIndex and RelayIndex on every read, and serialized as well. The
        /// formatter uses it to place the relay's 224-byte block. When the formatter moves to a new
        /// day, it skips entries whose value is 64 or more.
        /// </summary>
        [DataMember]
        public int Index => ElevatorHelpers.ConvertLocalRelayIndexToGlobalIndex(ExpanderIndex, RelayIndex);
    }
}
