/*
 * Collection of combined tables whose validation always passes; the device config formatter
 * uses only the first entry.
 */
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.ByteTable
{
    public class IO64CombinedConfigTableCollection : TableCollection<IO64CombinedConfigTable>
    {
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> result = new();

            return result;
        }
    }
}
