/*
 * Describes one off-time-zone entry for an elevator floor: the elevator and floor, a start and
 * stop time, and a mode. The property attributes carry the field rules and Validate adds none.
 * CreatePlaceHolder builds a minimal entry that is flagged as a placeholder.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// Represents the off time zone for a specific elevator floor.
    /// </summary>
    [DataContract]
    public class ELE8DeviceOTRTable : IValidatableObject
    {
        /// <summary>
        /// Only CreatePlaceHolder sets this, and IsPlaceHolder exposes it read-only.
        /// </summary>
        private bool isPlaceHolder = false;

        #region IValidatableObject
        /// <summary>
        /// Returns an empty list, so any errors come from the property attributes alone.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();


            return results;
        }

        #endregion IValidatableObject

        /// <summary>
        /// The stop time is one second after the start. After the formatter subtracts one second
        /// from the stop, both times encode to the same second, so the entry passes its
        /// start-not-after-end check. Fields not set here keep their zero defaults.
        /// </summary>
        public static ELE8DeviceOTRTable CreatePlaceHolder(int panelId)
        {
            ELE8DeviceOTRTable table = new ELE8DeviceOTRTable()
            {
                PanelId = panelId,
                isPlaceHolder = true,
                StartTime = new DateTime(2012, 01, 01, 00, 00, 00),
                StopTime = new DateTime(2012, 01, 01, 00, 00, 01),
                Mode = 0
            };

            return table;
        }

        public bool IsPlaceHolder
        {
            get
            {
                return isPlaceHolder;
            }
        }

        [Range(1, int.MaxValue)]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public int CustomerId { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public int ElevatorNum { get; set; }

        /// <summary>
        /// Expander and relay indexes are one-based, from 1 to 8.
        /// </summary>
        [Range(1d, 8d)]
        public int ExpanderIndex { get; set; }

        [Range(1d, 8d)]
        public int RelayIndex { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public int FloorNumber { get; set; }

        [Key]
        [Range(1, int.MaxValue)]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public int DeviceId { get; set; }

        [Range(1, int.MaxValue)]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public int PanelId { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public DateTime StartTime { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public DateTime StopTime { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [EnumDataType(typeof(FloorTimeZoneMode))]
        public int Mode { get; set; }
    }

}
