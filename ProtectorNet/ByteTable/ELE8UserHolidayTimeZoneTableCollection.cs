/*
 * Holds a panel's holiday time-zone entries and validates them as a set: at most 200 entries, one
 * PanelId shared by all entries, and each entry's own rules. AsOrdered sorts by Index, then Hour,
 * then Min, and the formatter writes each slot in that order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;


namespace ProtectorNet.ByteTable
{

    public class ELE8UserHolidayTimeZoneTableCollection : TableCollection<ELE8UserHolidayTimeZoneTable>
    {

        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();

            results.Add(ValidateMaxCapacity(200));
            // The first entry's PanelId is the reference value. An empty collection compares
            // against 0 but has no entries that could differ.
            results.Add(ValidateColumnShouldbeConsistent("PanelId", i => i.PanelId, Count > 0 ? this[0].PanelId : 0));
            results.AddRange(ValidateChildObjects());

            return results;

        }

        public override IOrderedEnumerable<ELE8UserHolidayTimeZoneTable> AsOrdered()
        {
            return this.OrderBy(a => a.Index).ThenBy(a => a.Hour).ThenBy(a => a.Min);
        }

        public ELE8UserHolidayTimeZoneTableCollection()
        {
        }

        public ELE8UserHolidayTimeZoneTableCollection(IEnumerable<ELE8UserHolidayTimeZoneTable> data) : base(data)
        {
        }

        public ELE8UserHolidayTimeZoneTableCollection(UInt32 panelId, IEnumerable<ELE8UserHolidayTimeZoneTable> data) : base(data)
        {
        }

    }
}
