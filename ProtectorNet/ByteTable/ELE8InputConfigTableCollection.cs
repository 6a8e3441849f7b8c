/*
 * Orders elevator input configurations by Index and limits the collection to 64 entries. With more
 * entries, Validate reports the limit and the actual count; otherwise it returns no results.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ProtectorNet.Lang;

namespace ProtectorNet.ByteTable
{
    public class ELE8InputConfigTableCollection : TableCollection<ELE8InputConfigTable>
    {
        public override IOrderedEnumerable<ELE8InputConfigTable> AsOrdered()
        {
            return this.OrderBy(a => a.Index);
        }

        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();

            if (this.Count > 64)
                results.Add(new ValidationResult(string.Format(ByteTables.Input_MaximumConfigEntries, 64, this.Count)));

            return results;
        }
    }
}
