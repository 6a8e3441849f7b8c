/*
 * One holiday of a user holiday group as an ODM panel's user holiday table holds it (the rows of
 * the user holiday group query), and the panel's set of them. Shaped as the door holiday group
 * rows beside it; GroupIndex is the group the formatter writes the holiday under.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using ProtectorNet.Lang;

namespace ProtectorNet.ByteTable
{
    [DataContract]
    public class ODMUserHolidayGroupTable : IValidatableObject
    {
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            return new List<ValidationResult>();
        }

        [DataMember]
        public int CustomerId { get; set; }

        [Range(1, int.MaxValue)]
        [DataMember]
        public int PanelId { get; set; }

        public int Index { get; set; }

        public int GroupIndex { get; set; }

        public int HolidayNum { get; set; }

        [Range(2000, 2099, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRange")]
        public int Year { get; set; }

        [Range(1, 12, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRange")]
        public int Month { get; set; }

        [Range(1, 31, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRange")]
        public int Date { get; set; }

        public int TimeZoneIndex { get; set; }
    }

    public class ODMUserHolidayGroupTableCollection : TableCollection<ODMUserHolidayGroupTable>
    {
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();

            results.Add(ValidateColumnShouldbeConsistent("PanelId", x => x.PanelId, this.Count > 0 ? this[0].PanelId : 0));

            if (this.GroupBy(a => (a.GroupIndex * 1000) + a.HolidayNum).Where(a => a.Count() > 1).Any())
                results.Add(new ValidationResult(Lang.ByteTables.Holiday_DuplicateIndex, new List<string>() { "HolidayNum", "GroupIndex" }));
            else
                results.Add(ValidationResult.Success);

            results.AddRange(ValidateChildObjects());

            return results;
        }

        public override IOrderedEnumerable<ODMUserHolidayGroupTable> AsOrdered()
        {
            // GroupIndex leads, because the formatter moves its write pointer only when the group changes.
            return this.OrderBy(a => a.GroupIndex).ThenBy(a => a.HolidayNum).ThenBy(a => a.Year).ThenBy(a => a.Month).ThenBy(a => a.Date);
        }

        public ODMUserHolidayGroupTableCollection() : base()
        {
        }

        public ODMUserHolidayGroupTableCollection(IEnumerable<ODMUserHolidayGroupTable> data) : base(data)
        {
        }

        public ODMUserHolidayGroupTableCollection(uint panelId, IEnumerable<ODMUserHolidayGroupTable> data) : base(data)
        {
        }
    }
}
