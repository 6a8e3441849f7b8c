/*
 * The user holiday time-zone rows of a PRS panel (written from PRSUserHolidayTimeZoneTableFormatter,
 * which writes up to five entries per Index in AsOrdered order, and from its sibling PRSInputHolidayTimeZoneTableCollection).
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ProtectorNet.Lang;

namespace ProtectorNet.ByteTable
{
    public class PRSUserHolidayTimeZoneTableCollection : TableCollection<PRSUserHolidayTimeZoneTable>
    {
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var valdationResults = new List<ValidationResult>();
            // 50 indexes (the Range on Index), 5 entries each.
            valdationResults.Add(ValidateMaxCapacity(5 * 50));
            valdationResults.Add(ValidateColumnShouldbeConsistent(nameof(PRSUserHolidayTimeZoneTable.PanelId),
                a => a.PanelId, Count > 0 ? this[0].PanelId : 0));

            if (this.GroupBy(a => new { a.Index, a.Hour, a.Min }).Any(g => g.Count() > 1))
                valdationResults.Add(new ValidationResult(ByteTables.TimeZone_DuplicateEntry,
                    new List<string>() { nameof(PRSUserHolidayTimeZoneTable.Index), nameof(PRSUserHolidayTimeZoneTable.Hour), nameof(PRSUserHolidayTimeZoneTable.Min) }));
            else
                valdationResults.Add(ValidationResult.Success);
            valdationResults.AddRange(ValidateChildObjects());
            return valdationResults;
        }

        public override IOrderedEnumerable<PRSUserHolidayTimeZoneTable> AsOrdered()
        {
            return this.OrderBy(a => a.Index).ThenBy(a => a.Hour).ThenBy(a => a.Min);
        }

        public PRSUserHolidayTimeZoneTableCollection()
        {
        }

        public PRSUserHolidayTimeZoneTableCollection(IEnumerable<PRSUserHolidayTimeZoneTable> data)
            : base(data)
        {
        }

        public PRSUserHolidayTimeZoneTableCollection(uint panelId, IEnumerable<PRSUserHolidayTimeZoneTable> data)
            : base(data)
        {
            // As the input sibling: an empty table gets one entry at index 0, 00:00, mode 0.
            if (Data.Count == 0)
                Data.Add(new PRSUserHolidayTimeZoneTable() { PanelId = (int)panelId, Index = 0, Hour = 0, Min = 0, Mode = 0 });
        }
    }
}
