/*
 * Overrides the collection-level validation for combined config tables with a check that adds no
 * results, so a collection of any size reports no errors here.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ProtectorNet.Lang;

namespace ProtectorNet.ByteTable
{
    public class IO64CombinedConfigTableCollection : TableCollection<IO64CombinedConfigTable>
    {
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var ret = new List<ValidationResult>();

        
            return ret;
        }
     
    }
}
