/*
 * Caps the combined elevator configuration rows at four. When there are more, it returns one
 * localized error that carries the limit and the actual count. Otherwise the list stays empty.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ProtectorNet.ByteTable
{
    public class PRSECombinedConfigTableCollection : TableCollection<PRSECombinedConfigTable>
    {
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var validationResults = new List<ValidationResult>();

            const int maxEntry = 4;

            if (this.Count > maxEntry)
                validationResults.Add(new ValidationResult(string.Format(Lang.ByteTables.Elevator_MaximumConfigEntries, maxEntry, this.Count)));

            return validationResults;
        }
    }
}
