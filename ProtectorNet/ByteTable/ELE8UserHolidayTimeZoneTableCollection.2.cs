/*
 * Groups holiday time-zone rows so they can be validated as one set and sorted by slot and time.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ProtectorNet.ByteTable
{
    public class ELE8UserHolidayTimeZoneTableCollection : TableCollection<ELE8UserHolidayTimeZoneTable>
    {
        public ELE8UserHolidayTimeZoneTableCollection()
        {
        }

        public ELE8UserHolidayTimeZoneTableCollection(IEnumerable<ELE8UserHolidayTimeZoneTable> data) : base(data)
        {
        }

        public ELE8UserHolidayTimeZoneTableCollection(uint panelId, IEnumerable<ELE8UserHolidayTimeZoneTable> data) : base(data)
        {
        }

        /// <summary>
        /// This runs the capacity check first, then the PanelId check, then each row's own checks.
        /// </summary>
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> results = new List<ValidationResult>();

            // This rejects the set when it holds more than 200 rows.
            results.Add(ValidateMaxCapacity(200));

            // Every row must match the first row's PanelId, and the check falls back to 0 when the
            // set is empty.
            results.Add(ValidateColumnShouldbeConsistent(nameof(ELE8UserHolidayTimeZoneTable.PanelId), (a) => a.PanelId, this.Count > 0 ? this[0].PanelId : 0));

            results.AddRange(ValidateChildObjects());

            return results;
        }

        public override IOrderedEnumerable<ELE8UserHolidayTimeZoneTable> AsOrdered()
        {
            // Rows with the same Index come out in Hour order, then in Min order.
            return this.OrderBy((a) => a.Index).ThenBy(a => a.Hour).ThenBy(a => a.Min);
        }
    }
}
