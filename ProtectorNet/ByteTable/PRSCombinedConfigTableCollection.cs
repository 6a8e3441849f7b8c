/*
 * Holds combined configuration tables. Validate always returns an empty list.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ProtectorNet.ByteTable
{
	public class PRSCombinedConfigTableCollection : TableCollection<IPRSCombinedConfigTable>
	{
		public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
		{
			var results = new List<ValidationResult>();

			return results;
		}
	}

}
