/*
 * Defines one elevator expander output configuration and the collection that holds such outputs.
 * The record carries time zones, usage, target, contact sense, an elevator index, and an Index
 * kept to 0 to 7. The collection orders outputs by Index and allows at most 64 entries.
 */
using ProtectorNet.CommonActors;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;

namespace ProtectorNet.ByteTable
{
    public class ELE8OutputConfigTable : IValidatableObject, ISupportDefaultValues
    {


        #region specials
        /// <summary>
        /// Unlike in the input record, these time-zone and usage members have public setters.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public byte TimeZone { get; set; }


        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public byte HolidayTimeZone
        {
            get; set;
        }


        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public IORelayUsage Usage
        {
            get; set;
        }

        #endregion
        #region Target
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public byte Target { get; set; }
        #endregion
        #region NormallyClosed
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public bool NormallyClosed { get; set; }
        #endregion

        #region ElevatorIndex
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public byte ElevatorIndex { get; set; }
        #endregion


        /// <summary>
        /// 0-7
        /// </summary>
        [Range(0, 7)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int Index { get; set; }

        #region Validation
        /// <summary>
        /// Adds no rules of its own: only the Range on Index can fail, since Required never fails
        /// on these value-type members.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            return new List<ValidationResult>();
        }
        #endregion

        /// <summary>
        /// Resets the members through DefaultsModelManager, passing this object.
        /// </summary>
        public void SetDefaults()
        {
            DefaultsModelManager.SetToDefaults(this);
        }
    }

    public class ELE8OutputConfigTableCollection : TableCollection<ELE8OutputConfigTable>
    {

        /// <summary>
        /// Outputs that share an Index keep their original relative order, since OrderBy is stable.
        /// </summary>
        public override IOrderedEnumerable<ELE8OutputConfigTable> AsOrdered()
        {
            return this.OrderBy(a => a.Index);
        }

        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();

            // The count check is the only rule: a 65th entry makes Validate report the limit of 64
            // and the actual count, and individual entries are not checked here.
            if (this.Count > 64)
                results.Add(new ValidationResult(string.Format(ByteTables.Output_MaximumConfigEntries, 64, this.Count)));

            return results;
        }
    }
}
