/*
 * Holds one board entry of the device section: type, address, enabled flag and config index, which
 * the device config formatter writes as three bytes. Its own Validate always returns no errors, so
 * only the attribute checks apply.
 */
using ProtectorNet.Controllers;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.ByteTable
{
    public class IO64DeviceConfigTable : IValidatableObject
    {
        /// <summary>
        /// Boards start enabled; setting Enabled to false makes the formatter write address 0 for
        /// this board.
        /// </summary>
        public IO64DeviceConfigTable()
        {
            Enabled = true;
        }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> result = new();

            return result;
        }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired))]
        public DeviceType DeviceType { get; set; }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired))]
        [Range(0, 7, ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeRange))]
        public byte DeviceAddress { get; set; }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired))]
        public bool Enabled { get; set; }

        [Required(ErrorMessageResourceType = typeof(Lang.Validation), ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired))]
        public byte DeviceConfigIndex { get; set; }
    }
}
