/*
 * Per-output configuration record with nullable fields for optional settings; it applies no
 * row-level checks and fills its defaults through DefaultsModelManager.
 */
using ProtectorNet.CommonActors;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// Standard container for Output Config table
    ///     Entries:
    /// 	IndexOnPanel, RelayUsage, IsNormallyClosed, Name,
    /// 	DoNotReportEvents, ParentPanelId, CustomerId, ResetValue,
    /// 	Protected, TimeZoneId, TimeZoneIndex, HolidayGroupId,
    /// 	GroupIndex, Target
    /// </summary>
    public class IO64OutputConfigTable : IValidatableObject, ISupportDefaultValues
    {
        public int IndexOnPanel { get; set; }

        public int RelayUsage { get; set; }

        public bool IsNormallyClosed { get; set; }

        public string Name { get; set; }

        public bool DoNotReportEvents { get; set; }

        public int ParentPanelId { get; set; }

        public int CustomerId { get; set; }

        /// <summary>
        /// These nullable properties can stay unset, unlike the int and bool properties above,
        /// which always hold a value.
        /// </summary>
        public bool? ResetValue { get; set; }

        public bool? Protected { get; set; }

        public int? TimeZoneId { get; set; }

        public int? TimeZoneIndex { get; set; }

        public int? HolidayGroupId { get; set; }

        public int? GroupIndex { get; set; }

        public int? Target { get; set; }

        /// <summary>
        /// Standard validation method
        /// </summary>
        /// <param name="validationContext"></param>
        /// <returns></returns>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Returns an empty list, so validating a row never reports an error; the table limit
            // is checked by the collection.
            List<ValidationResult> validationResults = new List<ValidationResult>();

            return validationResults;
        }

        public void SetDefaults()
        {
            // Defaults come from DefaultsModelManager, which is handed this instance; what it sets
            // is decided there.
            DefaultsModelManager.SetToDefaults(this);
        }
    }
}
