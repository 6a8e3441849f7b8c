/*
 * Collection of combined tables whose validation always passes; AsOrdered keeps the stored
 * order, and the device config formatter uses only the first entry.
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

        public override IOrderedEnumerable<IO64CombinedConfigTable> AsOrdered()
        {
            return this.OrderBy(a => 0);
        }
    }
}
