/*
 * Holds a panel's I/O configuration rows, checks them as a set and orders them for the formatter.
 * Validate allows at most 16 rows, requires unique Index values and a single PanelId, and then
 * checks each row. AsOrdered sorts rows by Index, so they reach the byte layout in slot order.
 */
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.ByteTable
{
    public class ODMIOConfigTableCollection : TableCollection<ODMIOConfigTable>
    {
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();

            results.Add(ValidateMaxCapacity(16));
            // Two rows with the same Index would write to the same relay and input slots.
            results.Add(ValidateUniqueColumn("Index", (a) => a.Index));
            results.Add(ValidateColumnShouldbeConsistent(nameof(ODMIOConfigTable.PanelId), (a) => a.PanelId, this.Count > 0 ? this[0].PanelId : 0));

            results.AddRange(ValidateChildObjects());

            return results;
        }

        public override IOrderedEnumerable<ODMIOConfigTable> AsOrdered()
        {
            return this.OrderBy((a) => a.Index);
        }

        public ODMIOConfigTableCollection() : base()
        { }

        public ODMIOConfigTableCollection(
            IEnumerable<ODMIOConfigTable> data
        ) : base(data)
        {
        }

        public ODMIOConfigTableCollection(
            uint panelId,
            IEnumerable<ODMIOConfigTable> data
        ) : base(data)
        {
        }
    }
}
