/*
 * Holds holiday group entries, validates them and sets the order in which the holiday group
 * formatter writes them. Validate gathers results for the 2500-entry capacity, a single PanelId
 * across entries, unique group and holiday number pairs, and each child entry. The constructor
 * that takes a panel id also makes sure a group 0 entry exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Lang;

namespace ProtectorNet.ByteTable
{
    public class ELE8UserHolidayGroupTableCollection : TableCollection<ELE8UserHolidayGroupTable>
    {
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
          
            var result = new List<ValidationResult>();
            result.Add(ValidateMaxCapacity(2500));
            // Compares each entry with the first entry's PanelId, or with 0 when the collection is
            // empty.
            result.Add(ValidateColumnShouldbeConsistent<int>("PanelId", (a => a.PanelId), this.Count > 0 ? this[0].PanelId : 0));
         
            // The key is GroupIndex * 1000 + HolidayNum; for example, group 2 holiday 7 gives
            // 2007. It keeps pairs apart only while HolidayNum stays within 0 to 999.
            if (this
                .GroupBy(a => a.GroupIndex * 1000 + a.HolidayNum)
                .Any(a => a.Count() > 1)
                )

                result.Add(new ValidationResult(ByteTables.Holiday_DuplicateIndex, new List<string>() { "HolidayNum", "GroupIndex" }));
            else
                result.Add(ValidationResult.Success);

            result.AddRange(ValidateChildObjects());
            return result;
        }

        public override IOrderedEnumerable<ELE8UserHolidayGroupTable> AsOrdered()
        {
            // Sorting by GroupIndex first lets the formatter start each group's sector once and
            // write that group's holidays one after another.
            return this.OrderBy(a => a.GroupIndex).ThenBy(a => a.HolidayNum).ThenBy(a => a.Year).ThenBy(a => a.Month).ThenBy(a => a.Date);
        }

        public ELE8UserHolidayGroupTableCollection() : base() { }

        public ELE8UserHolidayGroupTableCollection(IEnumerable<ELE8UserHolidayGroupTable> data) : base(data) { }

        public ELE8UserHolidayGroupTableCollection(uint panelId, IEnumerable<ELE8UserHolidayGroupTable> data) : base(data)
        {
            // Adds a default group 0 holiday (1 January 2009, time-zone index 0) when none exists;
            // the other constructors do not.
            if (!this.Data.Any(e => e.GroupIndex == 0))
                this.Data.Add(new ELE8UserHolidayGroupTable() { PanelId = (int)panelId, GroupIndex = 0, HolidayNum = 0, Date = 1, Month = 1, Year = 2009, TimeZoneIndex = 0 });

        }
    }
}
