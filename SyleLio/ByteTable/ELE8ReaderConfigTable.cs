/*
 * Holds one reader's configuration entry as a set of annotated properties, so standard
 * data-annotation validation checks ranges, enum membership and required values field by field.
 * DeviceId carries the key attribute and ReaderNum picks the reader slot. Seven byte action codes,
 * several flags and a few intervals complete the entry. Validate adds no checks of its own, and
 * SetDefaults passes the instance to DefaultsModelManager.SetToDefaults.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.ByteTable
{
    public class ELE8ReaderConfigTable : IValidatableObject, ISupportDefaultValues
    {
        /// <summary>
        /// Range uses double bounds, so only whole values 0 through 15 pass; 16 or -1 fails
        /// validation.
        /// </summary>
        [Range(0d, 15d)]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        public Int32 ReaderNum { get; set; }

        /// <summary>
        /// Marked as the key and limited to 1 through Int32.MaxValue, so zero, the unset value of
        /// an Int32, fails range validation.
        /// </summary>
        [Key]
        [Range(1, Int32.MaxValue)]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        public Int32 DeviceId { get; set; }

        /// <summary>
        /// Valid values are 1 through 100 inclusive, and an out-of-range value reports the
        /// localized AttributeRange message instead of the default text.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [Range(1, 100, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
        [System.ComponentModel.DefaultValue(5000)]
        public Int32 KeyPadInputInterval { get; set; }

        /// <summary>
        /// Valid values are 5 through 50 inclusive; a value of 4 or 51 fails with the localized
        /// AttributeRange message.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [Range(5, 50, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
        [System.ComponentModel.DefaultValue(2000)]
        public Int32 BackToBackInterferenceFilterInterval { get; set; }

        /// <summary>
        /// EnumDataType makes a byte valid only when it matches a defined member of
        /// ReaderSpecialActionCode, and the same rule repeats for each code from 0 through 6.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [EnumDataType(typeof(ReaderSpecialActionCode))]
        public Byte SpecialActionCode0 { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [EnumDataType(typeof(ReaderSpecialActionCode))]
        public Byte SpecialActionCode1 { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [EnumDataType(typeof(ReaderSpecialActionCode))]
        public Byte SpecialActionCode2 { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [EnumDataType(typeof(ReaderSpecialActionCode))]
        public Byte SpecialActionCode3 { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [EnumDataType(typeof(ReaderSpecialActionCode))]
        public Byte SpecialActionCode4 { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [EnumDataType(typeof(ReaderSpecialActionCode))]
        public Byte SpecialActionCode5 { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [EnumDataType(typeof(ReaderSpecialActionCode))]
        public Byte SpecialActionCode6 { get; set; }

        /// <summary>
        /// The three feature flags that follow each declare false as their default value.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [System.ComponentModel.DefaultValue(false)]
        public bool TripleSwipeEnabled { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [System.ComponentModel.DefaultValue(false)]
        public bool KeypadEnabled { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [System.ComponentModel.DefaultValue(false)]
        public bool BackToBackFilterEnabled { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        public bool Disabled { get; set; }

        /// <summary>
        /// This interval and the next carry no attributes, so validation places no range on them.
        /// </summary>
        public Int32 SameCardFilterInterval { get; set; }

        public Int32 ReaderInputInterval { get; set; }

        /// <summary>
        /// Returns an empty list, so an entry's validation rests only on its property attributes.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            return new List<ValidationResult>();
        }

        /// <summary>
        /// Passes this instance to DefaultsModelManager.SetToDefaults, with this class as the type
        /// argument.
        /// </summary>
        public void SetDefaults()
        {
            DefaultsModelManager.SetToDefaults<ELE8ReaderConfigTable>(this);
        }
    }
}
