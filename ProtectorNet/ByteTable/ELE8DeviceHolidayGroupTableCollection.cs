/*
 * Holds one panel's holiday entries, checks them as a set, and sorts them by group, slot and date
 * for the formatter. Validate requires every entry to share the first entry's PanelId, rejects two
 * entries in the same group and slot, and then runs each entry's own checks.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ProtectorNet.Lang;

namespace ProtectorNet.ByteTable
{
    public class ELE8DeviceHolidayGroupTableCollection : TableCollection<ELE8DeviceHolidayGroupTable>
    {
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();

            results.Add(ValidateColumnShouldbeConsistent(nameof(ELE8DeviceHolidayGroupTable.PanelId), a => a.PanelId, Count > 0 ? this[0].PanelId : 0));

            // The key GroupIndex × 1000 + LocalIndex is unique for each slot because LocalIndex
            // stays below 1000; group 2, slot 5 gives 2005. When there is no duplicate, Success is
            // added explicitly.
            if (this.GroupBy(a => (a.GroupIndex * 1000) + a.LocalIndex).Where(a => a.Count() > 1).Any())
                results.Add(new ValidationResult(ByteTables.Holiday_DuplicateIndex, new List<string> { "HolidayNum", "Index" }));
            else
                results.Add(ValidationResult.Success);

            results.AddRange(ValidateChildObjects());

            return results;
        }
        
        public override IOrderedEnumerable<ELE8DeviceHolidayGroupTable> AsOrdered()
        {
            return this.OrderBy(a => a.GroupIndex).ThenBy(a => a.LocalIndex).ThenBy(a => a.Year).ThenBy(a => a.Month).ThenBy(a => a.Date);
        }

        public ELE8DeviceHolidayGroupTableCollection() : base() { }

        public ELE8DeviceHolidayGroupTableCollection(IEnumerable<ELE8DeviceHolidayGroupTable> data) : base(data) { }

        /// <summary>
        /// A panel with no holidays still gets one placeholder entry: group 0, slot 0, dated 1
        /// January 2009, time zone 0. A collection built here therefore always has at least one
        /// entry.
        /// </summary>
        public ELE8DeviceHolidayGroupTableCollection(uint panelId, IEnumerable<ELE8DeviceHolidayGroupTable> data) : base(data)
        {
            if (Data.Count == 0)
                Data.Add(new ELE8DeviceHolidayGroupTable()
                {
                    PanelId = (int)panelId,
                    GroupIndex = 0,
                    LocalIndex = 0,
                    Date = 1,
                    Month = 1,
                    Year = 2009,
                    TimeZoneIndex = 0
                });
        }
    }
}
