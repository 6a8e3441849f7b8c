/*
 * Validates a set of panel configuration rows as a whole. It runs the capacity check with a limit
 * of 1, validates each row and checks that PanelId matches across rows. It also orders rows by
 * PanelId.
 */
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.ByteTable
{
    public class PRSPanelConfigTableCollection : TableCollection<PRSPanelConfigTable>
    {
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> _result = new()
            {
                ValidateMaxCapacity(1),
            };
            _result.AddRange(ValidateChildObjects());
            // The first row's PanelId is the reference. An empty collection uses 0, so this[0] is
            // never read.
            _result.Add(ValidateColumnShouldbeConsistent(nameof(PRSPanelConfigTable.PanelId), x => x.PanelId, Count > 0 ? this[0].PanelId : 0));

            return _result;
        }

        public override IOrderedEnumerable<PRSPanelConfigTable> AsOrdered()
        {
            // OrderBy is stable, so rows with equal PanelId keep their insertion order.
            return this.OrderBy(a => a.PanelId);
        }

        public PRSPanelConfigTableCollection() : base()
        {
        }

        public PRSPanelConfigTableCollection(IEnumerable<PRSPanelConfigTable> data) : base(data)
        {
        }

        public PRSPanelConfigTableCollection(uint panelId, IEnumerable<PRSPanelConfigTable> data) : base(data)
        {
        }
    }
}
