/*
 * Holds one elevator's configuration on a panel, with its field rules given as property
 * attributes; Validate adds no cross-field checks. SetDefaults passes the object to
 * DefaultsModelManager, and several properties carry DefaultValue attributes.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.ByteTable
{
    public class ELE8ElevatorConfigTable : IValidatableObject, ISupportDefaultValues
    {
        [Range((int)1, Int32.MaxValue)]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public int CustomerId { get; set; }

        [Range((int)1, Int32.MaxValue)]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public int PanelId { get; set; }

        [Key]
        [Range((int)1, Int32.MaxValue)]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public int DeviceId { get; set; }

        /// <summary>
        /// Range allows only the underlying values 0 and 1, and the default is Reader_None.
        /// </summary>
        [Range(0d, 1d)]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DefaultValue(ReaderLocation.Reader_None)]
        public ReaderLocation ReaderNum { get; set; }

        /// <summary>
        /// Four elevator numbers can be used, 0 to 3.
        /// </summary>
        [Range(0d, 3d)]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public byte ElevatorNum { get; set; }

        /// <summary>
        /// Zero is allowed and, per the note, means permanent; 0 is also the default.
        /// </summary>
        [Range(0, 100, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRange")]
        [DefaultValue((byte)0)]
        public byte InputWaitTime { get; set; } //seconds.  0=permanent

        /// <summary>
        /// Unlike InputWaitTime, zero is outside the range, so a pulse lasts at least one second;
        /// the default is 2.
        /// </summary>
        [Range(1, 100, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRange")]
        [DefaultValue((byte)2)]
        public byte RelayPulseTime { get; set; } //seconds

        /// <summary>
        /// Required is always met for a non-nullable value type like this byte, and SecurityLevel
        /// has no Range, so any byte value passes.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public byte SecurityLevel { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public int StartRelayIndex { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public int EndRelayIndex { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public Expanders LinkedExpanders { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public bool SequentialExpanders { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        public bool ButtonSensing { get; set; }

        /// <summary>
        /// At most 64 floors, and 0 passes the range.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [Range(0d, 64d)]
        public byte NumberOfFloors { get; set; }

        /// <summary>
        /// Sets all default values to their respective default values.
        /// </summary>
        public void SetDefaults()
        {
            // DefaultsModelManager decides which properties change; InputWaitTime, RelayPulseTime
            // and ReaderNum carry DefaultValue attributes.
            DefaultsModelManager.SetToDefaults(this);
        }
        #region IValidatableObject

        /// <summary>
        /// Returns an empty list, so only the attribute checks report errors.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            return new List<ValidationResult>();
        }
        #endregion IValidatableObject

    }
}
