/*
 * Describes one I/O point of a panel, a relay and an input that share one Index, as a serializable
 * record whose attributes set required values, enum membership and ranges. Values are kept as
 * plain ints, bools and one byte, and the formatter turns them into relay and input bytes.
 * Validation of a single row rests on the attributes alone, since Validate adds no rules.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace ProtectorNet.ByteTable
{
    [DataContract]
    public class ODMIOConfigTable : IValidatableObject
    {
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation)),
        Range(1, int.MaxValue)]
        [DataMember]
        public int CustomerId { get; set; }

        /// <summary>
        /// Marked as the key; the collection also requires every row to carry the same PanelId.
        /// </summary>
        [Key]
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation)),
        Range(1, int.MaxValue)]
        [DataMember]
        public int PanelId { get; set; }

        /// <summary>
        /// Accepted from 0 to 15 and kept unique by the collection, but the formatter writes bytes
        /// only for indexes 0 to 7.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation)),
        Range(0d, 15d)]
        [DataMember]
        public int Index { get; set; }

        /// <summary>
        /// Stored as an int but must be a defined IORelayUsage value; it is sent as the first byte
        /// of the relay slot.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation)),
        EnumDataType(typeof(IORelayUsage))]
        [DataMember]
        public int RelayUsage { get; set; }

        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation)),
        EnumDataType(typeof(IOInputUsage))]
        [DataMember]
        public int InputUsage { get; set; }

        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int InputActionCode { get; set; }

        /// <summary>
        /// For certain action codes the formatter lowers this by one before sending.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public byte InputTarget { get; set; }

        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation)),]
        [DataMember]
        public bool RelayIsNormallyClosed { get; set; }

        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public bool InputIsSupervised { get; set; }

        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public bool InputIsInverted { get; set; }


        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public bool DoNotReportEvents { get; set; }


        /// <summary>
        /// When true, the relay's report bit is left clear; DoNotReportEvents for the input sets
        /// its own bit directly instead.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public bool RelayDoNotReportEvents { get; set; }

        /// <summary>
        /// The input's door index, from 0 to 7; RelayDoorIndex below has the same range.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation)),
        Range(0, 7, ErrorMessageResourceName = nameof(Validation.AttributeRange), ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int InputDoorIndex { get; set; }

        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation)),
        Range(0, 7, ErrorMessageResourceName = nameof(Validation.AttributeRange), ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int RelayDoorIndex { get; set; }

        [DataMember]
        public int DetectionTime { get; set; }

        /// <summary>
        /// Sent as 3 when true and 0 when false.
        /// </summary>
        [DataMember]
        public bool ReportStart { get; set; }

        /// <summary>
        /// When UseLinkedInput is set the formatter sends this one lower; null is sent as 255.
        /// </summary>
        [DataMember]
        public int? LinkedIOIndex { get; set; }

        /// <summary>
        /// Optional second action; when null it is sent as 0, as are a null InputAction2Target and
        /// a null InputActionCondition.
        /// </summary>
        [DataMember]
        public int? InputAction2Code { get; set; }

        [DataMember]
        public int InputAction2StartDelay { get; set; }

        [DataMember]
        public int? InputAction2Target { get; set; }

        [DataMember]
        public int? InputActionCondition { get; set; }

        [DataMember]
        public bool SoftwareInput { get; set; }

        [DataMember]
        public bool SoftwareInputInitValue { get; set; }

        [DataMember]
        public bool UseLinkedInput { get; set; }

        [DataMember]
        public bool UseLinkedRelay { get; set; }

        [DataMember]
        public bool RelayResetValue { get; set; }

        [DataMember]
        public bool RelayProtected { get; set; }

        /// <summary>
        /// Returns an empty list, so only the attribute rules apply to a single row.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();

            return results;
        }
    }
}
