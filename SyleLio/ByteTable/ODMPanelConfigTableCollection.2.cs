/*
 * Holds ODMPanelConfigTable rows, orders them by PanelId, and gathers validation results from
 * three checks: a capacity check with limit 1, the child rows' own checks, and a PanelId
 * consistency check.
 */
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;

namespace ProtectorNet.ByteTable
{
    public class ODMPanelConfigTableCollection : TableCollection<ODMPanelConfigTable>
    {
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Every check runs and all their results are returned together, so one failing check
            // does not hide the others.
            List<ValidationResult> res = new List<ValidationResult>();
            res.Add(ValidateMaxCapacity(1));
            res.AddRange(ValidateChildObjects());

            // The reference PanelId is the first row's, or 0 when the collection is empty, which
            // keeps an empty collection from indexing this[0].
            res.Add(this.ValidateColumnShouldbeConsistent(
                                                                 nameof(ODMPanelConfigTable.PanelId),
                                                                 (a) => a.PanelId,
                                                                 Count > 0 ? this[0].PanelId : 0));

            return res;
        }       
            

		public override IOrderedEnumerable<ODMPanelConfigTable> AsOrdered()
		{
			return this.OrderBy(a => a.PanelId);
		}

        public ODMPanelConfigTableCollection() : base()
		{ }

		public ODMPanelConfigTableCollection(IEnumerable<ODMPanelConfigTable> data) : base(data)
		{ }

        public ODMPanelConfigTableCollection(uint panelId, IEnumerable<ODMPanelConfigTable> data) : base(data)
		{ }
	}
}
