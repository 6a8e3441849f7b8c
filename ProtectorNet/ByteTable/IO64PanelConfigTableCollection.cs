/*
 * Holds IO64 panel configuration rows as a table collection and adds table-level checks on top of
 * each row's own rules. Validate gathers a capacity check with limit 1, the results of validating
 * the child rows, and a check that the PanelId column matches the first row's value. AsOrdered
 * returns the rows sorted by PanelId.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ProtectorNet.Lang;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.ByteTable
{
    public class IO64PanelConfigTableCollection : TableCollection<IO64PanelConfigTable>
    {
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> results = new List<ValidationResult>();
            
            results.Add(ValidateMaxCapacity(1));
            
            results.AddRange(ValidateChildObjects());
            
            // The expected value comes from the first row only when one exists, so an empty
            // collection passes 0 instead of indexing [0].
            results.Add(ValidateColumnShouldbeConsistent<int>("PanelId", (o => o.PanelId),
                this.Count > 0 ? this[0].PanelId : 0
            ));
            return results;
        }
        public override IOrderedEnumerable<IO64PanelConfigTable> AsOrdered() { return this.OrderBy(a => a.PanelId); }

        public IO64PanelConfigTableCollection() : base() { }
       
        public IO64PanelConfigTableCollection(IEnumerable<IO64PanelConfigTable> data) : base(data) { }
       
        public IO64PanelConfigTableCollection(uint panelId, IEnumerable<IO64PanelConfigTable> data) :base(data)
        {
            if(Data.Count==0)
            {
            }          
        }
    }
}
