/*
 * Validates panel configuration records as a group. It allows at most one record, runs each
 * record's own validation, and requires every PanelId to equal the first record's.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ProtectorNet.ByteTable
{
    public class ODMPanelConfigTableCollection : TableCollection<ODMPanelConfigTable>
    {
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> results = new List<ValidationResult>();

            results.Add(this.ValidateMaxCapacity(1));
            results.AddRange(this.ValidateChildObjects());

            // The first record's PanelId is the reference value. On an empty collection 0 is
            // passed, but there are no rows to compare against it.
            results.Add(this.ValidateColumnShouldbeConsistent("PanelId", a => a.PanelId, this.Count > 0 ? this[0].PanelId : 0));

            return results;
        }

        /// <summary>
        /// Ordering by PanelId makes the output the same whatever order the records were added in.
        /// </summary>
        public override IOrderedEnumerable<ODMPanelConfigTable> AsOrdered() => this.OrderBy(a => a.PanelId);

        public ODMPanelConfigTableCollection()
        {
        }

        public ODMPanelConfigTableCollection(IEnumerable<ODMPanelConfigTable> data) : base(data)
        {
        }

        public ODMPanelConfigTableCollection(uint panelId, IEnumerable<ODMPanelConfigTable> data) : base(data)
        {
        }
    }
}
