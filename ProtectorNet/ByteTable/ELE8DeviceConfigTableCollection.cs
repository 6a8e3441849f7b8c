/*
 * Holds one ELE8 panel's per-device configuration entries. It caps them at eight and returns them
 * sorted by device address, which is the order the config formatter packs them into bank 110.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ProtectorNet.Lang;

namespace ProtectorNet.ByteTable
{
    public class ELE8DeviceConfigTableCollection : TableCollection<ELE8DeviceConfigTable>
    {
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();

            // Eight is the number of device record slots. A larger count adds an error naming the
            // limit and the actual count, but no entry is dropped.
            if (Count > 8)
                results.Add(new ValidationResult(string.Format(ByteTables.Device_MaximumConfigEntries, 8, Count)));

            return results;
        }

        public override IOrderedEnumerable<ELE8DeviceConfigTable> AsOrdered()
        {
            return this.OrderBy(a => a.DeviceAddress);
        }

        public ELE8DeviceConfigTableCollection() : base() { }

        public ELE8DeviceConfigTableCollection(IEnumerable<ELE8DeviceConfigTable> data) : base(data) { }
    }
}
