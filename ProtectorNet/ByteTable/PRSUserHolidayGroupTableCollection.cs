/*
 * Validates a set of holiday-group rows as a whole and defines the order the formatter relies on.
 * Validation caps the size, requires one PanelId across all rows, rejects repeated group/holiday
 * pairs and then runs the per-row checks. The panel-aware constructor guarantees that group 0 has
 * an entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ProtectorNet.Lang;
using System.Collections;

namespace ProtectorNet.ByteTable
{
    public class PRSUserHolidayGroupTableCollection : TableCollection<PRSUserHolidayGroupTable>
    {
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> res = new List<ValidationResult>();
            res.Add(ValidateMaxCapacity(2500));
            // Compares every row with the first row's PanelId; an empty collection uses 0.
            res.Add(ValidateColumnShouldbeConsistent<int>("PanelId", a => a.PanelId, Count > 0 ? this[0].PanelId : 0));
            // GroupIndex * 1000 + HolidayNum is unique per pair while HolidayNum stays below 1000;
            // for example, group 3, holiday 7 gives 3007.
            var panelLanes = this.GroupBy(a => (a.GroupIndex * 1000) + a.HolidayNum);
            if (panelLanes.Where(a => a.Count() > 1).Any())
                res.Add(new ValidationResult(ByteTables.Holiday_DuplicateIndex, new List<string>() { "HolidayNum", "GroupIndex" }));
            else
                res.Add(ValidationResult.Success);
            res.AddRange(ValidateChildObjects());
            return res;
        }

        public override IOrderedEnumerable<PRSUserHolidayGroupTable> AsOrdered()
        {
            return this.OrderBy(a=>a.GroupIndex).ThenBy(a=>a.HolidayNum).ThenBy(a=>a.Year).ThenBy(a=>a.Month).ThenBy(a=>a.Date);
        }
        public PRSUserHolidayGroupTableCollection() : base()
        {
        }

        public PRSUserHolidayGroupTableCollection(IEnumerable<PRSUserHolidayGroupTable> data) : base(data)
        {
        }

        public PRSUserHolidayGroupTableCollection(uint panelId, IEnumerable<PRSUserHolidayGroupTable> data) : base(data)
        {
            // Adds a placeholder holiday of 1 January 2009 in group 0 when none is given, so
            // sector 0 is never left without rows.
            if (!Data.Any(e => e.GroupIndex == 0))
                Data.Add(new PRSUserHolidayGroupTable() { PanelId = (int)panelId, 
                    GroupIndex = 0,
                    HolidayNum = 0,
                    Date = 1,
                    Month = 1,
                    Year = 2009,
                    TimeZoneIndex = 0
                });
        }
    }
}
