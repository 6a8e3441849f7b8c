/*
 * Defines one serializable row of relay and input settings for a panel, and a collection of up to
 * 16 such rows. Data annotations on the row check each field on its own: required values, index
 * and door ranges, and enum membership for the usage bytes. The collection's Validate adds checks
 * across rows (capacity, unique Index, one PanelId) and then validates each row. AsOrdered returns
 * the rows sorted by Index.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;
using System;

namespace ProtectorNet.ByteTable {
    [DataContract]
    public class ODMIOConfigTable : IValidatableObject {
        /// <summary>
        /// Builds no results of its own, so a row's validity comes only from the attributes on its
        /// properties.
        /// </summary>
        public System.Collections.Generic.IEnumerable<System.ComponentModel.DataAnnotations.ValidationResult> Validate(System.ComponentModel.DataAnnotations.ValidationContext validationContext) {
            List<ValidationResult> results = new List<ValidationResult>();
            return results;
        }

        /// <summary>
        /// The range starts at 1, so a default CustomerId of 0 fails validation.
        /// </summary>
        [Range(1, int.MaxValue)]
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public int CustomerId { get; set; }

        /// <summary>
        /// Marked as the key even though the collection holds many rows with the same PanelId.
        /// </summary>
        [Key]
        [Range(1, int.MaxValue)]
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public int PanelId { get; set; }

        /// <summary>
        /// Index 0 to 15 gives 16 slots, which matches the collection's capacity of 16 and its
        /// unique-Index check.
        /// </summary>
        [Range(0d, 15d)]
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public int Index { get; set; }

        /// <summary>
        /// A stored byte whose value is not defined in IORelayUsageOld fails EnumDataType
        /// validation.
        /// </summary>
        [EnumDataType(typeof(IORelayUsageOld))]
        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        public byte RelayUsage { get; set; }

        [EnumDataType(typeof(IOInputUsageOld))]
        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        public byte InputUsage { get; set; }           

        /// <summary>
        /// Unlike the usage bytes, this code has no enum or range check.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        public int InputActionCode { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        public byte InputTarget { get; set; }
            
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public bool RelayIsNormallyClosed { get; set; }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public bool InputIsSupervised { get; set; }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [DataMember]
        public bool InputIsInverted { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        public bool DoNotReportEvents { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        public bool RelayDoNotReportEvents { get; set; }
            
        /// <summary>
        /// Door indices run from 0 to 7, which allows eight doors; 8 fails with the AttributeRange
        /// message.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [Range(0, 7, ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRange")]
        public int InputDoorIndex { get; set; }

        [DataMember]
        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRequired")]
        [Range(0, 7, ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = "AttributeRange")]
        public int RelayDoorIndex { get; set; }

        /// <summary>
        /// This flag and the next have no Required attribute, so they fall back to the bool default
        /// of false.
        /// </summary>
        [DataMember]
        public bool GlobalExternalBuzzer { get; set; }

        [DataMember]
        public bool GlobalExternalBuzzerDisableHeldOpen { get; set; }
    }
    public class ODMIOConfigTableCollection : TableCollection<ODMIOConfigTable> {
        /// <summary>
        /// Every check's result is added to the list before the per-row results.
        /// </summary>
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext) {
            var results = new List<ValidationResult>();
            
            results.Add(ValidateMaxCapacity(16));
            results.Add(ValidateUniqueColumn("Index", d => d.Index));
            // The first row's PanelId is the expected value, so for rows with PanelId 5, 5, 6 the
            // third row differs. The Count guard keeps this[0] from being read on an empty
            // collection, and 0 is passed instead.
            results.Add(ValidateColumnShouldbeConsistent("PanelId", d => d.PanelId, Count > 0 ? this[0].PanelId : 0));

            results.AddRange(ValidateChildObjects());
            return results;
        }
        public override IOrderedEnumerable<ODMIOConfigTable> AsOrdered() {
            // Rows with equal Index keep their relative order, because OrderBy is stable.
            return this.OrderBy(a => a.Index);
        }
        public ODMIOConfigTableCollection() { }
        public ODMIOConfigTableCollection(IEnumerable<ODMIOConfigTable> data) : base(data) {}
        public ODMIOConfigTableCollection(uint panelId, IEnumerable<ODMIOConfigTable> data) : base(data) { }
    }
}
