/*
 * Holds the configuration of one elevator expander input: index, supervision, inversion, event
 * reporting, target, usage, and a set of time-zone and action values. SetDefaults hands the object
 * to DefaultsModelManager, and Validate adds no rules beyond the attributes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// 8 byte object
    /// </summary>
    public class ELE8InputConfigTable : IValidatableObject, ISupportDefaultValues
    {
        /// <summary>
        /// 0-7
        /// Offset 2 Size 1 (Decimal Value = 0 - 7)
        ///  </summary>
        [Range(0, 7)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int Index { get; set; }



        #region IsSupervised
        /// <summary>
        /// True : Supervised
        /// Offset 3 (bit 1, Bit position 1)
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public bool IsSupervised { get; set; }
        #endregion


        #region IsInverted
        /// <summary>
        /// True : Inverted
        /// Offset 3 (bit 0, Bit position 0)
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public bool IsInverted { get; set; }
        #endregion


        #region DoNotReportEvents
        /// <summary>
        /// Offset 3 (bit 3..2, Bit position 3..2)
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public bool DoNotReportEvents { get; set; }
        #endregion

        #region Target
        /// <summary>
        /// 0: point
        /// Offset 3 (bit 7..4, Bit position 3..0)
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public byte Target { get; set; }
        #endregion

        #region TimeZone
        /// <summary>
        /// The setter is private and nothing in this class assigns the value directly, so other
        /// classes can only read it. The same holds for HolidayTimeZone, DetectionTime and the
        /// action members below.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public byte TimeZone { get; private set; }
        #endregion

        #region HolidayTimeZone
        /// <summary>
        /// Holiday TimeZone
        /// Offset 5 (bit 2..0, Bit position 2..0)
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public byte HolidayTimeZone { get; private set; }
        #endregion

        #region Usage
        /// <summary>
        /// Required never fails on value types such as this enum and the bytes, ints and bools
        /// here, because they can never be null.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public IOInputUsage Usage { get; set; }
        #endregion

        #region DetectionTime
        /// <summary>
        /// Being a byte, the detection time always lies between 0 and 255.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public byte DetectionTime { get; private set; }
        #endregion

        #region ActionCode
        /// <summary>
        /// Like TimeZone, this can only be read from outside; the offset note places it in the byte
        /// at offset 6.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        //Offset 6, 1 Bytes
        public byte ActionCode { get; private set; }
        #endregion

        #region ActionFlags
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public byte ActionFlags { get; private set; }
        #endregion

        #region ActionParam1
        /// <summary>
        /// ActionParam1 and ActionParam2 are ints, unlike the byte-sized action members, so their
        /// values are not limited to one byte.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int ActionParam1 { get; private set; }
        #endregion

        #region ActionParam2
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int ActionParam2 { get; private set; }
        #endregion

        #region Validation
        /// <summary>
        /// Returns an empty list, so among the declared rules only the Range on Index can reject an
        /// entry, limiting it to 0 to 7.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            return new List<ValidationResult>();
        }
        #endregion

        /// <summary>
        /// Passes this object to DefaultsModelManager.SetToDefaults; other classes cannot assign
        /// the members with private setters by ordinary property access.
        /// </summary>
        public void SetDefaults()
        {
            DefaultsModelManager.SetToDefaults(this);
        }
    }
}
