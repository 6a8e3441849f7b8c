/*
 * Caps elevator configuration rows at four and reports the limit and the actual count in one
 * localized error. AsOrdered sorts rows by elevator number.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ProtectorNet.ByteTable
{
    public class PRSEElevatorConfigTableCollection : TableCollection<PRSEElevatorConfigTable>
    {
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var validationResults = new List<ValidationResult>();

            const int maxEntry = 4;

            if (this.Count > maxEntry)
                validationResults.Add(new ValidationResult(string.Format(Lang.ByteTables.Elevator_MaximumConfigEntries, maxEntry, this.Count)));

            return validationResults;
        }

        /// <summary>
        /// Sorts ascending by ElevatorNum; rows that share a number keep their insertion order
        /// because OrderBy is stable.
        /// </summary>
        public override IOrderedEnumerable<PRSEElevatorConfigTable> AsOrdered()
        {
            return this.OrderBy(a => a.ElevatorNum);
        }
    }
}
