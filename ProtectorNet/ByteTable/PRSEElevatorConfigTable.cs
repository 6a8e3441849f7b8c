/*
 * Holds one elevator configuration row for a panel device. Validate adds no rules of its own, so
 * only the data annotation attributes check it. Range bounds limit the reader to 0–1, the elevator
 * number to 0–3, both timing bytes to 1–100 and the floor count to 0–64, and DeviceId is the key.
 * SetDefaults hands the instance to DefaultsModelManager; the DefaultValue attributes on
 * ReaderNum, InputWaitTime and RelayPulseTime are the only defaults declared here.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.Utilities;

namespace ProtectorNet.ByteTable
{

    public class PRSEElevatorConfigTable : IValidatableObject, ISupportDefaultValues
    {
        #region Required

        [Range(1, int.MaxValue)]
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        public int CustomerId { get; set; }

        [Range(1, int.MaxValue)]
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        public int PanelId { get; set; }

        [Key]
        [Range(1, int.MaxValue)]
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        public int DeviceId { get; set; }

        /// <summary>
        /// The enum value must fall between 0 and 1 inclusive, so only two reader positions pass;
        /// the declared default is Reader_0.
        /// </summary>
        [Range(0d, 1d)]
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [DefaultValue(ReaderLocation.Reader_0)]
        public ReaderLocation ReaderNum { get; set; }

        /// <summary>
        /// Elevator numbers 0 through 3 give four slots, the same count as the four-entry cap in
        /// the elevator config collection, which also sorts by this field.
        /// </summary>
        [Range(0d, 3d)]
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        public byte ElevatorNum { get; set; }

        [Range(1, 100, ErrorMessageResourceName = nameof(Validation.AttributeRange), ErrorMessageResourceType = typeof(Validation))]
        [DefaultValue((byte)0)]
        public byte InputWaitTime { get; set; }

        [Range(1, 100, ErrorMessageResourceName = nameof(Validation.AttributeRange), ErrorMessageResourceType = typeof(Validation))]
        [DefaultValue((byte)2)]
        public byte RelayPulseTime { get; set; }

        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        public byte SecurityLevel { get; set; }

        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        public int StartRelayIndex { get; set; }

        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        public int EndRelayIndex { get; set; }

        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        public Expanders LinkedExpanders { get; set; }

        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        public bool SequentialExpanders { get; set; }

        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        public bool ButtonSensing { get; set; }

        /// <summary>
        /// Allows up to 64 floors; zero also passes the range check.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [Range(0d, 64d)]
        public byte NumberOfFloors { get; set; }


        /// <summary>
        /// Resets this row by passing it to DefaultsModelManager.
        /// </summary>
        public void SetDefaults()
        {
            DefaultsModelManager.SetToDefaults(this);
        }

        #endregion

        /// <summary>
        /// Returns an empty list, so any failure for this row comes only from the attributes above.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var validationResults = new List<ValidationResult>();

            return validationResults;

        }

    }
}
