/*
 * Collection of board entries whose validation reports an error when there are more than eight
 * entries, matching NUM_OF_DEVICE_CFGS. AsOrdered sorts by DeviceAddress, which decides each
 * board's record position in the bank.
 */
using ProtectorNet.Lang;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.ByteTable
{
    public class IO64DeviceConfigTableCollection : TableCollection<IO64DeviceConfigTable>
    {
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> result = new List<ValidationResult>();

            if (Count > 8)
                result.Add(new ValidationResult(string.Format(ByteTables.Device_MaximumConfigEntries, 8, Count)));

            return result;
        }

        public override IOrderedEnumerable<IO64DeviceConfigTable> AsOrdered()
        {
            // Entries with equal addresses keep their insertion order, since OrderBy is a stable
            // sort.
            return this.OrderBy(a => a.DeviceAddress);
        }

        public IO64DeviceConfigTableCollection()
        {

        }

        public IO64DeviceConfigTableCollection(IEnumerable<IO64DeviceConfigTable> data) : base(data)
        {
        }
    }
}
