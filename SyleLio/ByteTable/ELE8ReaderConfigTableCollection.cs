/*
 * Groups reader configuration entries, adding a collection-level size check and a view sorted by
 * reader number.
 */
using ProtectorNet.Lang;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ProtectorNet.ByteTable
{
    public class ELE8ReaderConfigTableCollection : TableCollection<ELE8ReaderConfigTable>
    {
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();

            // More than eight entries yields one error; with nine entries, the message is
            // formatted with limit 8 and count 9.
            if (Count > 8)
                results.Add(new ValidationResult(string.Format(ByteTables.Reader_MaximumConfigEntries, 8, Count)));

            return results;
        }

        /// <summary>
        /// Sorts ascending by ReaderNum, and because OrderBy is stable, entries that share a number
        /// keep their insertion order.
        /// </summary>
        public override IOrderedEnumerable<ELE8ReaderConfigTable> AsOrdered() => this.OrderBy(x => x.ReaderNum);

        public ELE8ReaderConfigTableCollection() { }
        /// <summary>
        /// Passes the given entries to the base TableCollection constructor.
        /// </summary>
        public ELE8ReaderConfigTableCollection(IEnumerable<ELE8ReaderConfigTable> data) : base(data) { }
    }
}
